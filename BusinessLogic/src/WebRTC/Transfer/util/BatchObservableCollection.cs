/*
 * Extends ObservableCollection so that collection-change events are held back while a flag is set,
 * then replaced by a single Reset event. This lets bulk adds and replacements redraw bound views
 * once.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace BusinessLogic.WebRTC.Transfer.util
{
    public class BatchObservableCollection<T> : ObservableCollection<T>
    {
        private bool _isBatching;

        /// <summary>
        /// Must be followed by ResumeNotifyChanged, which clears the flag and raises the Reset
        /// event.
        /// </summary>
        public void PausedNotifyChanged()
        {
            _isBatching = true;
        }
        public void ResumeNotifyChanged()
        {
            _isBatching = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Null input is ignored; an empty sequence still raises one Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null) return;
            _isBatching = true;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                _isBatching = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        /// <summary>
        /// Clears first, so a null items throws after the list is already empty, and the finally
        /// still raises Reset.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            _isBatching = true;
            try
            {
                Clear();
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                _isBatching = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        /// <summary>
        /// Only CollectionChanged is held back; the base class raises its property-change
        /// notifications separately.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_isBatching)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
