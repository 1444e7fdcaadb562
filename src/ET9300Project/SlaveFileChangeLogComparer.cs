/*
 * Orders change log entries by a single chosen member, either ascending or descending, for use
 * when sorting.
 */
using System;
using System.Collections.Generic;

namespace ET9300Utilities.ET9300Project {
  public class SlaveFileChangeLogComparer : IComparer<SlaveFileChangeLog> {
        //Fields
        private SortOrder sortOrder;
        string memberName = string.Empty;

        #region constructors
        /// <summary>
        /// Constructor to define Member name and Sorting Order for comparison.
        /// </summary>
        /// <param name="strMemberName"></param>
        /// <param name="sortingOrder"></param>
        public SlaveFileChangeLogComparer(string strMemberName, SortOrder sortingOrder) {
            //init the properties
            memberName = strMemberName;
            sortOrder = sortingOrder;

        }
        #endregion

        #region IComparer<SlaveFileChangeLog> Members
        public int Compare(SlaveFileChangeLog Log1, SlaveFileChangeLog Log2) {
            // Every switch branch assigns result, so this starting value is never returned.
            int result = 1;

            #region acutal comparison
            // "File" compares the names of the owning files and "CodeMarkup" compares the markup
            // strings; any other member name, including an empty one, falls back to FileVersion.
            switch (memberName) {
                case "File":
                    // Any sort order other than ascending swaps the operands instead of negating
                    // the result. For example, versions 1.0 and 2.0 give a negative result
                    // ascending and a positive one otherwise.
                    result = sortOrder == SortOrder.ascending ? Log1.File.Name.CompareTo(Log2.File.Name)
                                                                : Log2.File.Name.CompareTo(Log1.File.Name);
                    break;
                case "CodeMarkup":
                    result = sortOrder == SortOrder.ascending ? Log1.CodeMarkup.CompareTo(Log2.CodeMarkup)
                                                                : Log2.CodeMarkup.CompareTo(Log1.CodeMarkup);
                    break;
                default:
                    result = sortOrder == SortOrder.ascending ? Log1.FileVersion.CompareTo(Log2.FileVersion)
                                                                : Log2.FileVersion.CompareTo(Log1.FileVersion);
                    break;
            }
            #endregion
            return result;
        }
        #endregion
    }
}
