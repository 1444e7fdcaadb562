namespace ET9300Utilities.ApplicationHandler
{
	/// <summary>
	/// Handle all entries of an object (object dictionary)
	/// </summary>
	public class EntryGroupDescriptionCollection:System.Collections.ObjectModel.Collection<EntryGroupDescription>
	{
		
		/// <summary>
		/// Raised after every insert, remove, replace or clear, so a listener sees the collection
		/// after the change.
		/// </summary>
		public event EntryGroupCollectionChanged OnEntryGroupChanged;
		
		protected override void InsertItem(int index, EntryGroupDescription item)
		{
			base.InsertItem(index, item);
			
			if(OnEntryGroupChanged != null)
				OnEntryGroupChanged();
			
		}
		
		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			
			if(OnEntryGroupChanged != null)
				OnEntryGroupChanged();
			
		}
		
		protected override void SetItem(int index, EntryGroupDescription item)
		{
			base.SetItem(index, item);
			
			if(OnEntryGroupChanged != null)
				OnEntryGroupChanged();
		}
		
		protected override void ClearItems()
		{
			base.ClearItems();
			
			if(OnEntryGroupChanged != null)
				OnEntryGroupChanged();
		}
		
		/// <summary>
		/// Ranges are inclusive at both ends; they may overlap, and a match in any one range is
		/// enough.
		/// </summary>
		public bool SubindexIsDefinedInRange(byte si)
		{
			foreach (var egd in this)
			{
				
				
				if(egd.FirstSi <= si && egd.LastSi >= si)
					return true;
			}
			
			return false;
		}
		
	}
}
