// Stand-in for the online service's storage (accounts, sessions, folders, activities, uploads,
// telemetry): one state.json, the uploaded files under blobs/, telemetry items in telemetry.ndjson.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace OnlineStandIn;

public sealed record AccountRequest(string UserName, string Password, string? InstitutionId, string? Email, string? FirstName, string? LastName);
public sealed record StudentLoginRequest(string UserName, string EncryptedPassword, string? InstitutionId);
public sealed record RefreshRequest(string RefreshToken);
/// <summary>The token-store shape the page keeps under "tokens".</summary>
public sealed record Tokens(string Token, string RefreshToken, long ExpiresIn, long IssuedAt);

public sealed class Account
{
    public int BmoId { get; set; }
    public string SsoId { get; set; } = "";
    public string UserName { get; set; } = "";
    /// <summary>The credential exactly as the client sends it (StudentLoginParams.EncryptedPassword).</summary>
    public string Password { get; set; } = "";
    public string InstitutionId { get; set; } = "";
    public string Email { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
}

public sealed class Session
{
    public string SessionId { get; set; } = "";
    public string InstitutionId { get; set; } = "";
    public int BmoId { get; set; }
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
    public DateTime AccessExpires { get; set; }
    public DateTime SessionExpires { get; set; }
}

public sealed class Folder
{
    public int Id { get; set; }
    public int OwnerId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>0 for the user's root folder.</summary>
    public int ParentFolderId { get; set; }

    public object ToDto(State s) => new
    {
        id = Id, name = Name, parentFolderId = ParentFolderId,
        parentFolderName = s.Folders.FirstOrDefault(f => f.Id == ParentFolderId)?.Name, editable = true,
    };
}

public sealed class Activity
{
    public int Id { get; set; }
    public int OwnerId { get; set; }
    /// <summary>Without extension; the client stores it as Name + ".bpf".</summary>
    public string Name { get; set; } = "";
    public string Extension { get; set; } = "bpf";
    public string OriginalFileName { get; set; } = "";
    public int ParentFolderId { get; set; }
    public string ContentRevision { get; set; } = "";
    public DateTime LastUpdated { get; set; }
    public string BlobId { get; set; } = "";

    public object ToDto() => new
    {
        id = Id, name = Name, lastUpdated = LastUpdated, parentFolderId = ParentFolderId, originalFileName = OriginalFileName,
        activityType = "Activity", contentRevision = ContentRevision, thumbnailUrl = (string?)null, extension = Extension,
        userId = OwnerId, processing = false, editable = true,
    };
}

public sealed class Upload
{
    public int OwnerId { get; set; }
    public int ActivityId { get; set; }
}

public sealed class State
{
    public int NextId { get; set; } = 1001;
    public List<Account> Accounts { get; set; } = [];
    public List<Session> Sessions { get; set; } = [];
    public List<Folder> Folders { get; set; } = [];
    public List<Activity> Activities { get; set; } = [];
    public Dictionary<string, Upload> Uploads { get; set; } = [];

    public bool Owns(Account a, int folderId) => Folders.Any(f => f.Id == folderId && f.OwnerId == a.BmoId);

    public bool NameTaken(Account a, int parentId, string name, int exceptId) => Folders.Any(f =>
        f.OwnerId == a.BmoId && f.ParentFolderId == parentId && f.Id != exceptId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

    public Activity RemoveActivity(Activity act, string blobPath)
    {
        Activities.Remove(act);
        File.Delete(blobPath);
        return act;
    }
}

public sealed class Store
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly object _gate = new();
    private readonly string _dir;
    private readonly TimeSpan _tokenLifetime;
    private readonly State _state;

    public Store(string dir, TimeSpan tokenLifetime)
    {
        _dir = dir;
        _tokenLifetime = tokenLifetime;
        Directory.CreateDirectory(Path.Combine(dir, "blobs"));
        _state = File.Exists(DataPath("state.json"))
            ? JsonSerializer.Deserialize<State>(File.ReadAllText(DataPath("state.json")), Json)!
            : new State();
    }

    public IHubContext<NotificationsHub> Hub { get; set; } = null!;

    public string DataPath(string name) => Path.Combine(_dir, name);
    public string BlobPath(string blobId) => Path.Combine(_dir, "blobs", blobId);

    public T Read<T>(Func<State, T> read)
    {
        lock (_gate) return read(_state);
    }

    /// <summary>Changes the state and saves it (write to a temp file, then move over state.json).</summary>
    public T Write<T>(Func<State, T> change)
    {
        lock (_gate)
        {
            var result = change(_state);
            File.WriteAllText(DataPath("state.json.tmp"), JsonSerializer.Serialize(_state, Json));
            File.Move(DataPath("state.json.tmp"), DataPath("state.json"), overwrite: true);
            return result;
        }
    }

