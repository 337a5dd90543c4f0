/*
 * Keeps ProcessData entries matched by TokenID behind one ReaderWriterLockSlim, so several readers
 * can run together while each write runs alone. Add refuses an item whose TokenID is already
 * present, and Delete removes by token, both under the write lock. Lookups and Count take the read
 * lock. ToList hands out a copy that callers can iterate without holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SharedUI.ExtensionWindow
{
    public class ReadWriteLockThreadSafeList
    {
        private readonly List<ProcessData> _list = new List<ProcessData>();
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        // 添加元素（写锁）
        public bool Add(ProcessData item)
        {
            // A null item is rejected before the lock is taken and reported as false.
            if (item == null) return false;

            _lock.EnterWriteLock();
            try
            {
                bool isContainToken = false;
                foreach (var element in _list)
                {
                    // string.Compare is culture-sensitive here, and two null TokenIDs compare
                    // equal, so a second null-token item is refused.
                    if (string.Compare(element.TokenID, item.TokenID) == 0)
                    {
                        isContainToken = true;
                        break;
                    }
                }

                if (!isContainToken)
                {
                    _list.Add(item);
                    return true;
                }

                // False means an entry with the same TokenID already exists, and the list is left
                // unchanged.
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        // 删除元素（写锁）
        public bool Delete(String token)
        {
            _lock.EnterWriteLock();
            try
            {
                bool isContainToken = false;
                // index counts the entries before the match, giving RemoveAt its position; for
                // example, a match on the third element leaves index 2.
                var index = 0;
                foreach (var element in _list)
                {
                    if (string.Compare(element.TokenID, token) == 0)
                    {
                        isContainToken = true;
                        break;
                    }
                    index++;
                }
                if (isContainToken)
                {
                    // Only the first matching entry is removed.
                    _list.RemoveAt(index);
                }
                // True comes back whether or not a match was found, so the result does not show if
                // anything was removed.
                return true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        // 更新元素（写锁）
        public void Update(int index, ProcessData newItem)
        {
            _lock.EnterWriteLock();
            try
            {
                // Indexes outside 0..Count-1 are ignored without error, and the new item's TokenID
                // is not compared with the other entries.
                if (index >= 0 && index < _list.Count)
                {
                    _list[index] = newItem;
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        // 查询元素（读锁）
        public ProcessData? Find(ProcessData predicate)
        {
            // Only the TokenID of the passed item is used for matching; a null argument yields
            // null.
            if (predicate == null) return null;

            _lock.EnterReadLock();
            try
            {
                foreach (var element in _list)
                {
                    if (string.Compare(element.TokenID, predicate.TokenID) == 0)
                    {
                        // Returning inside try still runs finally, so the read lock is always
                        // released.
                        return element;
                    }
                }
                return null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public ProcessData? FindWithTokenID(string tokenID)
        {
            // Null or empty tokens return null before locking, whereas Find can still match such
            // TokenIDs.
            if (string.IsNullOrEmpty(tokenID)) return null;
           
            _lock.EnterReadLock();
            try
            {
                foreach (var element in _list)
                {
                    if (string.Compare(element.TokenID, tokenID) == 0)
                    {
                        return element;
                    }
                }
                return null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        // 清空列表（写锁）
        public void ClearAll()
        {
            _lock.EnterWriteLock();
            try
            {
                _list.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        // 获取元素数量（读锁）
        public int Count
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    // The value is only a snapshot and may change as soon as the lock is released.
                    return _list.Count;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        // 转换为普通列表（读锁）
        public List<ProcessData> ToList()
        {
            _lock.EnterReadLock();
            try
            {
                // The copy is shallow: the list is new, but the ProcessData objects are shared
                // with the guarded list.
                return new List<ProcessData>(_list);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
    }
}
