/*
 * Carries an optional database name from a start request; it is null when omitted.
 */
namespace PmsAdvanceReport.Models.Context;

public class AppStartRequest
{
	public string? Db { get; set; }
}
