/*
 * Keeps the active database context as JSON under one session key and deserializes it anew on
 * every read, so a changed copy persists only after SetCurrent.
 */
using Microsoft.AspNetCore.Http;
using PmsAdvanceReport.Models.Context;
using System.Text.Json;

namespace PmsAdvanceReport.Services.Context;

public class SessionDatabaseContextAccessor : IDatabaseContextAccessor
{
    private const string SessionKey = "ActiveDatabaseContext";
    private readonly IHttpContextAccessor _httpContextAccessor;

    public SessionDatabaseContextAccessor(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public ActiveDatabaseContext? GetCurrent()
    {
        // With no HTTP context or no stored value, this returns null rather than throwing.
        var session = _httpContextAccessor.HttpContext?.Session;
        var raw = session?.GetString(SessionKey);

        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        return JsonSerializer.Deserialize<ActiveDatabaseContext>(raw);
    }

    public void SetCurrent(ActiveDatabaseContext context)
    {
        // Writing needs a live session and throws without one, unlike reads and Clear, which
        // quietly do nothing.
        var session = _httpContextAccessor.HttpContext?.Session
            ?? throw new InvalidOperationException("Session is not available.");

        session.SetString(SessionKey, JsonSerializer.Serialize(context));
    }

    public void Clear()
    {
        _httpContextAccessor.HttpContext?.Session.Remove(SessionKey);
    }

    public bool HasActiveDatabase()
    {
        return GetCurrent() is not null;
    }
}
