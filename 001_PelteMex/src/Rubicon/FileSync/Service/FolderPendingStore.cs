using PelteMex.Rubicon.FileSync.Models;
using Microsoft.Extensions.Logging;
using UserPendingFolderOps = System.Collections.Generic.Dictionary<int, PelteMex.Rubicon.FileSync.Models.PendingFolderOperation>;

namespace PelteMex.Rubicon.FileSync.Service;

public class FolderPendingStore : IFolderPendingStore
{
    private const string StorageServiceSaveKey = "PendingFolderOps";

    // Writer serialization for mutations is the FileSyncWriterLock. This gate only
    // serializes the individual dictionary operations against each other, which keeps
    // Snapshot safe without holding the writer lock.
    private readonly object _gate = new();
    /// <summary>
    /// Load and Clear replace this reference rather than mutating it, so a reference handed out
    /// earlier by Items goes stale.
    /// </summary>
    private UserPendingFolderOps _items = [];

    // IFileSyncUserProvider.CurrentUserPath intentionally not cached here:
    // reads query the provider at the call site instead of holding a second copy.
    private readonly IFileSyncUserProvider _userProvider;
    private readonly ILogger<FolderPendingStore> _logger;

    /// <summary>
    /// Optional writer lock used only for the diagnostic <see cref="FileSyncWriterLock.WarnIfNotHeld"/>
    /// logging on mutation.
    /// </summary>
    private readonly FileSyncWriterLock? _writerLock;

    public FolderPendingStore(
        IFileSyncUserProvider userProvider, ILogger<FolderPendingStore> logger,
        FileSyncWriterLock? writerLock = null)
    {
        _userProvider = userProvider;
        _logger = logger;
        _writerLock = writerLock;
    }

    /// <summary>
    /// Live read-only view of the pending set. Prefer <see cref="Snapshot"/> for a safe copy
    /// while another caller may concurrently add or remove entries.
    /// </summary>
    public IReadOnlyDictionary<int, PendingFolderOperation> Items
    {
        get
        {
            return _items;
        }
    }

    /// <summary>
    /// Raised whenever the pending set changes through <see cref="Set"/> or
    /// <see cref="Remove"/>. Listeners must marshal any refresh themselves.
    /// </summary>
    public event Action? PendingChanged;

    public IReadOnlyDictionary<int, PendingFolderOperation> Snapshot()
    {
        lock (_gate)
        {
            return new Dictionary<int, PendingFolderOperation>(_items);
        }
    }

    public bool TryGet(int folderId, out PendingFolderOperation operation)
    {
        // This read is not under _gate, unlike Snapshot.
        return _items.TryGetValue(folderId, out operation);
    }

    public void Set(PendingFolderOperation operation)
    {
        _writerLock?.WarnIfNotHeld(nameof(Set));

        lock (_gate)
        {
            _items[operation.FolderId] = operation;
        }

        // The event fires outside _gate so that handlers which call Snapshot or Set cannot
        // deadlock on the gate.
        PendingChanged?.Invoke();
    }

    public void Remove(int folderId)
    {
        _writerLock?.WarnIfNotHeld(nameof(Remove));

        lock (_gate)
        {
            // Removing a missing id is a no-op, but PendingChanged still fires.
            _items.Remove(folderId);
        }

        PendingChanged?.Invoke();
    }

    /// <summary>
    /// Persistence hooks. Loading replaces the current pending set and saving
    /// persists it, so pending operations survive restarts.
    /// </summary>
    public async Task LoadAsync()
    {
        // Checked here so a missing user surfaces directly, not wrapped as a load failure.
        if (_userProvider.CurrentUser?.Email == null)
        {
            throw new InvalidFileSyncStateException("CurrentUser Email is null!");
        }

        try
        {
            var loaded = await _userProvider.LoadFolderOperations(StorageServiceSaveKey).ConfigureAwait(false);
            lock (_gate)
            {
                _items = loaded;
            }

            _logger.LogDebug("LoadAsync: Loaded {Count} pending folder op(s).", _items.Count);
        }
        catch (Exception ex)
        {
            // Every failure, including deserialization errors, is rethrown as a state exception
            // with the cause kept as the inner exception.
            throw new InvalidFileSyncStateException("Failed to load saved pending folder operations.", ex);
        }
    }

    public async Task SaveAsync()
    {
        if (_userProvider.CurrentUser?.Email == null)
        {
            throw new InvalidFileSyncStateException("CurrentUser Email is null!");
        }

        try
        {
            // Persists a snapshot taken under the gate rather than the live dictionary.
            UserPendingFolderOps snapshot;
            lock (_gate)
            {
                snapshot = new UserPendingFolderOps(_items);
            }

            await _userProvider.SaveFolderOperations(StorageServiceSaveKey, snapshot).ConfigureAwait(false);

            _logger.LogDebug("SaveAsync: Saved {Count} pending folder op(s).", _items.Count);
        }
        catch (Exception ex)
        {
            throw new InvalidFileSyncStateException("Failed to save pending folder operations.", ex);
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            // No PendingChanged is raised, so listeners are not told about the reset.
            _items = [];
        }
    }
}
