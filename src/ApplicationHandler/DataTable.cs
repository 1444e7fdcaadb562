/*
 * A grid of string cells built from a two-dimensional array or from rows, with helpers to slice
 * columns, drop empty rows and parse hex or decimal numbers. The array constructors turn null or
 * whitespace-only cells into empty strings. Rows live in a DataRowCollection that binds them to
 * this table, so they can resolve cells through HeaderColumns.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// specifies the DataTable class
    /// </summary>
    public class DataTable
    {

        /// <summary>
        /// Null after the parameterless constructor until the first AddRow call; RowCount reports 0
        /// until then.
        /// </summary>
        private DataRowCollection _Rows;

        public DataRow this[int row]
        {
            get
            {
                return _Rows[row];
            }
        }

        public int RowCount
        {
            get
            {
                if (_Rows == null)
                {
                    return 0;
                }

                return _Rows.Count;
            }
        }

        /// <summary>
        /// Taken from the first row only, and rows added later may differ in length.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                if (_Rows == null || _Rows.Count == 0 || _Rows[0] == null)
                {
                    return 0;
                }

                return _Rows[0].Length;
            }
        }

        /// <summary>
        /// The column-kind map that every row of this table reads through. The constructors create
        /// it but do not fill it.
        /// </summary>
        internal ColumnIndecies HeaderColumns { get; }

        public string Name { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataTable()
        {
            HeaderColumns = new ColumnIndecies();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataTable(object[,] data)
        {
            HeaderColumns = new ColumnIndecies();
            if (data == null)
            {
                throw new ArgumentNullException("'data' shall not be null");
            }

            _Rows = new DataRowCollection(this);

            int rows = data.GetLength(0);
            uint cols = (uint)data.GetLength(1);

            for (int n = 0; n < rows; n++)
            {
                var dr = new DataRow(cols);

                for (int y = 0; y < cols; y++)
                {
                    // Cells are read at [n + 1, y + 1], so the array is expected to have lower
                    // bounds of 1. Values that are not strings are turned into text with ToString.
                    var v = data[n + 1, y + 1] as string;
                    if (v == null && data[n + 1, y + 1] != null)
                    {
                        v = data[n + 1, y + 1].ToString();
                    }

                    if (StringIsEmpty(v))
                    {
                        v = string.Empty;
                    }

                    dr[y] = v;
                }
                _Rows.Add(dr);
            }

        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DataTable(string[,] data)
        {
            HeaderColumns = new ColumnIndecies();
            if (data == null)
            {
                throw new ArgumentNullException("'data' shall not be null");
            }

            _Rows = new DataRowCollection(this);

            int rows = data.GetLength(0);
            uint cols = (uint)data.GetLength(1);

            for (int n = 0; n < rows; n++)
            {
                var dr = new DataRow(cols);

                for (int y = 0; y < cols; y++)
                {
                    if (StringIsEmpty(data[n, y]))
                    {
                        dr[y] = string.Empty;
                    }
                    else
                    {
                        dr[y] = data[n, y];
                    }

                }
                _Rows.Add(dr);
            }

        }

        private DataTable(DataRow[] rows)
        {
            HeaderColumns = new ColumnIndecies();
            if (rows == null)
            {
                throw new ArgumentNullException("rows shall not be null");
            }

            _Rows = new DataRowCollection(this);

            for (int n = 0; n < rows.Length; n++)
            {
                // Copy(-1, -1) gives each row its own full cell array, so this table shares no
                // cells with the source rows.
                _Rows.Add(rows[n].Copy(-1, -1));
            }
        }

        /// <summary>
        /// Method adds the given DataRow to the rows
        /// </summary>
        /// <param name="row">row to add</param>
        public void AddRow(DataRow row)
        {
            if (row == null)
            {
                return;
            }

            if (_Rows == null)
            {
                _Rows = new DataRowCollection(this);
            }

            // The row is stored as given, not copied, and the collection rebinds it to this table.
            _Rows.Add(row);
        }

        /// <summary>
        /// Applies the same column slice to every row, so Copy(1, 2) keeps columns 1 and 2. The
        /// name carries over, but the header map starts fresh.
        /// </summary>
        public DataTable Copy(int startcolumn, int length)
        {
            var rows = new DataRow[RowCount];

            for (int n = 0; n < rows.Length; n++)
            {
                rows[n] = this[n].Copy(startcolumn, length);
            }

            return new DataTable(rows)
            {
                Name = Name
            };

        }

        /// <summary>
        /// helper method for string empty string check
        /// </summary>
        bool StringIsEmpty(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return true;
            }

            char[] empty = { '\t', '\r', ' ', '\n' };
            foreach (var c in input)
            {
                if (!empty.Contains(c))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Text starting with "0x" is parsed as hex, so "0x1A00" gives 6656, and bad digits or
        /// overflow return false. "-1" is taken as 65535. Anything else goes through a decimal
        /// parse. The prefix is case-sensitive, so "0X10" falls through to the decimal parse and
        /// fails.
        /// </summary>
        public static bool TryToConvertStringToUint16(string str, out ushort val)
        {
            val = 0;

            if (str.StartsWith("0x"))
            {
                try
                {
                    var c = str.Substring(2);
                    val = ushort.Parse(c, NumberStyles.AllowHexSpecifier);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (str == "-1")
            {
                str = ushort.MaxValue.ToString();
            }

            return ushort.TryParse(str, out val);

        }

        /// <summary>
        /// Same rules as the 16-bit version, except that "-1" becomes 4294967295.
        /// </summary>
        public static bool TryToConvertStringToUint32(string str, out uint val)
        {
            val = 0;

            if (str.StartsWith("0x"))
            {
                try
                {
                    var c = str.Substring(2);
                    val = uint.Parse(c, NumberStyles.AllowHexSpecifier);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (str == "-1")
            {
                str = uint.MaxValue.ToString();
            }

            return uint.TryParse(str, out val);

        }

        /// <summary>
        /// Drops the "0x" prefix and reverses the byte order, padding an odd digit count on the
        /// left. For example, "0x123" becomes "0123", which is read in pairs from the end as "23"
        /// then "01", giving "2301". Strings without the prefix come back unchanged.
        /// </summary>
        public static string GetHexString(string value)
        {
            var hex = value;
            if (value.StartsWith("0x"))
            {
                value = value.Substring(2);
                if (value.Length % 2 > 0)
                {
                    value = value.PadLeft(value.Length + 1, '0');
                }

                hex = string.Empty;

                var chars = value.ToCharArray();
                for (int n = chars.Length - 1; n >= 1; n = n - 2)
                {
                    hex = hex + chars[n - 1] + chars[n];
                }
            }
            return hex;
        }

        /// <summary>
        /// Equal when row counts, header maps and rows all match. An argument of another type falls
        /// back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dt = obj as DataTable;
            if (dt == null)
            {
                return base.Equals(obj);
            }

            if (RowCount != dt.RowCount)
            {
                return false;
            }

            if (!(HeaderColumns.Equals(dt.HeaderColumns)))
            {
                return false;
            }

            if (_Rows != null)
            {
                if (!(_Rows.Equals(dt._Rows)))
                {
                    return false;
                }
            }
            else
            {
                if (dt._Rows != null)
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

        /// <summary>
        /// Method removes all empty rows of the DataTable
        /// </summary>
        public DataTable RemoveEmptyRows()
        {
            // Builds a new table from copies of the rows that are not empty and leaves the
            // original as it is. Rows commented out with "//" are kept, because only IsEmpty is
            // tested. The result has no Name.
            var list = new List<DataRow>();
            if (_Rows != null)
            {
                for (int n = 0; n < _Rows.Count; n++)
                {
                    if (!this[n].IsEmpty)
                    {
                        list.Add(this[n].Copy(0, this[n].Length));
                    }
                }
            }

            return new DataTable(list.ToArray());
        }



    }
}
