/*
 * Error page model in which the request id is shown only when non-empty.
 */
namespace PmsAdvanceReport.Models;

public class ErrorViewModel
{
    public string? RequestId { get; set; }
    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
