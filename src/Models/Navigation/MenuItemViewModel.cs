namespace PmsAdvanceReport.Models.Navigation;

/// <summary>
/// One menu link; an empty Action means the controller's Index.
/// </summary>
public class MenuItemViewModel
{
    public string Title { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string Controller { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string? Badge { get; set; }
}
