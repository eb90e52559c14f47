/*
 * Checks that ActivityStateStore.SaveAsync hands the user provider the items that were present
 * when the save started, even when another thread adds an item during the write. The Users class
 * records the keys of each saved dictionary and runs a hook just before it reads them, and the
 * concurrent Add is placed in that hook. The store must still count both items afterwards.
 */
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Rubicon.Activities.Service;
using PelteMex.Rubicon.Bmo.Session;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.FileSync.Service;

namespace Program.Tests.FileSync;

public class ActivityStateStoreTests
{
    [Fact]
    public async Task SaveAsync_WritesTheItemsAsTheyWereWhenTheSaveBegan_WhileAnotherThreadAddsOne()
    {
        var users = new Users();
        var store = new ActivityStateStore(users, NullLogger<ActivityStateStore>.Instance);
        store.Add("A.bpf", new SynchronizationItem { RelativePath = "A.bpf" });
        // The sync engine adds an item on another thread while the save is writing.
        users.Saving = () => Task.Run(() => store.Add("B.bpf", new SynchronizationItem { RelativePath = "B.bpf" })).Wait();
        await store.SaveAsync();
        // Only A.bpf may appear, because B.bpf was added after the save began; the next assert
        // shows the add itself was kept.
        Assert.Equal(["A.bpf"], users.Saved);
        Assert.Equal(2, store.Count);
    }

    /// <summary>The current user's storage: the keys each save wrote.</summary>
    private sealed class Users : IFileSyncUserProvider
    {
        public Action? Saving;
        public string[] Saved = [];
        public BmoSessionUser? CurrentUser { get; } = new() { Email = "user@example.org", SsoId = "1" };
        public string CurrentUserPath => "";
        public Task SaveStorageValue(string key, Dictionary<string, SynchronizationItem> value)
        {
            // The hook runs before the keys are read, so an item it adds would show up in Saved if
            // the dictionary passed in were the store's live one.
            Saving?.Invoke();
            Saved = [.. value.Keys];
            return Task.CompletedTask;
        }
        public void Initialize(BmoSessionUser user) { }
        public void Cleanup() { }
        public void Dispose() { }
        public string AbsUserPath(string relativePath) => throw new NotSupportedException();
        public string RelativePath(string absolutePath) => throw new NotSupportedException();
        public Task<Dictionary<string, SynchronizationItem>> LoadStorageValue(string key) => throw new NotSupportedException();
        public Task<Dictionary<int, PendingFolderOperation>> LoadFolderOperations(string key) => throw new NotSupportedException();
        public Task SaveFolderOperations(string key, Dictionary<int, PendingFolderOperation> value) => throw new NotSupportedException();
    }
}
