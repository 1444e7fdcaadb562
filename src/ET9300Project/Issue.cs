/*
 * Holds one known issue, tied to an SSC version, in a form that XmlSerializer can read and write.
 * The Version property is excluded from XML and travels as text through SscVersionXmlValue. Id
 * combines version and number, and equality compares every stored property by value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ET9300Utilities.ET9300Project
{
  public class Issue
  {
    [XmlIgnore()]
    public Version SscVersion
    {
      get;
      set;
    }

    /// <summary>
    /// Text form of SscVersion used by the serializer. Empty or missing text gives null, and
    /// malformed text makes new Version throw during deserialization.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public string SscVersionXmlValue
    {
      get
      {
        return SscVersion?.ToString();
      }
      set
      {
        SscVersion = string.IsNullOrEmpty(value) ? null : new Version(value);
      }
    }

    public int Number
    {
      get;
      set;
    }

    [XmlIgnore()]
    public string Id
    {
      get
      {
        // For example, version 5.12 and number 3 give "5.12_3", and a null version gives "_3".
        return string.Format("{0}_{1}", SscVersion, Number);
      }
    }

    public string Tag
    {
      get;
      set;
    }

    public string Abstract
    {
      get;
      set;
    }

    public string ActiveExpression
    {
      get;
      set;
    }

    public string Condition
    {
      get;
      set;
    }

    public string Description
    {
      get;
      set;
    }

    public string Solution
    {
      get;
      set;
    }

    public bool IncludedInPatch
    {
      get;
      set;
    }

    public override bool Equals(object obj)
    {
      // Every stored property counts, so two issues with the same Id but different text or patch
      // flag are unequal. Version's own operator compares by value and accepts nulls.
      Issue y = obj as Issue;
      if (y == null)
        return false;
      if (SscVersion != y.SscVersion)
        return false;
      if (Number != y.Number)
        return false;
      if (Tag != y.Tag)
        return false;
      if (Abstract != y.Abstract)
        return false;
      if (ActiveExpression != y.ActiveExpression)
        return false;
      if (Condition != y.Condition)
        return false;
      if (Description != y.Description)
        return false;
      if (Solution != y.Solution)
        return false;
      if (IncludedInPatch != y.IncludedInPatch)
        return false;
      return true;
    }

    public override int GetHashCode()
    {
      // Hashes the same nine properties that Equals compares, so equal issues share a hash code.
      // The last two are grouped so the tuple stays within seven plain elements plus one nested
      // one.
      return (SscVersion, Number, Tag, Abstract, ActiveExpression, Condition, Description, (Solution, IncludedInPatch)).GetHashCode();
    }

    public static bool operator !=(Issue x, Issue y)
    {
      return !(x == y);
    }

    public static bool operator ==(Issue x, Issue y)
    {
      // ReferenceEquals keeps these checks from calling the operator recursively. Two nulls are
      // equal, and null against an instance is not.
      if (object.ReferenceEquals(x, null))
        return object.ReferenceEquals(y, null);
      if (object.ReferenceEquals(y, null))
        return false;
      return x.Equals(y);
    }
  }
}
