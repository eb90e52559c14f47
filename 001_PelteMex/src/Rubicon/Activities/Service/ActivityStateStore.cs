/*
 * Keeps an in-memory map from relative path to SynchronizationItem, matched without regard to
 * case, and loads and saves that map through the user provider under one fixed storage key. Add,
 * Remove and Rekey first check the optional writer lock, which only logs a warning. They then
 * change the map under the gate and raise StateChanged after the gate is released. LoadAsync
 * replaces the whole map, and SaveAsync saves a copy taken under the gate. Both need a current
 * user with an email, and both rethrow any failure as InvalidFileSyncStateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.FileSync.Models;
using PelteMex.Rubicon.FileSync.Service;

namespace PelteMex.Rubicon.Activities.Service
{
    public class ActivityStateStore : IActivityStateStore
    {
        /// <summary>
        /// LoadAsync and SaveAsync both use this single key, so the whole map is read and written
        /// as one stored value.
        /// </summary>
        private const string StorageServiceSaveKey = "SyncItems";

        private readonly IFileSyncUserProvider _userProvider;
        private readonly ILogger<ActivityStateStore> _logger;
        /// <summary>
        /// This may be null; the ?. calls then skip the held-lock warning altogether.
        /// </summary>
        private readonly FileSyncWriterLock _writerLock;

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "Docs/A.txt" and "docs/a.txt" are the same
        /// entry. LoadAsync, SaveAsync and Clear pass the same comparer whenever they build a new
        /// dictionary.
        /// </summary>
        private Dictionary<string, SynchronizationItem> _items =
            new Dictionary<string, SynchronizationItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Guards every read and write of _items made inside the lock blocks below.
        /// </summary>
        private readonly Lock _gate = new Lock();

        public ActivityStateStore(IFileSyncUserProvider userProvider, ILogger<ActivityStateStore> logger,
            FileSyncWriterLock writerLock = null)
        {
            _userProvider = userProvider;
            _logger = logger;
            _writerLock = writerLock;
        }

        public event Action StateChanged;

        /// <summary>
        /// These expose the current dictionary object itself. LoadAsync and Clear assign a new one,
        /// so a reference taken from Items earlier keeps pointing at the old map.
        /// </summary>
        public IReadOnlyDictionary<string, SynchronizationItem> Items => _items;
        public int Count => _items.Count;
        public IEnumerable<SynchronizationItem> Values => _items.Values;

        /// <summary>
        /// Copies the values under the gate, so callers can iterate the array while other threads
        /// change the map.
        /// </summary>
        public SynchronizationItem[] SnapshotValues()
        {
            lock (_gate)
            {
                return _items.Values.ToArray();
            }
        }

        /// <summary>
        /// The indexer overwrites any entry under the same key, ignoring case, instead of throwing.
        /// </summary>
        public void Add(string relativePath, SynchronizationItem item)
        {
            _writerLock?.WarnIfNotHeld(nameof(Add));
            lock (_gate)
            {
                _items[relativePath] = item;
            }

            // The event fires after the gate is released, so subscribers run without holding it.
            NotifyChanged();
        }

        public void Remove(string relativePath)
        {
            _writerLock?.WarnIfNotHeld(nameof(Remove));
            lock (_gate)
            {
                // Removing a key that is absent changes nothing, but StateChanged still fires.
                _items.Remove(relativePath);
            }

            NotifyChanged();
        }

        /// <summary>
        /// Moves the item to the new key unless a different item already holds that key. For
        /// example, if "a.txt" holds X and "b.txt" holds Y, Rekey("a.txt", "b.txt", X) changes
        /// nothing, logs a warning, raises no event and returns false.
        /// </summary>
        public bool Rekey(string oldRelativePath, string newRelativePath, SynchronizationItem item)
        {
            _writerLock?.WarnIfNotHeld(nameof(Rekey));
            SynchronizationItem occupant = null;
            lock (_gate)
            {
                // The move goes ahead when the target key is free or already holds this same item.
                if (!_items.TryGetValue(newRelativePath, out occupant) || occupant == item)
                {
                    // Removing first matters for a case-only rename such as "a.txt" to "A.txt".
                    // Setting the indexer on an existing key keeps the old key string, so without
                    // the Remove the stored key would stay "a.txt".
                    _items.Remove(oldRelativePath);
                    _items[newRelativePath] = item;
                    // Clearing occupant tells the check after the lock that the move succeeded.
                    occupant = null;
                }
            }

            if (occupant != null)
            {
                _logger.LogWarning("Rekey: Target key is held by another item. Not re-keyed. OldKey=[{OldKey}] NewKey=[{NewKey}] Id=[{Id}] OccupantId=[{OccupantId}]",
                    oldRelativePath, newRelativePath, item.ActivityId, occupant.ActivityId);
                return false;
            }

            NotifyChanged();
            return true;
        }

        /// <summary>
        /// Only checks; it never changes the map. It throws LocalPathConflictException when a
        /// different item holds the key, and passes when the key is free or holds this item.
        /// </summary>
        public void EnsureKeyIsFree(string newRelativePath, SynchronizationItem item)
        {
            SynchronizationItem occupant;
            lock (_gate)
            {
                _items.TryGetValue(newRelativePath, out occupant);
            }
            if (occupant != null && occupant != item)
                throw new LocalPathConflictException(
                    $"'{newRelativePath}' is still held by another activity (Id=[{occupant.ActivityId}] Status=[{occupant.SyncStatus}]). Try again after the next sync.");
        }

        public async Task LoadAsync()
        {
            // This check sits outside the try, so its exception reaches the caller unwrapped.
            if (_userProvider.CurrentUser?.Email == null)
                throw new InvalidFileSyncStateException("CurrentUser Email is null!");

            try
            {
                var loaded = await _userProvider.LoadStorageValue(StorageServiceSaveKey)
                    .ConfigureAwait(continueOnCapturedContext: false);
                lock (_gate)
                {
                    // A null result, or stored keys that differ only by case, make this
                    // constructor throw; the catch below wraps that exception.
                    _items = new Dictionary<string, SynchronizationItem>(loaded, StringComparer.OrdinalIgnoreCase);
                }

                _logger.LogDebug("LoadAsync: Loaded {Count} sync item(s).", _items.Count);
            }
            catch (Exception e)
            {
                // Every failure, including one from the provider, comes out as
                // InvalidFileSyncStateException with the original as its inner exception.
                throw new InvalidFileSyncStateException("Failed to load saved sync items.", e);
            }
        }

        public async Task SaveAsync()
        {
            if (_userProvider.CurrentUser?.Email == null)
                throw new InvalidFileSyncStateException("CurrentUser Email is null!");

            try
            {
                // Persists a snapshot taken under the gate rather than the live dictionary.
                Dictionary<string, SynchronizationItem> snapshot;
                lock (_gate)
                {
                    // await is not allowed inside a lock block, so the copy lets the save run
                    // without the gate while other threads keep changing the map.
                    snapshot = new Dictionary<string, SynchronizationItem>(_items, StringComparer.OrdinalIgnoreCase);
                }

                await _userProvider.SaveStorageValue(StorageServiceSaveKey, snapshot)
                    .ConfigureAwait(continueOnCapturedContext: false);
                _logger.LogDebug("SaveAsync: Saved {Count} sync item(s).", _items.Count);
            }
            catch (Exception e)
            {
                throw new InvalidFileSyncStateException("Failed to save sync items.", e);
            }
        }

        public void NotifyChanged()
        {
            // Subscribers run synchronously on the caller's thread. With no subscribers, nothing
            // happens.
            StateChanged?.Invoke();
        }

        /// <summary>
        /// Unlike Add and Remove, this neither calls WarnIfNotHeld nor raises StateChanged.
        /// </summary>
        public void Clear()
        {
            lock (_gate)
            {
                _items = new Dictionary<string, SynchronizationItem>(StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
