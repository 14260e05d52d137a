/*
 * Defines the print security store: access-code config, session token creation and validation, and
 * artifact metadata saved and looked up by id.
 */
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Data;

public interface IPrintSecurityStore
{
    PrintAuthConfig GetConfig();
    string CreateSessionToken();
    bool ValidateSessionToken(string? token);
    Task SaveArtifactMetadataAsync(PrintArtifactMetadata metadata, CancellationToken cancellationToken = default);
    Task<PrintArtifactMetadata?> GetArtifactMetadataAsync(string artifactId, CancellationToken cancellationToken = default);
}
