/*
 * Gets, sets, clears and tests the database chosen for the current context.
 */
using PmsAdvanceReport.Models.Context;

namespace PmsAdvanceReport.Services.Context;

public interface IDatabaseContextAccessor
{
    ActiveDatabaseContext? GetCurrent();
    void SetCurrent(ActiveDatabaseContext context);
    void Clear();
    bool HasActiveDatabase();
}
