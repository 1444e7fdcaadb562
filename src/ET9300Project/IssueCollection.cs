/*
 * Stores issues indexed by their Id, so adding a second issue with the same version and number
 * throws. Equality is checked item by item in order, using the Issue operator.
 */
using System.Collections.ObjectModel;

namespace ET9300Utilities.ET9300Project
{
  public class IssueCollection : KeyedCollection<string,Issue>
  {
    /// <summary>
    /// The key is taken when the item is added. Changing SscVersion or Number on a stored issue
    /// afterwards leaves it indexed under its old Id.
    /// </summary>
    protected override string GetKeyForItem(Issue item)
    {
      return item.Id;
    }

    public override bool Equals(object obj)
    {
      IssueCollection y = obj as IssueCollection;
      if (y == null)
        return false;
      if (y.Count != Count)
        return false;
      for (int i = 0; i < Count; ++i)
      {
        // Compares by position, so the same issues in a different order make the collections
        // unequal.
        if (y[i] != this[i])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Hashes the issues in their order, so two collections that compare equal give the same
    /// hash code.
    /// </summary>
    public override int GetHashCode()
    {
      // Worked example: one issue with hash h gives 17 * 31 + h, which is 527 + h.
      int hash = 17;
      foreach (Issue issue in Items)
        hash = hash * 31 + (issue == null ? 0 : issue.GetHashCode());
      return hash;
    }

    public static bool operator !=(IssueCollection x, IssueCollection y)
    {
      return !(x == y);
    }

    public static bool operator ==(IssueCollection x, IssueCollection y)
    {
      if (object.ReferenceEquals(x, null))
        return object.ReferenceEquals(y, null);
      if (object.ReferenceEquals(y, null))
        return false;
      return x.Equals(y);
    }
  }
}
