namespace PmsAdvanceReport.Models.Context;

/// <summary>
/// The database chosen at start, kept in the session.
/// </summary>
public class ActiveDatabaseContext
{
	public string DatabaseName { get; set; } = string.Empty;
	public string DatabasePath { get; set; } = string.Empty;
	public string CompanyName { get; set; } = string.Empty;
	public DateTime LaunchTimeUtc { get; set; }
}
