using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ET9300Utilities.ET9300Project.Configuration;

namespace ET9300Utilities.ET9300Project
{
  /// <summary>
  /// Settings are keyed by Name, so adding two settings with the same Name throws from the base
  /// collection.
  /// </summary>
  public class SlaveSettingCollection : KeyedCollection<string,SlaveSetting>
  {
    /// <summary>
    /// Hides the base key indexer and scans linearly, so an unknown name yields null instead of
    /// throwing KeyNotFoundException.
    /// </summary>
    public SlaveSetting this[string Name]
    {
      get
      {
        return this.FirstOrDefault(x => x.Name == Name);
      }
    }

    public SlaveSettingCollection()
    {

    }

    public SlaveSettingCollection(List<SettingType> list)
    {
      for (int i = 0; i < list.Count; i++)
        Add(new SlaveSetting(list[i]));
    }

    /// <summary>
    /// Builds a fresh DefineCollection on every read, so callers get a snapshot and repeated reads
    /// inside a loop cost a full rebuild each time.
    /// </summary>
    internal DefineCollection DefineCollection
    {
      get
      {
        DefineCollection defines = new DefineCollection();

        for (int i = 0; i < Count; i++)
          defines.Add(this[i]);
        return defines;
      }
    }

    /// <summary>
    /// Goes through the linear-scan indexer, so a null or missing key gives false rather than an
    /// exception.
    /// </summary>
    public bool Contains(string key)
    {
      return this[key] != null;
    }

    private void AddRange(SlaveSetting[] settings)
    {
      if (settings == null)
        throw new ArgumentNullException("Setting array shall not be null");
      for (int i = 0; i < settings.Length; i++)
        Add(settings[i]);
    }

    private event EventHandler ItemsChanged;

    
    /// <summary>
    /// Raised only on clear and remove; inserts and replacements through the base collection do not
    /// raise it.
    /// </summary>
    internal virtual void OnItemsChanged()
    {
      if (this.ItemsChanged != null)
        this.ItemsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clears the items/list.
    /// </summary>
    protected override void ClearItems()
    {
      base.ClearItems();
      OnItemsChanged();
    }

    /// <summary>
    /// Removes the item at the given index of the collection.
    /// </summary>
    /// <param name="index">The index of the item to be removed.</param>
    protected override void RemoveItem(int index)
    {
      base.RemoveItem(index);
      OnItemsChanged();
    }

    protected override string GetKeyForItem(SlaveSetting item)
    {
      return item.Name;
    }

    /// <summary>
    /// Creates a copy of the collection
    /// </summary>
    /// <param name="cpyProject">
    /// Project owner of the copied collection
    /// </param>
    /// <returns>
    /// A Copied Collection
    /// </returns>
    internal SlaveSettingCollection CopyTo(SlaveProject cpyProject)
    {
      // Each setting is copied against the new owner project, so the copy holds no items from this
      // collection.
      SlaveSettingCollection cpy = new SlaveSettingCollection();
      for (int i = 0; i < this.Count; i++)
        cpy.Add(this[i].CopyTo(cpyProject));
      return cpy;
    }

  }
}
