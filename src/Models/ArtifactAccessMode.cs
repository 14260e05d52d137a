/*
 * String constants for artifact access modes, which PrintArtifactController compares
 * case-insensitively.
 */
namespace PmsAdvanceReport.Models;

public static class ArtifactAccessMode
{
    public const string Public = "public";
    public const string Authenticated = "authenticated";
    public const string Private = "private";
}
