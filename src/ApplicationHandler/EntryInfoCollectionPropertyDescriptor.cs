using System;
using System.ComponentModel;
using System.Text;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Defines a PropertyDescriptor to show an EntryInfo item in a PropertyGrid control.
    /// </summary>
    public class EntryInfoCollectionPropertyDescriptor : PropertyDescriptor
    {
        private readonly EntryInfoCollection collection;
        /// <summary>
        /// Every getter reads the collection at this index when called, so the descriptor shows
        /// whatever item is at that position now, not the item present at construction.
        /// </summary>
        private readonly int index = -1;

        /// <summary>
        /// Initialize a EntryInfoCollectionPropertyDescriptor instance.
        /// </summary>
        /// <param name="coll">The collection holding the EntryInfo objects</param>
        /// <param name="idx">The index of the item</param>
        public EntryInfoCollectionPropertyDescriptor(EntryInfoCollection coll, int idx)
            : base("#" + idx.ToString(), null)
        {
            // The base name "#" + idx must match the Name property, so index 3 yields "#3" in
            // both.
            this.collection = coll;
            this.index = idx;
        }


        /// <summary>
        /// Gets the attributes for this entry.
        /// </summary>
        public override AttributeCollection Attributes
        {
            // An empty attribute set; the grid gets no category, browsable or editor attributes
            // from this descriptor.
            get { return new AttributeCollection(null); }
        }

        /// <summary>
        /// Returns a value indicating that the entry value can be reset.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override bool CanResetValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Gets the Type of the component property.
        /// </summary>
        public override Type ComponentType
        {
            get { return this.collection.GetType(); }
        }

        /// <summary>
        /// Gets the entry name to show.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                EntryInfo info = this.collection[index];
                return info.ToString();

            }
        }

        /// <summary>
        /// Gets subindex and name of the item as descriptore.
        /// </summary>
        public override string Description
        {
            get
            {
                EntryInfo info = this.collection[index];
                StringBuilder sb = new StringBuilder();
                // Subindex and name are joined by a bare comma; subindex 2 with name "Speed" gives
                // "2,Speed".
                sb.Append(info.Subindex);
                sb.Append(",");
                sb.Append(info.Name);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the entry value to show in the PropertyGrid.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override object GetValue(object component)
        {
            return this.collection[index];
        }

        /// <summary>
        /// Gets a value indicatingthat the entry can not changed in the PropertyGrid.
        /// </summary>
        public override bool IsReadOnly
        {
            // Read-only, so the grid offers no editing for the entry.
            get { return true; }
        }

        /// <summary>
        /// Gets the display name of the item.
        /// </summary>
        public override string Name
        {
            get { return "#" + this.index.ToString(); }
        }

        /// <summary>
        /// Gets the type of the value object.
        /// </summary>
        public override Type PropertyType
        {
            // The runtime type of the current item is reported, so the grid picks its editor and
            // converter from the actual entry type.
            get { return this.collection[index].GetType(); }
        }

        /// <summary>
        /// Resets the property value to the default value.
        /// </summary>
        /// <param name="component"></param>
        public override void ResetValue(object component)
        {
        }


        /// <summary>
        /// Gets a value indicating that a value shall be serialized.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Sets the entry value.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="value"></param>
        public override void SetValue(object component, object value)
        {
        }
    }
}
