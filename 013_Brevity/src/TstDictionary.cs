using System.Collections;
using System.Collections.Generic;
using Brevity;

// Global namespace: LemmaBoss (Brevity) and PelteMex.LWData.Abbreviations both use these types
// without a using directive.

/// <summary>
/// A ternary search tree from string keys to values. Keys are kept in ordinal order, so
/// enumeration, PrefixMatch and NearNeighbors return entries sorted by key. With synchronized set,
/// every call takes a lock, so several threads may share one dictionary.
/// </summary>
public class TstDictionary
{
    private readonly bool _synchronized;
    private readonly object _gate = new();
    private TstDictionaryEntry? _root;

    public TstDictionary(bool synchronized)
    {
        _synchronized = synchronized;
    }

    /// <summary>
    /// The node that ends at key, which may be only a prefix of longer keys (IsKey false); null
    /// when no key passes through it.
    /// </summary>
    public TstDictionaryEntry? Find(string key) => Run(() => FindNode(key));

    /// <summary>
    /// Makes key a key of the dictionary and returns its node. A new key gets value; an existing
    /// key keeps its value unless replaceValue is set.
    /// </summary>
    public TstDictionaryEntry FindOrAdd(string key, object? value, bool replaceValue)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("A key must hold at least one character.", nameof(key));

        return Run(() =>
        {
            ref TstDictionaryEntry? link = ref _root;
            int index = 0;
            while (true)
            {
                link ??= new TstDictionaryEntry(key[index]);
                TstDictionaryEntry node = link;
                if (key[index] < node.SplitChar)
                    link = ref node.Left;
                else if (key[index] > node.SplitChar)
                    link = ref node.Right;
                else if (++index < key.Length)
                    link = ref node.Equal;
                else
                {
                    if (!node.IsKey || replaceValue)
                        node.Value = value;
                    node.IsKey = true;
                    node.Key = key;
                    return node;
                }
            }
        });
    }

    /// <summary>The key stops being a key; its node stays as the prefix of longer keys.</summary>
    public void Remove(string key) => Run(() =>
    {
        TstDictionaryEntry? node = FindNode(key);
        if (node != null)
        {
            node.IsKey = false;
            node.Value = null;
        }
        return node;
    });

    public TstDictionaryEnumerator GetEnumerator() => new TstDictionaryEnumerator(Run(() =>
    {
        List<DictionaryEntry> entries = new();
        Collect(_root, entries);
        return entries;
    }));

    /// <summary>Every key that starts with prefix, the prefix itself included.</summary>
    public List<DictionaryEntry> PrefixMatch(string prefix) => Run(() =>
    {
        List<DictionaryEntry> entries = new();
        if (string.IsNullOrEmpty(prefix))
        {
            Collect(_root, entries);
            return entries;
        }

        TstDictionaryEntry? node = FindNode(prefix);
        if (node != null)
        {
            if (node.IsKey)
                entries.Add(node.ToDictionaryEntry());
            Collect(node.Equal, entries);
        }
        return entries;
    });

    /// <summary>
    /// Every key within distance edits of key, an edit being one character inserted, deleted or
    /// replaced: distance 1 finds the words one typo away.
    /// </summary>
    public List<DictionaryEntry> NearNeighbors(string key, int distance) => Run(() =>
    {
        List<DictionaryEntry> entries = new();
        int[] firstRow = new int[key.Length + 1];
        for (int j = 0; j <= key.Length; j++)
            firstRow[j] = j;
        CollectNear(_root, key, distance, firstRow, entries);
        return entries;
    });

    private T Run<T>(Func<T> operation)
    {
        if (!_synchronized)
            return operation();
        lock (_gate)
            return operation();
    }

    private TstDictionaryEntry? FindNode(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        TstDictionaryEntry? node = _root;
        int index = 0;
        while (node != null)
        {
            if (key[index] < node.SplitChar)
                node = node.Left;
            else if (key[index] > node.SplitChar)
                node = node.Right;
            else if (++index < key.Length)
                node = node.Equal;
            else
                return node;
        }
        return null;
    }

    private static void Collect(TstDictionaryEntry? node, List<DictionaryEntry> entries)
    {
        if (node == null)
            return;
        Collect(node.Left, entries);
        if (node.IsKey)
            entries.Add(node.ToDictionaryEntry());
        Collect(node.Equal, entries);
        Collect(node.Right, entries);
    }

    /// <summary>
    /// Walks the tree carrying the edit-distance row of the path so far (previousRow[j] is the
    /// distance from the path to key's first j characters); a branch is left once every cell of
    /// its row exceeds distance.
    /// </summary>
    private static void CollectNear(TstDictionaryEntry? node, string key, int distance, int[] previousRow, List<DictionaryEntry> entries)
    {
        if (node == null)
            return;

        CollectNear(node.Left, key, distance, previousRow, entries);

        int[] row = new int[key.Length + 1];
        row[0] = previousRow[0] + 1;
        int best = row[0];
        for (int j = 1; j <= key.Length; j++)
        {
            int replace = previousRow[j - 1] + (key[j - 1] == node.SplitChar ? 0 : 1);
            row[j] = Math.Min(replace, Math.Min(previousRow[j], row[j - 1]) + 1);
            best = Math.Min(best, row[j]);
        }

        if (node.IsKey && row[key.Length] <= distance)
            entries.Add(node.ToDictionaryEntry());
        if (best <= distance)
            CollectNear(node.Equal, key, distance, row, entries);

        CollectNear(node.Right, key, distance, previousRow, entries);
    }
}

/// <summary>
/// A node of a TstDictionary: the key that ends here and its value when IsKey is set; otherwise
/// only a prefix of longer keys, with no value.
/// </summary>
public class TstDictionaryEntry
{
    internal readonly char SplitChar;
    internal TstDictionaryEntry? Left;
    internal TstDictionaryEntry? Equal;
    internal TstDictionaryEntry? Right;

    internal TstDictionaryEntry(char splitChar)
    {
        SplitChar = splitChar;
    }

    public string? Key { get; internal set; }

    public object? Value { get; set; }

    public bool IsKey { get; internal set; }

    /// <summary>The value as LemmaBoss stores it: the Partemes indexed under the key.</summary>
    public List<Parteme> PartemeList => Value as List<Parteme>;

    internal DictionaryEntry ToDictionaryEntry() => new DictionaryEntry(Key!, Value);
}

/// <summary>Enumerates a TstDictionary's keys in order, as they stood when it was made.</summary>
public class TstDictionaryEnumerator : IEnumerator
{
    private readonly List<DictionaryEntry> _entries;
    private int _index = -1;

    internal TstDictionaryEnumerator(List<DictionaryEntry> entries)
    {
        _entries = entries;
    }

    public DictionaryEntry Current => _entries[_index];

    object IEnumerator.Current => Current;

    public bool MoveNext() => ++_index < _entries.Count;

    public void Reset() => _index = -1;
}
