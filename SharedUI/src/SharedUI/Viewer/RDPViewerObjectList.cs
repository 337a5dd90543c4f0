/*
 * A concurrent map from non-blank string ids to objects, with one lazily created shared instance
 * reached through Instance; adding, lookup, removal and snapshots all go through a
 * ConcurrentDictionary.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace SharedUI.Viewer
{
    public class RDPViewerObjectList
    {
        private readonly ConcurrentDictionary<string, object> _dict = new();
        public RDPViewerObjectList() { }

        public bool Add(string id, object value)
        {
            // A null, empty or whitespace id, or a null value, returns false without storing
            // anything; TryAdd also returns false for an id already present and keeps the earlier
            // value.
            if (string.IsNullOrWhiteSpace(id) || value == null) return false;
            return _dict.TryAdd(id, value);
        }

        public bool Remove(string id)
        {
            return _dict.TryRemove(id, out _);
        }

        public bool TryGet(string id, out object value)
        {
            return _dict.TryGetValue(id, out value);
        }

        /// <summary>
        /// A snapshot copy, so later adds or removes don't change the returned array.
        /// </summary>
        public object[] ToArray() => _dict.Values.ToArray();

        public int Count => _dict.Count;
        
        private static RDPViewerObjectList? m_Instacne = null;
        private static object m_RDPViewerObjectListLock = new object();
        public static RDPViewerObjectList Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both passed it from each creating one.
                if (m_Instacne == null)
                {
                    lock (m_RDPViewerObjectListLock)
                    {
                        if (m_Instacne == null)
                        {
                            m_Instacne = new RDPViewerObjectList();
                        }
                    }
                }
                return m_Instacne;
            }
        }
    }
}
