/*
 * Pairs an expression string with a value string and keeps such pairs in a collection keyed by
 * expression; both types offer CopyTo to produce a separate copy.
 */
using System;
using System.Collections.ObjectModel;

namespace ET9300Utilities.ET9300Project
{
    public class DefineValue
    {
        #region data members

        string _Expression;
        string _Value;

        #endregion

        #region Properties

        internal string Expression
        {
            get { return _Expression; }
            set
            {
                if (_Expression != value)
                {
                    _Expression = value;
                }
            }
        }

        internal string Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Used by CopyTo, which fills both fields right away.
        /// </summary>
        private DefineValue()
        {
            _Expression = string.Empty;
            _Value = string.Empty;
        }

        internal DefineValue(string expression, string value)
        {
            _Expression = expression;
            _Value = value;
        }

        #endregion

        /// <summary>
        /// Strings are immutable, so the copy shares nothing that can change with the original.
        /// </summary>
        internal DefineValue CopyTo()
        {
            return new DefineValue() { _Expression = this._Expression, _Value = this._Value };
        }
    }

    /// <summary>
    /// Keyed by Expression, so adding two items with the same expression throws ArgumentException.
    /// </summary>
    public class DefineValueCollection : KeyedCollection<string, DefineValue>
    {
        #region Constructors

        internal DefineValueCollection()
            : base()
        {
        }


        #endregion
        /// <summary>
        /// Copies each item in index order, so the new collection has the same keys and order.
        /// </summary>
        internal DefineValueCollection CopyTo()
        {
            DefineValueCollection infoList = new DefineValueCollection();
            for (int i = 0; i < this.Count; i++)
            {
                infoList.Add(this[i].CopyTo());
            }
            return infoList;
        }
        #region methods

        internal virtual void OnItemsChanged()
        {
            if (ItemsChanged != null)
            {
                ItemsChanged.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region event handlers

        private event EventHandler ItemsChanged;

        #endregion

        #region overridden methods

        protected override void ClearItems()
        {
            base.ClearItems();
            this.OnItemsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.OnItemsChanged();
        }

        /// <summary>
        /// The key is read when an item is added; changing Expression afterwards does not re-key
        /// the item in the lookup.
        /// </summary>
        protected override string GetKeyForItem(DefineValue item)
        {
            return item.Expression;
        }
        #endregion
    }

}
