/*
 * Maps keys to values through weak references, so a stored value can be garbage collected while
 * its key stays in the map. Reading a key whose value was collected yields the default of V, and
 * setting that key again reuses its reference. Apart from the indexer, every member is private.
 */
namespace SLua
{
    using System;
    using System.Collections.Generic;

    public class WeakDictionary<K, V>
    {
        private Dictionary<K, WeakReference> _dict = new Dictionary<K, WeakReference>();

        public V this[K key]
        {
            get
            {
                // A key that was never added throws from the inner dictionary. A present key whose
                // target was collected returns default(V).
                WeakReference reference = this._dict[key];
                if (reference.IsAlive)
                {
                    return (V) reference.Target;
                }
                return default(V);
            }
            set
            {
                // Goes through Add, so assigning to a key whose value is still alive throws
                // instead of replacing it.
                this.Add(key, value);
            }
        }

        private ICollection<K> Keys
        {
            get
            {
                return this._dict.Keys;
            }
        }

        private ICollection<V> Values
        {
            get
            {
                List<V> list = new List<V>();
                foreach (K key in this._dict.Keys)
                {
                    // Collected targets appear as null entries, so the list always has one item
                    // per key.
                    list.Add((V) this._dict[key].Target);
                }
                return list;
            }
        }

        private void Add(K key, V value)
        {
            // A dead entry keeps its WeakReference, which is pointed at the new value; only a
            // missing key gets a new reference.
            if (this._dict.ContainsKey(key))
            {
                if (this._dict[key].IsAlive)
                {
                    throw new ArgumentException("key exists");
                }
                this._dict[key].Target = value;
            }
            else
            {
                WeakReference reference = new WeakReference(value);
                this._dict.Add(key, reference);
            }
        }

        private bool ContainsKey(K key)
        {
            return this._dict.ContainsKey(key);
        }

        private bool Remove(K key)
        {
            return this._dict.Remove(key);
        }

        private bool TryGetValue(K key, out V value)
        {
            WeakReference reference;
            // Returns true for any present key, even when its target has already been collected.
            if (this._dict.TryGetValue(key, out reference))
            {
                value = (V) reference.Target;
                return true;
            }
            value = default(V);
            return false;
        }
    }
}
