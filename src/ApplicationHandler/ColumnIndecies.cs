/*
 * Maps each ColumnType to the position of its column in a table's header row, so DataRow can read
 * a cell by column kind instead of by number. Update rebuilds the map from a header row and the
 * indexer reads it. DataTable holds one of these as HeaderColumns.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;

    public class ColumnIndecies
    {
        /// <summary>
        /// One slot per ColumnType member name, indexed by the member's integer value. Until Update
        /// runs, every slot holds 0, so lookups point at the first column instead of reporting a
        /// missing one.
        /// </summary>
        readonly int[] _ColumnIndices = new int[Enum.GetNames(typeof(ColumnType)).Length];

        /// <summary>
        /// Resets every slot to -1 before scanning, so columns absent from the header read as -1,
        /// as does every column when dr is null. Header text is compared in upper case and null
        /// cells are skipped. When a name occurs twice, the later column wins.
        /// </summary>
        internal void Update(DataRow dr)
        {

            for (int i = 0; i < _ColumnIndices.Length; i++)
            {
                _ColumnIndices[i] = -1;
            }

            if (dr == null)
            {
                return;
            }

            for (int n = 0; n < dr.Length; n++)
            {
                switch (dr[n]?.ToUpper())
                {
                    case "INDEX":
                        _ColumnIndices[(int)ColumnType.INDEX] = n;
                        break;
                    case "SI":
                        _ColumnIndices[(int)ColumnType.SI] = n;
                        break;
                    case "DATATYPE":
                        _ColumnIndices[(int)ColumnType.DATATYPE] = n;
                        break;
                    // Both spellings fill the same slot, as do "RX/TX" and "TX/RX" below.
                    case "M/O/C":
                        _ColumnIndices[(int)ColumnType.M_O_C] = n;
                        break;
                    case "M/O/C/R":
                        _ColumnIndices[(int)ColumnType.M_O_C] = n;
                        break;
                    // NV and B/S each fill both NV and EXT_NV, so those two kinds always resolve
                    // to the same column.
                    case "NV":
                        _ColumnIndices[(int)ColumnType.NV] = n;
                        _ColumnIndices[(int)ColumnType.EXT_NV] = n;
                        break;
                    case "B/S":
                        _ColumnIndices[(int)ColumnType.NV] = n;
                        _ColumnIndices[(int)ColumnType.EXT_NV] = n;
                        break;

                    case "ACCESS":
                        _ColumnIndices[(int)ColumnType.ACCESS] = n;
                        break;
                    case "RX/TX":
                        _ColumnIndices[(int)ColumnType.RXPDO] = n;
                        break;
                    case "TX/RX":
                        _ColumnIndices[(int)ColumnType.RXPDO] = n;
                        break;
                    case "NAME":
                        _ColumnIndices[(int)ColumnType.NAME] = n;
                        break;
                    case "DESCRIPTION":
                        _ColumnIndices[(int)ColumnType.DESCRIPTION] = n;
                        break;
                    case "DEFAULT":
                        _ColumnIndices[(int)ColumnType.DEFAULT] = n;
                        break;
                    case "MIN":
                        _ColumnIndices[(int)ColumnType.MIN] = n;
                        break;
                    case "MAX":
                        _ColumnIndices[(int)ColumnType.MAX] = n;
                        break;
                    // These spellings match the headline that ProfileFileParser writes, such as
                    // "Default Value", "Min Value" and "TestFlags".
                    case "DEFAULT VALUE":
                    case "DEFAULTVALUE":
                        _ColumnIndices[(int)ColumnType.DEFAULT_VALUE] = n;
                        break;
                    case "MINVALUE":
                    case "MIN VALUE":
                        _ColumnIndices[(int)ColumnType.MIN_VALUE] = n;
                        break;
                    case "MAXVALUE":
                    case "MAX VALUE":
                        _ColumnIndices[(int)ColumnType.MAX_VALUE] = n;
                        break;
                    case "OBJECTCODE":
                        _ColumnIndices[(int)ColumnType.OBJECT_CODE] = n;
                        break;
                    case "COEREAD":
                        _ColumnIndices[(int)ColumnType.COE_READ] = n;
                        break;
                    case "COEWRITE":
                        _ColumnIndices[(int)ColumnType.COE_WRITE] = n;
                        break;
                    case "TESTFLAGS":
                        _ColumnIndices[(int)ColumnType.TEST_FLAGS] = n;
                        break;

                }
            }
        }

        public int this[ColumnType type]
        {
            get
            {
                return _ColumnIndices[(int)type];
            }
        }

        /// <summary>
        /// Two maps are equal when every slot holds the same column index. An argument of another
        /// type falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var cib = obj as ColumnIndecies;
            if (cib == null)
            {
                return base.Equals(obj);
            }

            for (int n = 0; n < _ColumnIndices.Length; n++)
            {
                if (_ColumnIndices[n] != cib._ColumnIndices[n])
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
