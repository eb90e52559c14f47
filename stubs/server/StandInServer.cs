// Stand-in for the online service the editor talks to, run on 127.0.0.1:
//  - the account service: student sign-in and token refresh (any account created through this server
//    by a test or a run, nothing else),
//  - the activity-sync REST API that BmoApiClient/HttpService call (api/me, api/folders, api/activities,
//    uploads, downloads through a "SAS" address),
//  - the push hub "notifications" that SignalRClient subscribes to (onlineFilesChanged, uploadCompleted),
//  - the Application Insights ingestion endpoint (v2.1/track) the Azure Monitor exporter posts to (HTTPS,
//    self-signed certificate: the client accepts it with its own DisableStrictSSL setting),
//  - the content-update artifacts (the manifest and its packages) at the address EditorModule names.
// What it receives is kept in a data folder (state.json, blobs/, telemetry.ndjson), so it survives a restart.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace OnlineStandIn;

/// <summary>
/// Build returns the configured but unstarted WebApplication and Main runs it. Every endpoint
/// shares the single Store that is registered as a service, so all state, blobs and hub messages go
/// through that one object.
/// </summary>
public static class StandInServer
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>Options: --urls, --data DIR, --token-seconds N, --account user:password[:institution[:email]] (repeatable).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Only warnings and above from the framework's own loggers are written, which keeps
        // per-request logging out of the output.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        // When no urls value comes from the command line or other configuration, the server
        // listens on fixed loopback ports: plain HTTP on 5080 and HTTPS on 5443.
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080", "https://127.0.0.1:5443");
        // A new self-signed certificate is made at every start and used for every HTTPS endpoint,
        // so its thumbprint differs after each restart.
        var certificate = CreateCertificate();
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
        var store = new Store(Path.GetFullPath(builder.Configuration["data"] ?? "stand-in-data"),
            TimeSpan.FromSeconds(int.Parse(builder.Configuration["token-seconds"] ?? "3600")));
        // The loop stops one argument early so that args[i + 1] always exists, which means an
        // --account given last is ignored. Each value splits on colons, so "ann:pw:7" gives
        // institution "7" and no email.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] != "--account") continue;
            var p = args[i + 1].Split(':');
            store.CreateAccount(new AccountRequest(p[0], p[1], p.Length > 2 ? p[2] : null, p.Length > 3 ? p[3] : null, null, null));
        }
        builder.Services.AddSingleton(store);
        builder.Services.AddSignalR();

        var app = builder.Build();
        // The hub context can only be taken from the built service provider. Upload sends
        // uploadCompleted through this property.
        store.Hub = app.Services.GetRequiredService<IHubContext<NotificationsHub>>();

        // The hub's negotiate and socket requests carry the access token like every API call.
        app.Use(async (ctx, next) =>
        {
            // StartsWithSegments matches /notifications and the paths below it, such as
            // /notifications/negotiate. A request that fails authentication gets 401 here and
            // never reaches the hub.
            if (ctx.Request.Path.StartsWithSegments("/notifications") && store.Authenticate(ctx) is null)
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });
        app.MapHub<NotificationsHub>("/notifications");

        // Sign-in. The page that answers the program's studentAuthenticationService / tokenRefreshService callbacks
        // is not in the repository, so these two paths are this stand-in's; the bodies are StudentLoginParams /
        // StudentLogin and the token-store shape (token, refreshToken, expiresIn, issuedAt).
        app.MapPost("/api/auth/student", (StudentLoginRequest r) => Results.Json(store.Login(r)));
        // A refresh token that Refresh rejects gives 400 with a text message, not 401.
        app.MapPost("/api/auth/refresh", (RefreshRequest r) =>
            store.Refresh(r.RefreshToken) is { } tokens ? Results.Json(tokens) : Results.BadRequest("Unknown or expired refresh token."));

        // The profile comes straight from the authenticated account, and enabled is always true.
        Api(app, store, "GET", "/api/me", (ctx, a) => Task.FromResult(Results.Json(new
        {
            bmoId = a.BmoId, id = a.SsoId, userName = a.UserName, firstName = a.FirstName, lastName = a.LastName, email = a.Email, enabled = true,
        })));
        // Only the caller's folders are listed, and each is converted inside the same Read. The
        // body goes through Tagged, so an unchanged list can be answered with 304.
        Api(app, store, "GET", "/api/folders", (ctx, a) => Task.FromResult(Tagged(ctx,
            new { folders = store.Read(s => s.Folders.Where(f => f.OwnerId == a.BmoId).Select(f => f.ToDto(s)).ToArray()) })));
        Api(app, store, "POST", "/api/folders", async (ctx, a) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            string name = form["Name"].ToString();
            // A missing or non-numeric ParentId leaves parentId at 0, and that 0 is passed to Owns
            // as given.
            int.TryParse(form["ParentId"], out int parentId);
            // All checks and the insert run inside one Write, so NextId and the checks see the
            // same state. The order decides which error wins: a blank name gives 400 before an
            // unowned parent gives 404 and a duplicate name gives 409.
            var (status, folder) = store.Write<(int, Folder?)>(s =>
            {
                if (string.IsNullOrWhiteSpace(name)) return (400, null);
                if (!s.Owns(a, parentId)) return (404, null);
                if (s.NameTaken(a, parentId, name, 0)) return (409, null);
                var f = new Folder { Id = s.NextId++, OwnerId = a.BmoId, Name = name, ParentFolderId = parentId };
                s.Folders.Add(f);
                return (200, f);
            });
            // Write returns a null folder only together with an error status, so every failure
            // ends here with that code.
            if (folder is null) return Results.StatusCode(status);
            // The change notice is sent only after Write has returned.
            await store.Changed(a, Change("Folder", "Created", folder.Id, folder.ParentFolderId, folder.Name, null));
            return Results.Json(store.Read(s => folder.ToDto(s)));
        });
        Api(app, store, "PUT", "/api/folders/{id:int}", async (ctx, a) =>
        {
            int id = int.Parse((string)ctx.Request.RouteValues["id"]!);
            var form = await ctx.Request.ReadFormAsync();
            string name = form["Name"].ToString();
            int.TryParse(form["ParentId"], out int parentId);
            var (status, kind) = store.Write<(int, string)>(s =>
            {
                // Requiring ParentFolderId != 0 means a folder without a parent answers 404, so it
                // cannot be renamed or moved here, nor deleted below.
                var f = s.Folders.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId && x.ParentFolderId != 0);
                if (f is null || !s.Owns(a, parentId)) return (404, "");
                if (string.IsNullOrWhiteSpace(name)) return (400, "");
                if (s.NameTaken(a, parentId, name, id)) return (409, "");
                // Any change of parent is reported as Moved, even when the name changes in the
                // same request.
                string changeKind = f.ParentFolderId != parentId ? "Moved" : "Renamed";
                (f.Name, f.ParentFolderId) = (name, parentId);
                return (200, changeKind);
            });
            if (status != 200) return Results.StatusCode(status);
            await store.Changed(a, Change("Folder", kind, id, parentId, name, null));
            return Results.Json(store.Read(s => s.Folders.First(f => f.Id == id).ToDto(s)));
        });
        Api(app, store, "DELETE", "/api/folders/{id:int}", async (ctx, a) =>
        {
            int id = int.Parse((string)ctx.Request.RouteValues["id"]!);
            var deleted = store.Write(s =>
            {
                var f = s.Folders.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId && x.ParentFolderId != 0);
                if (f is null) return null;
                // The folder goes with everything under it.
                var ids = new HashSet<int> { id };
                // Each pass adds every folder whose parent is already in ids, and the loop ends
                // when a pass adds nothing. Because ids grows during a pass, deeper folders may
                // join early. For example, deleting 5 with child 8 and grandchild 9 ends with {5,
                // 8, 9}.
                for (int n = 0; n != ids.Count;)
                {
                    n = ids.Count;
                    ids.UnionWith(s.Folders.Where(x => ids.Contains(x.ParentFolderId)).Select(x => x.Id));
                }
                s.Folders.RemoveAll(x => ids.Contains(x.Id));
                // ToList copies the matching activities before RemoveActivity runs on each, so
                // s.Activities is not enumerated while it is being worked on.
                foreach (var act in s.Activities.Where(x => ids.Contains(x.ParentFolderId)).ToList())
                    s.RemoveActivity(act, store.BlobPath(act.BlobId));
                return f;
            });
            if (deleted is null) return Results.NotFound();
            // One notice covers the whole subtree: the nested folders and activities get no
            // notices of their own.
            await store.Changed(a, Change("Folder", "Deleted", id, deleted.ParentFolderId, deleted.Name, null));
            return Results.NoContent();
        });

        Api(app, store, "GET", "/api/activities", (ctx, a) => Task.FromResult(Tagged(ctx,
            new { activities = store.Read(s => s.Activities.Where(x => x.OwnerId == a.BmoId).Select(x => x.ToDto()).ToArray()) })));
        Api(app, store, "POST", "/api/activities", (ctx, a) => Upload(ctx, a, store, null));
        Api(app, store, "PUT", "/api/activities/{id:int}", (ctx, a) => Upload(ctx, a, store, int.Parse((string)ctx.Request.RouteValues["id"]!)));
        Api(app, store, "PATCH", "/api/activities/{id:int}", async (ctx, a) =>
        {
            int id = int.Parse((string)ctx.Request.RouteValues["id"]!);
            var form = await ctx.Request.ReadFormAsync();
            // fileName wins when it is non-empty. Otherwise activityName is used without its
            // extension, so "Lab.bpf" becomes "Lab".
            string name = form["fileName"].ToString() is { Length: > 0 } n ? n : Path.GetFileNameWithoutExtension(form["activityName"].ToString());
            // Without a numeric folderId the activity stays in its folder and the change is
            // reported as Renamed.
            int? folderId = int.TryParse(form["folderId"], out int fid) ? fid : null;
            var (status, kind, act) = store.Write<(int, string, Activity?)>(s =>
            {
                var x = s.Activities.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId);
                // A missing activity or an unowned target folder gives 404, and this check runs
                // before the blank-name check that gives 400.
                if (x is null || (folderId is int target && !s.Owns(a, target))) return (404, "", null);
                if (string.IsNullOrWhiteSpace(name)) return (400, "", null);
                string changeKind = folderId is int to && to != x.ParentFolderId ? "Moved" : "Renamed";
                (x.Name, x.ParentFolderId, x.LastUpdated) = (name, folderId ?? x.ParentFolderId, DateTime.UtcNow);
                return (200, changeKind, x);
            });
            if (act is null) return Results.StatusCode(status);
            await store.Changed(a, Change("Activity", kind, id, act.ParentFolderId, act.Name, act.Extension));
            return Results.Json(act.ToDto());
        });
        Api(app, store, "DELETE", "/api/activities/{id:int}", async (ctx, a) =>
        {
            int id = int.Parse((string)ctx.Request.RouteValues["id"]!);
            // RemoveActivity's return value becomes act. When no activity with this id belongs to
            // the caller, act is null.
            var act = store.Write(s => s.Activities.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId) is { } x
                ? s.RemoveActivity(x, store.BlobPath(x.BlobId)) : null);
            if (act is null) return Results.NotFound();
            await store.Changed(a, Change("Activity", "Deleted", id, act.ParentFolderId, act.Name, act.Extension));
            return Results.NoContent();
        });
        Api(app, store, "GET", "/api/activities/{id:int}/bpf", (ctx, a) =>
        {
            int id = int.Parse((string)ctx.Request.RouteValues["id"]!);
            var act = store.Read(s => s.Activities.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId));
            return Task.FromResult(act is null ? Results.NotFound() : Results.Json(new
            {
                status = "Ready", progress = 100.0, statusMessage = "",
                // Like a storage SAS address: it carries its own authority, no sign-in needed to fetch it.
                sasUri = $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}/blobs/{act.BlobId}",
                statusTimeUtc = act.LastUpdated,
            }));
        });
        Api(app, store, "GET", "/api/activities/upload/{fileId}", (ctx, a) =>
        {
            string fileId = (string)ctx.Request.RouteValues["fileId"]!;
            // An upload id is only visible to the account that made it, so another user's id gets
            // the same 404 as an unknown one.
            int? activityId = store.Read(s => s.Uploads.TryGetValue(fileId, out var u) && u.OwnerId == a.BmoId ? u.ActivityId : (int?)null);
            return Task.FromResult(activityId is null ? Results.NotFound() : Results.Json(new
            {
                fileId, task = "Convert", value = "100", message = "", error = false, activityId = activityId.ToString(),
            }));
        });
        // No token is required here. The id must parse as a 32-digit GUID in format N, so only
        // such a string reaches BlobPath.
        app.MapGet("/blobs/{blobId}", (string blobId) =>
            Guid.TryParseExact(blobId, "N", out _) && File.Exists(store.BlobPath(blobId))
                ? Results.File(store.BlobPath(blobId), "application/octet-stream") : Results.NotFound());

        // Application Insights ingestion: one telemetry item (JSON) a line.
        app.MapPost("/v2.1/track", async (HttpContext ctx) =>
        {
            // The body is split on newlines, each line is trimmed and blank lines are dropped.
            // Every remaining line is reported as accepted without being checked.
            string[] items = (await new StreamReader(ctx.Request.Body).ReadToEndAsync())
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            store.AddTelemetry(items);
            return Results.Json(new { itemsReceived = items.Length, itemsAccepted = items.Length, errors = Array.Empty<object>() });
        });
        // Content updates: the latest "content-manifest" artifact is content-manifest.json from the data folder
        // (none: an empty manifest); a package's artifact is the file content/<platform>/<version> there.
        app.MapGet("/api/BMContent/artifact/{version}", (string version, string platform) =>
        {
            // platform comes from the query string. Only latest with content-manifest selects the
            // manifest, which falls back to the built-in empty one when the data folder has no
            // file.
            if (version == "latest" && platform == "content-manifest")
                return Results.Text(File.Exists(store.DataPath("content-manifest.json")) ? File.ReadAllText(store.DataPath("content-manifest.json"))
                    : """{"schemaVersion":1,"baseArchiveVersion":"","packages":[]}""", "application/json");
            // Path.GetFileName keeps only the last segment of each value, so platform "a/b" reads
            // from content/b.
            string file = store.DataPath(Path.Combine("content", Path.GetFileName(platform), Path.GetFileName(version)));
            return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
        });

        // For tests and runs: create accounts, end their access tokens early, read what telemetry arrived.
        app.MapPost("/admin/accounts", (AccountRequest r) =>
            store.CreateAccount(r) is { } a ? Results.Json(new { bmoId = a.BmoId, id = a.SsoId, userName = a.UserName, email = a.Email, institutionId = a.InstitutionId })
                : Results.Conflict("The user name is taken."));
        // Every session of the account gets an access expiry of DateTime.MinValue, while its
        // refresh data is left unchanged. The answer is 204 whether or not the user exists.
        app.MapPost("/admin/accounts/{userName}/expire-tokens", (string userName) =>
        {
            store.Write(s =>
            {
                var owner = s.Accounts.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
                foreach (var session in s.Sessions.Where(x => x.BmoId == owner?.BmoId))
                    session.AccessExpires = DateTime.MinValue;
                return 0;
            });
            return Results.NoContent();
        });
        // The stored items are joined with commas into a single JSON array text.
        app.MapGet("/admin/telemetry", () => Results.Text($"[{string.Join(",", store.Telemetry())}]", "application/json"));
        return app;
    }

    /// <summary>
    /// Every API route goes through here. Authenticate runs on each request, and when it gives null
    /// the handler is not called and the answer is 401.
    /// </summary>
    private static void Api(WebApplication app, Store store, string method, string pattern, Func<HttpContext, Account, Task<IResult>> handler) =>
        app.MapMethods(pattern, [method], async (HttpContext ctx) =>
            store.Authenticate(ctx) is { } account ? await handler(ctx, account) : Results.Unauthorized());

    /// <summary>Stores an upload (multipart part "uploadFile" plus the form fields), finishes its processing at once and
    /// tells the user's hub connections that it completed and that the activity list changed.</summary>
    private static async Task<IResult> Upload(HttpContext ctx, Account a, Store store, int? id)
    {
        var form = await ctx.Request.ReadFormAsync();
        var file = form.Files["uploadFile"];
        // A missing or empty file is rejected before anything is written to disk.
        if (file is null || file.Length == 0) return Results.BadRequest("An uploadFile part with content is required.");
        string activityName = form["ActivityName"].ToString() is { Length: > 0 } n ? n : file.FileName;
        int.TryParse(form["FolderId"], out int folderId);
        // blobId names the stored file, while fileId is the upload id that the client later looks
        // up through /api/activities/upload/{fileId}.
        string blobId = Guid.NewGuid().ToString("N"), fileId = Guid.NewGuid().ToString("N");
        using (var target = File.Create(store.BlobPath(blobId)))
            await file.CopyToAsync(target);
        // The same content revision the client computes for its local file: upper-case hex MD5.
        string revision;
        // The hash is computed over the file as written to disk, and Convert.ToHexString produces
        // upper-case hex.
        using (var stored = File.OpenRead(store.BlobPath(blobId)))
            revision = Convert.ToHexString(MD5.HashData(stored));
        var (status, act, oldBlob) = store.Write<(int, Activity?, string?)>(s =>
        {
            // With no id a new activity is created. A given id that the caller does not own gives
            // 404.
            var x = id is null ? null : s.Activities.FirstOrDefault(x => x.Id == id && x.OwnerId == a.BmoId);
            if (id is not null && x is null) return (404, null, null);
            if (x is null)
            {
                if (!s.Owns(a, folderId)) return (404, null, null);
                // Name and extension come from ActivityName, so "Lab.bpf" gives Name "Lab" and
                // Extension "bpf", and a name without an extension gets "bpf". An existing
                // activity keeps its name and folder.
                string ext = Path.GetExtension(activityName).TrimStart('.');
                x = new Activity
                {
                    Id = s.NextId++, OwnerId = a.BmoId, Name = Path.GetFileNameWithoutExtension(activityName),
                    Extension = ext.Length > 0 ? ext : "bpf", OriginalFileName = file.FileName, ParentFolderId = folderId,
                };
                s.Activities.Add(x);
            }
            // An empty BlobId means the activity has no earlier content to remove.
            string? previous = x.BlobId.Length > 0 ? x.BlobId : null;
            (x.BlobId, x.ContentRevision, x.LastUpdated) = (blobId, revision, DateTime.UtcNow);
            s.Uploads[fileId] = new Upload { OwnerId = a.BmoId, ActivityId = x.Id };
            return (200, x, previous);
        });
        // When Write fails, the blob just written is deleted so that no file is left without an
        // activity.
        if (act is null)
        {
            File.Delete(store.BlobPath(blobId));
            return Results.StatusCode(status);
        }
        // The old content is deleted only after the new blob has been recorded.
        if (oldBlob is not null) File.Delete(store.BlobPath(oldBlob));
        // The group named by the SSO id is the one Subscribe joins, so only this user's
        // connections receive the message. Ids are sent as long.
        await store.Hub.Clients.Group(a.SsoId).SendAsync("uploadCompleted", new
        {
            userSsoId = a.SsoId, uploadId = fileId, activityId = (long)act.Id, status = "Done", completedAtUtc = DateTime.UtcNow,
        });
        // An upload with an id is reported as Updated and one without an id as Created.
        await store.Changed(a, Change("Activity", id is null ? "Created" : "Updated", act.Id, act.ParentFolderId, act.Name, act.Extension));
        return Results.Json(new { fileName = file.FileName, activityName = act.Name, fileId, contentRevision = revision });
    }

    /// <summary>
    /// The ids are widened to long so the notice carries 64-bit numbers.
    /// </summary>
    private static object Change(string entityType, string changeKind, int id, int parentFolderId, string? name, string? extension) =>
        new { entityType, changeKind, id = (long)id, parentFolderId = (long)parentFolderId, name, extension };

    /// <summary>Lists carry an ETag; a request whose If-None-Match still matches gets 304 and no body.</summary>
    private static IResult Tagged(HttpContext ctx, object body)
    {
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(body, Store.Json);
        // The ETag is the quoted hex MD5 of the exact serialized bytes, so any change to the list
        // changes it. It is compared as a whole string, so a header listing several tags or a W/
        // prefix never yields 304.
        string etag = $"\"{Convert.ToHexString(MD5.HashData(json))}\"";
        ctx.Response.Headers.ETag = etag;
        return ctx.Request.Headers.IfNoneMatch.ToString() == etag ? Results.StatusCode(304) : Results.Bytes(json, "application/json");
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Exporting to PFX and loading it again gives a certificate that holds its own private
        // key, so it stays usable after the using declarations dispose the key and the first
        // certificate.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}

/// <summary>The "notifications" hub: a client subscribes to its own user's messages by SSO id.</summary>
public sealed class NotificationsHub(Store store) : Hub
{
    public async Task Subscribe(string ssoId)
    {
        // The token is checked again from the connection's HTTP context, and the requested id must
        // equal the caller's own, so a connection joins only its own user's group.
        var account = store.Authenticate(Context.GetHttpContext()!) ?? throw new HubException("Not signed in.");
        if (account.SsoId != ssoId) throw new HubException("These are another user's notifications.");
        await Groups.AddToGroupAsync(Context.ConnectionId, ssoId);
    }
}
