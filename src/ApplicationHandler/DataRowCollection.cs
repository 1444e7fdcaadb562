/*
 * Holds the rows of one DataTable and points each inserted or replaced row at that table, so the
 * row's column-kind lookups work.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System.Collections.ObjectModel;

    public class DataRowCollection : Collection<DataRow>
    {
        readonly DataTable _ParentTable;

        /// <summary>
        /// Removing and clearing do nothing, so rows can only be added or replaced.
        /// </summary>
        protected override void RemoveItem(int index)
        {

        }

        protected override void ClearItems()
        {

        }

        protected override void InsertItem(int index, DataRow item)
        {
            item._ParentTable = _ParentTable;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, DataRow item)
        {
            item._ParentTable = _ParentTable;
            base.SetItem(index, item);
        }

        public DataRowCollection(DataTable parent)
        {
            _ParentTable = parent;
        }

        /// <summary>
        /// Compares rows pairwise up to this collection's count. DataTable.Equals checks row counts
        /// before calling this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as DataRowCollection;
            if (c == null)
            {
                return base.Equals(obj);
            }

            for (int n = 0; n < Count; n++)
            {
                if (!(this[n].Equals(c[n])))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
