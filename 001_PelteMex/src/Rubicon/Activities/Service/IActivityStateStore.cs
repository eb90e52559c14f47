/*
 * Holds SynchronizationItem records keyed by relative path, with add, remove and re-key
 * operations, async load and save, and a StateChanged event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.Activities.Service;

/// <summary>Product interface over the rubicon-state-v1.json sync store.</summary>
public interface IActivityStateStore
{
    event Action StateChanged;

    /// <summary>
    /// Items gives the keyed view, while Values and SnapshotValues give the items alone, without
    /// their relative-path keys.
    /// </summary>
    IReadOnlyDictionary<string, SynchronizationItem> Items { get; }
    int Count { get; }

    IEnumerable<SynchronizationItem> Values { get; }
    SynchronizationItem[] SnapshotValues();

    void Add(string relativePath, SynchronizationItem item);
    void Remove(string relativePath);
    bool Rekey(string oldRelativePath, string newRelativePath, SynchronizationItem item);
    void EnsureKeyIsFree(string newRelativePath, SynchronizationItem item);

    Task LoadAsync();
    Task SaveAsync();
    void NotifyChanged();

    /// <summary>Also deletes the state-v1.json file.</summary>
    void Clear();
}
