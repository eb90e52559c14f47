/*
 * Combines several child progress reporters into one. Each child from CreateChild is a
 * Progress<T>, and its reports replace its entry in a concurrent map. The aggregate delegate then
 * runs over all current values, and the result is reported to the target. Finish detaches the
 * children and reports a final value instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Common.NetStandard.Diagnostics;

public class ProgressAggregator<TAggregate, T>(IProgress<TAggregate> aggregateTo, Func<IEnumerable<T>, TAggregate> aggregateDelegate)
{
    private readonly Func<IEnumerable<T>, TAggregate> _aggregateDelegate = aggregateDelegate;
    private readonly IProgress<TAggregate> _aggregateTo = aggregateTo;
    private readonly ConcurrentDictionary<Progress<T>, T> _currentValues = new();

    public IProgress<T> CreateChild(T initialValue)
    {
        var newChild = new Progress<T>();
        newChild.ProgressChanged += OnProgressChanged;
        // Reporting at once lets the target see an aggregate that already includes the new child's
        // initial value.
        _currentValues.TryAdd(newChild, initialValue);

        UpdateAggregatedValue();

        return newChild;
    }

    /// <summary>
    /// Returns how many children were tracked before clearing. Later reports from those children no
    /// longer reach the aggregate, because their handler is removed first.
    /// </summary>
    public int Finish(TAggregate finalValue)
    {
        var childCount = _currentValues.Count;
        foreach (var child in _currentValues.Keys)
        {
            child.ProgressChanged -= OnProgressChanged;
        }
        _currentValues.Clear();

        _aggregateTo?.Report(finalValue);

        return childCount;
    }

    private void OnProgressChanged(object sender, T e)
    {
        if (sender is not Progress<T> child)
        {
            return;
        }

        // The child instance itself is the key, so each report overwrites only that child's
        // previous value.
        _currentValues[child] = e;

        UpdateAggregatedValue();
    }

    private void UpdateAggregatedValue() => _aggregateTo?.Report(_aggregateDelegate(_currentValues.Values));
}
