/*
 * Holds the cells of one table row as strings and reports whether the row is a header, where its
 * index columns are, and whether it is empty or commented out. Cells are read by position, or by
 * column kind through the parent table's HeaderColumns. The parent is set when the row is added to
 * a DataRowCollection. Copy slices columns into a new row, and Equals treats trailing empty cells
 * as absent.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// specifies the row of a DataTable
    /// </summary>
    public class DataRow
    {
        /// <summary>
        /// Set by DataRowCollection on insertion. Without it, the column-kind indexer returns empty
        /// strings.
        /// </summary>
        protected internal DataTable _ParentTable;

        /// <summary>
        /// gets the cells/columns
        /// </summary>
        readonly string[] _Cells;

        public int Length
        {
            get
            {
                if (_Cells == null)
                {
                    return 0;
                }
                return _Cells.Length;
            }
        }

        /// <summary> 
        /// returns "true" if this is a head line and returns otherwise "false"
        /// </summary>
        public bool IsHeadline
        {
            get
            {
                try
                {
                    // Needs all four names as whole cells, compared ignoring case. Any exception,
                    // such as a missing cell array, gives false.
                    return (_Cells.Contains("index", StringComparer.InvariantCultureIgnoreCase)
                        && _Cells.Contains("si", StringComparer.InvariantCultureIgnoreCase)
                        && _Cells.Contains("datatype", StringComparer.InvariantCultureIgnoreCase)
                        && _Cells.Contains("name", StringComparer.InvariantCultureIgnoreCase));
                }
                catch
                {
                    return false;
                }
            }
        }

        public int[] IndexColumns
        {
            get
            {
                var l = new List<int>();
                try
                {
                    // Collects every cell that contains "index" anywhere, ignoring case, so
                    // "Index" and "PdoIndexIncrement" both count. A null cell throws inside the
                    // search. That exception is swallowed, and the positions found before it are
                    // returned.
                    var index = Array.FindIndex(_Cells, t => t.IndexOf("index", StringComparison.InvariantCultureIgnoreCase) >= 0);
                    while (index >= 0)
                    {
                        l.Add(index);
                        index = Array.FindIndex(_Cells, index + 1, t => t.IndexOf("index", StringComparison.InvariantCultureIgnoreCase) >= 0);
                    }
                }
                catch
                {
                }
                return l.ToArray();
            }
        }

        public bool IsDisabledOrEmpty
        {
            get
            {
                // A first cell starting with "//" marks the row as commented out, whatever the
                // other cells hold.
                if (_Cells == null || _Cells.Length == 0 || (_Cells[0] != null && _Cells[0].StartsWith("//")))
                {
                    return true;
                }

                return IsEmpty;
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (_Cells == null || _Cells.Length == 0)
                {
                    return true;
                }
                // Null cells join as nothing, so a row holding only nulls, empty strings, tabs,
                // spaces or line breaks counts as empty.
                var str = string.Join("", _Cells);

                if (string.IsNullOrEmpty(str))
                {
                    return true;
                }

                char[] empty = { '\t', '\r', ' ', '\n' };
                foreach (var c in str)
                {
                    if (!empty.Contains(c))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public string this[int cell]
        {
            get
            {
                return _Cells[cell];
            }
            set
            {
                _Cells[cell] = value;
            }
        }
        public string this[ColumnType type]
        {
            get
            {
                if (_ParentTable == null)
                {
                    return string.Empty;
                }
                // Returns an empty string when the column kind is not in the header (-1) or lies
                // past the end of this row.
                var index = _ParentTable.HeaderColumns[type];
                if (index < 0 || index >= _Cells.Length)
                {
                    return string.Empty;
                }

                return _Cells[index];
            }
        }

        /// <summary>
        /// Every cell starts as null.
        /// </summary>
        public DataRow(uint columns)
        {
            _Cells = new string[columns];
        }

        public DataRow Copy(int startcolumn, int length)
        {
            if (startcolumn < 0)
            {
                startcolumn = 0;
            }
            // A negative or too large length is cut to the cells from startcolumn to the end. With
            // 5 cells, Copy(2, -1) gives cells 2 to 4, and Copy(-1, -1) copies the whole row.
            if (length < 0 || (length + startcolumn) > _Cells.Length)
            {
                length = _Cells.Length - startcolumn;
            }

            var ret = new DataRow((uint)length);
            Array.Copy(_Cells, startcolumn, ret._Cells, 0, length);
            return ret;
        }

        public override string ToString()
        {
            if (_Cells == null || _Cells.Length == 0)
            {
                return string.Empty;
            }

            return string.Join(" | ", _Cells);
        }

        public override bool Equals(object obj)
        {
            var dr = obj as DataRow;
            if (dr == null)
            {
                return base.Equals(obj);
            }

            if (IsHeadline != dr.IsHeadline)
            {
                return false;
            }
            if (IndexColumns.Length != dr.IndexColumns.Length)
            {
                return false;
            }
            for (int n = 0; n < IndexColumns.Length; n++)
            {
                if (IndexColumns[n] != dr.IndexColumns[n])
                {
                    return false;
                }
            }
            if (IsDisabledOrEmpty != dr.IsDisabledOrEmpty)
            {
                return false;
            }

            // Cells are compared up to the shorter length, and any extra cells on either side must
            // be null or empty, so ["a", "b"] equals ["a", "b", ""].
            int len = (_Cells.Length < dr._Cells.Length) ? _Cells.Length : dr._Cells.Length;
            int lastIndex;
            for (lastIndex = 0; lastIndex < len; lastIndex++)
            {
                if (_Cells[lastIndex] != dr._Cells[lastIndex])
                {
                    return false;
                }
            }

            if (_Cells.Length > lastIndex)
            {
                for (int n = lastIndex; n < _Cells.Length; n++)
                {
                    if (!string.IsNullOrEmpty(_Cells[n]))
                    {
                        return false;
                    }
                }
            }

            if (dr._Cells.Length > lastIndex)
            {
                for (int n = lastIndex; n < dr._Cells.Length; n++)
                {
                    if (!string.IsNullOrEmpty(dr._Cells[n]))
                    {
                        return false;
                    }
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
