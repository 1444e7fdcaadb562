/*
 * Holds profile ranges, either cut out of one table or loaded from a file chosen by its extension.
 * Building from a table splits each headline row into column blocks, and each block is turned into
 * a ProfileRange. Equality and hashing go element by element in order.
 */
using System;
using System.Linq;

namespace ET9300Utilities.ApplicationHandler
{
    public class ProfileRangeCollection : System.Collections.ObjectModel.Collection<ProfileRange>
    {
        public ProfileRangeCollection() : base() { }

        /// <summary>
        /// Every headline row is scanned. Each of its header column indexes starts a block that
        /// ends one column before the next index, or at the table's last column. Example: indexes
        /// [0, 5, 9] in a 12-column table give widths 5, 4 and 3.
        /// </summary>
        public ProfileRangeCollection(DataTable dt, bool stopOnFirstProfileRange) : base()
        {
            if (dt == null)
                throw new ArgumentNullException("dt shall not be null");
            try
            {
                for (int i = 0; i < dt.RowCount; i++)
                {
                    if (dt[i].IsHeadline)
                    {
                        var headerIndexes = dt[i].IndexColumns;
                        for (int j = 0; j < headerIndexes.Length; j++)
                        {
                            int lastCol = dt.ColumnCount - 1;
                            if (j < (headerIndexes.Length - 1))
                            {
                                lastCol = headerIndexes[j + 1] - 1;
                            }
                            Add(new ProfileRange(dt.Copy(headerIndexes[j], lastCol - headerIndexes[j] + 1)));
                            // With stopOnFirstProfileRange set, only the first block of the first
                            // headline row is parsed.
                            if (stopOnFirstProfileRange)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a FormatException from a range, is wrapped here with the
                // original kept as the inner exception.
                throw new Exception("Failed to Get Profile ranges", ex);
            }
        }

        public static ProfileRangeCollection Parse(string file)
        {
            if (!System.IO.File.Exists(file))
            {
                throw new System.IO.FileNotFoundException(string.Format("The file '{0}' does not exist.", file));
            }
            switch (System.IO.Path.GetExtension(file).ToLower())
            {
                case ".csv": return RawTableParser.GetProfileRanges(file);
                // For .xlsx files a parser exception is swallowed. Execution breaks to the final
                // line, so callers receive null instead of an error.
                case ".xlsx": try { return XlsxParser.GetProfileRanges(file); } catch { }
                    break;
                case ".profile": return ProfileFileParser.GetProfileRanges(file);
                default:
                    throw new System.IO.FileLoadException(string.Format("Not supported file type '{0}'", System.IO.Path.GetExtension(file)));
            }
            return null;
        }

        /// <summary>
        /// Appends items in their existing order and does not filter duplicates.
        /// </summary>
        public void AddRange(ProfileRangeCollection newitems)
        {
            foreach (var od in newitems)
            {
                this.Add(od);
            }
        }

        /// <summary>
        /// Order-sensitive: the same ranges in a different order are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ProfileRangeCollection;

            if (item == null)
            {
                return base.Equals(obj);
            }

            if (this.Count != item.Count)
                return false;

            for (int i = 0; i < this.Count; i++)
            {
                if (!this[i].Equals(item[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Combines element hashes in order (seed 17, factor 31), matching the order-sensitive
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < this.Count; i++)
                hash = hash * 31 + this[i].GetHashCode();
            return hash;
        }
    }
}
