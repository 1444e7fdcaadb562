/*
 * Holds change log entries in order, raises a private notification after items are cleared or
 * removed, and can dispose every entry it holds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ET9300Utilities.ET9300Project {
    public class SlaveFileChangeLogCollection : Collection<SlaveFileChangeLog>, IDisposable {

        /// <summary>
        /// raised when items are removed from the collection
        /// </summary>
        private event EventHandler ItemsChanged;


        internal SlaveFileChangeLogCollection() {

        }
      
        public override string ToString() {
            return this.Count.ToString() ;
        }

        internal virtual void OnItemsChanged() {
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only clearing and removal raise ItemsChanged; adding or replacing an entry does not.
        /// </summary>
        protected override void ClearItems() {
            base.ClearItems();
            OnItemsChanged();
        }

        protected override void RemoveItem(int index) {
            base.RemoveItem(index);
            OnItemsChanged();
        }

        /// <summary>
        /// disposes all change log entries and releases them
        /// </summary>
        public void Dispose() {
            // Each entry is disposed and its slot set to null, but the slots stay in the list, so
            // Count does not change.
            for (int i = 0; i < this.Count ; i++) {
                if (this[i] != null)
                    this[i].Dispose();
                this[i] = null;
            }
        }

    }
}
