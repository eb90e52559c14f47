using Boardmaker.AppHostServices.Files;
using Microsoft.Maui.Storage;
using PelteMex.Rubicon.Mobile.Services.Files;

namespace Program.Tests.AppHostServices;

/// <summary>
/// StorageService over the token store, with the host's Essentials stand-ins (secure storage and
/// preferences in a data folder). The only test class that installs them.
/// </summary>
public sealed class StorageServiceTests : IDisposable
{
    /// <summary>
    /// A complete session; the write test's copy with an empty token is the one refused.
    /// </summary>
    private const string Session = """{"token":"abc","refreshToken":"def","expiresIn":3600}""";
    private readonly string _root = Directory.CreateTempSubdirectory("storage").FullName;
    private readonly PathConfig _paths;

    public StorageServiceTests()
    {
        HostStandIns.Essentials.Install(Path.Combine(_root, "essentials"));
        _paths = new PathConfig { StorageFolderPath = Path.Combine(_root, "storage", "production") };
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task Token_IsKeptAcrossInstancesInSecureStorageOnly()
    {
        await new StorageService(_paths).Set("tokens", [], Session);

        Assert.Equal(Session, await new StorageService(_paths).Get("tokens", []));
        // No tokens.json in the storage folder shows the token never goes to a plain file.
        Assert.False(File.Exists(Path.Combine(_paths.StorageFolderPath, "tokens.json")));
    }

    [Fact]
    public async Task DamagedSecureValueAndInvalidTokens_AreRefused()
    {
        var storage = new StorageService(_paths);
        await storage.Set("tokens", [], Session);
        // The stored value is overwritten with cut-off JSON, so the next Get meets damaged data.
        await SecureStorage.SetAsync(SecureTokenStore.SecureStorageKeyFor("production", "tokens"), """{"token":""");

        var read = await Assert.ThrowsAsync<TokenStorageException>(() => storage.Get("tokens", []));
        // An empty token is refused before anything is stored.
        var write = await Assert.ThrowsAsync<TokenStorageException>(() => storage.Set("tokens", [], """{"token":""}"""));

        Assert.Equal(TokenStoreFailure.InvalidTokenData, read.Category);
        Assert.Equal(TokenStoreFailure.InvalidTokenData, write.Category);
    }

    [Fact]
    public async Task KeysThatDifferAfterADot_KeepTheirOwnValues()
    {
        var storage = new StorageService(_paths);
        await storage.Set("board.colors", ["user@example.org"], "red");
        await storage.Set("board.fonts", ["user@example.org"], "Arial");

        Assert.Equal("red", await storage.Get("board.colors", ["user@example.org"]));
        Assert.Equal("Arial", await storage.Get("board.fonts", ["user@example.org"]));
    }
}
