/*
 * A fixed-capacity cache that evicts the least recently used entry. A dictionary finds each key's
 * node in a linked list ordered from most to least recently used, and each read moves that node to
 * the front. All list and dictionary changes happen under one lock.
 */
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class LruCache<K, V>
    {
        private readonly int m_iMaxItems;

        private readonly Dictionary<K, LinkedListNode<LruCacheNode<K, V>>> m_oMainDict;
        private readonly LinkedList<LruCacheNode<K, V>> m_oMainList;

        private readonly object m_lock = new();

        public LruCache(int iSize)
        {
            m_iMaxItems = iSize;
            m_oMainDict = new Dictionary<K, LinkedListNode<LruCacheNode<K, V>>>();
            m_oMainList = new LinkedList<LruCacheNode<K, V>>();
        }

        public void Reset()
        {
            lock (m_lock)
            {
                m_oMainDict.Clear();
                m_oMainList.Clear();
            }
        }

        /// <summary>
        /// Both accessors throw KeyNotFoundException for an absent key, because neither can add
        /// entries; TryAdd does that. Each access counts as a use.
        /// </summary>
        public V this[K key]
        {
            get { return BumpToFront(key).Value; }
            set { BumpToFront(key).Value = value; }
        }

        /// <summary>
        /// If the key already exists, its entry is left as it is, value included, and false is
        /// returned.
        /// </summary>
        public bool TryAdd(K key, V value)
        {
            lock (m_lock)
            {
                if (m_oMainDict.ContainsKey(key))
                    return false;

                var node = m_oMainList.AddFirst(new LruCacheNode<K, V> { Key = key, Value = value });
                m_oMainDict.Add(key, node);
                // With size 2, adding A, B and C evicts A. If A was read after B was added, the
                // list is C, A, B and B is evicted instead. With size 0, the new entry is removed
                // at once, yet true is still returned.
                if (m_oMainList.Count > m_iMaxItems)
                {
                    m_oMainDict.Remove(m_oMainList.Last.Value.Key);
                    m_oMainList.RemoveLast();
                }

                return true;
            }
        }

        private LruCacheNode<K, V> BumpToFront(K key)
        {
            lock (m_lock)
            {
                var node = m_oMainDict[key];
                // The node identity check skips relinking when the key is already the most recent.
                if (m_oMainList.First != node)
                {
                    m_oMainList.Remove(node);
                    m_oMainList.AddFirst(node);
                }

                return node.Value;
            }
        }

        public bool Contains(K key)
        {
            lock (m_lock)
            {
                return m_oMainDict.ContainsKey(key);
            }
        }

        public bool TryGetValue(K key, out V value)
        {
            lock (m_lock)
            {
                if (m_oMainDict.ContainsKey(key))
                {
                    // This calls BumpToFront while the lock is held; Monitor locks are re-entrant
                    // on the same thread, so it does not block. A hit counts as a use.
                    value = BumpToFront(key).Value;
                    return true;
                }

                value = default;
                return false;
            }
        }
    }

    /// <summary>
    /// Stores the key alongside the value so that eviction can find the dictionary key from the
    /// last list node.
    /// </summary>
    internal sealed class LruCacheNode<K, V>
    {
        public K Key { get; init; }
        public V Value { get; set; }
    }
}
