using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// represents a keyed collection of <see cref="Define"/> objects.
    /// </summary>
    public class DefineCollection : KeyedCollection<string, Define>
    {
        /// <summary>
        /// occurs when items collection changed.
        /// </summary>
        event EventHandler ItemsChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefineCollection"/> class.
        /// </summary>
        public DefineCollection()
        {

        }

        /// <summary>
        /// Raises the <see cref="ItemsChanged"/> event.
        /// </summary>
        internal virtual void OnItemsChanged()
        {
            // Only clear and remove raise ItemsChanged; adding or replacing an item does not.
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// adds a range of defines to the collection
        /// </summary>
        /// <param name="defines">Array with defines which shall be added.</param>
        void AddRange(Define[] defines)
        {
            // The message text is passed as the parameter name of the exception.
            if (defines == null)
                throw new ArgumentNullException("defines shall not be null");

            // Each entry is copied to a new define with only its name and value, so the default
            // values are not carried over; a duplicate name makes Add throw.
            for (int i = 0; i < defines.Length; i++)
                this.Add(new Define(defines[i].Name, defines[i].Value));
        }

        /// <summary>
        /// Removes all elements from the <see cref="T:System.Collections.ObjectModel.Collection`1"></see>.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            OnItemsChanged();
        }

        /// <summary>
        /// removes the item at the specified index from the collection
        /// </summary>
        /// <param name="index">the index of the define which shall be remoed from the collection</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnItemsChanged();
        }

        /// <summary>
        /// Extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>
        /// The key for the specified element.
        /// </returns>
        protected override string GetKeyForItem(Define item)
        {
            // The define name is the key, so names must be unique and non-null within one
            // collection.
            return item.Name;
        }


        /// <summary>
        /// Returns null for a null list; the same define objects are added, not copies, and a
        /// duplicate name throws on Add.
        /// </summary>
        public static DefineCollection Convert(List<ET9300Utilities.ET9300Project.Define> definelist)
        {
            if (definelist == null)
                return null;

            DefineCollection defines = new DefineCollection();

            for (int i = 0; i < definelist.Count; i++)
            {
                // Adding shares the instance, so a later change to a define's name does not update
                // the key held by this collection.
                defines.Add(definelist[i]);
            }

            return defines;
        }

    }
}