    /// <summary>Null when the user name is taken. Each account starts with its root folder.</summary>
    public Account? CreateAccount(AccountRequest r) => Write(s =>
    {
        if (string.IsNullOrWhiteSpace(r.UserName) || s.Accounts.Any(a => string.Equals(a.UserName, r.UserName, StringComparison.OrdinalIgnoreCase)))
            return null;
        var account = new Account
        {
            BmoId = s.NextId++, SsoId = Guid.NewGuid().ToString(), UserName = r.UserName, Password = r.Password,
            InstitutionId = r.InstitutionId ?? "", Email = r.Email ?? $"{r.UserName}@stand-in.invalid",
            FirstName = r.FirstName ?? r.UserName, LastName = r.LastName ?? "",
        };
        s.Accounts.Add(account);
        s.Folders.Add(new Folder { Id = s.NextId++, OwnerId = account.BmoId, Name = "Home", ParentFolderId = 0 });
        return account;
    });

    /// <summary>The StudentLogin the page hands back, with the session's tokens in the token-store shape
    /// (token, refreshToken, expiresIn, issuedAt). A wrong login gets loginSuccessful = false and nothing else.</summary>
    public object Login(StudentLoginRequest r) => Write<object>(s =>
    {
        var account = s.Accounts.FirstOrDefault(a => string.Equals(a.UserName, r.UserName, StringComparison.OrdinalIgnoreCase)
            && a.Password == r.EncryptedPassword && a.InstitutionId == (r.InstitutionId ?? ""));
        if (account is null)
            return new { userName = r.UserName, institutionId = r.InstitutionId, loginSuccessful = false };
        var session = new Session
        {
            SessionId = NewSecret(), InstitutionId = account.InstitutionId, BmoId = account.BmoId,
            SessionExpires = DateTime.UtcNow.AddHours(12),
        };
        s.Sessions.Add(session);
        var tokens = Rotate(session);
        return new
        {
            id = account.SsoId, userName = account.UserName, institutionId = account.InstitutionId, loginSuccessful = true,
            expirationDate = session.SessionExpires.ToString("O"), sessionId = session.SessionId,
            token = tokens.Token, refreshToken = tokens.RefreshToken, expiresIn = tokens.ExpiresIn, issuedAt = tokens.IssuedAt,
        };
    });

    /// <summary>New access and refresh tokens for a live session; the old refresh token is spent.</summary>
    public Tokens? Refresh(string refreshToken) => Write(s =>
        s.Sessions.FirstOrDefault(x => x.RefreshToken == refreshToken && x.SessionExpires > DateTime.UtcNow) is { } session
            ? Rotate(session) : null);

    private Tokens Rotate(Session session)
    {
        session.AccessToken = NewSecret();
        session.RefreshToken = NewSecret();
        session.AccessExpires = DateTime.UtcNow + _tokenLifetime;
        return new Tokens(session.AccessToken, session.RefreshToken, (long)_tokenLifetime.TotalSeconds, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    /// <summary>
    /// A bearer token (header, or the hub's access_token query) must be a live access token; a request without
    /// one may use the student session headers (sessionToken + institutionKey) instead.
    /// </summary>
    public Account? Authenticate(HttpContext ctx)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        string? bearer = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim()
            : ctx.Request.Query.TryGetValue("access_token", out var q) ? q.ToString() : null;
        string sessionId = ctx.Request.Headers["sessionToken"].ToString(), institution = ctx.Request.Headers["institutionKey"].ToString();
        var now = DateTime.UtcNow;
        lock (_gate)
        {
            var session = bearer is not null
                ? _state.Sessions.FirstOrDefault(x => x.AccessToken == bearer && x.AccessExpires > now)
                : _state.Sessions.FirstOrDefault(x => sessionId.Length > 0 && x.SessionId == sessionId
                    && x.InstitutionId == institution && x.SessionExpires > now);
            return session is null ? null : _state.Accounts.First(a => a.BmoId == session.BmoId);
        }
    }

    /// <summary>Pushes onlineFilesChanged to the user's subscribed hub connections.</summary>
    public Task Changed(Account a, params object[] changes) =>
        Hub.Clients.Group(a.SsoId).SendAsync("onlineFilesChanged", new { userSsoId = a.SsoId, changedAtUtc = DateTime.UtcNow, changes });

    public void AddTelemetry(IEnumerable<string> items)
    {
        lock (_gate) File.AppendAllLines(DataPath("telemetry.ndjson"), items);
    }

    public string[] Telemetry()
    {
        lock (_gate) return File.Exists(DataPath("telemetry.ndjson")) ? File.ReadAllLines(DataPath("telemetry.ndjson")) : [];
    }

    private static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
}
