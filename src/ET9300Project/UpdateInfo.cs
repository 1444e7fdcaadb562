/*
 * Describes the newest tool and SSC versions, a patch text with its derived hash, and a list of
 * issues. Instances are read from a file or an XmlDocument and written to a file through one
 * shared XmlSerializer. Version values are excluded from XML and carried as text by the XmlValue
 * properties. Equality compares the versions, the patch and the issues element by element.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using ET9300Utilities.SystemFunctions;

namespace ET9300Utilities.ET9300Project
{
  public class UpdateInfo
  {
    [XmlIgnore()]
    public Version LatestToolVersion
    {
      get;
      set;
    }

    /// <summary>
    /// Empty or missing text gives null, and malformed text makes new Version throw during
    /// deserialization.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public string LatestToolVersionXmlValue
    {
      get
      {
        return LatestToolVersion?.ToString();
      }
      set
      {
        LatestToolVersion = string.IsNullOrEmpty(value) ? null : new Version(value);
      }
    }

    [XmlIgnore()]
    public Version LatestSscVersion
    {
      get;
      set;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public string LatestSscVersionXmlValue
    {
      get
      {
        return LatestSscVersion?.ToString();
      }
      set
      {
        LatestSscVersion = string.IsNullOrEmpty(value) ? null : new Version(value);
      }
    }

    private string _Patch;
    public string Patch
    {
      get
      {
        return _Patch;
      }
      set
      {
        // The hash is only recomputed when the text actually changes. Because PatchHash is not
        // serialized, it gets its value here when the deserializer assigns Patch. If Patch is
        // never set, PatchHash stays null.
        if (_Patch != value)
        {
          _Patch = value;
          PatchHash = Hash.CreateHashFromString(_Patch);
        }
      }
    }

    [XmlIgnore()]
    public string PatchHash
    {
      get;
      private set;
    }

    public IssueCollection Issues
    {
      get;
      set;
    }

    /// <summary>
    /// Kept in a static field because the framework does not cache serializers built with the
    /// extra-types constructor, and each such construction generates a new assembly.
    /// </summary>
    private static XmlSerializer _InfoSerializer;

    /// <summary>
    /// One serializer for Load and Save, created on first use.
    /// </summary>
    private static XmlSerializer InfoSerializer
    {
      get { return _InfoSerializer ?? (_InfoSerializer = new XmlSerializer(typeof(UpdateInfo), typeof(UpdateInfo).GetNestedTypes())); }
    }

    public static UpdateInfo Load(string file)
    {
      // A missing file gives null instead of an exception. XML that deserializes to something
      // other than UpdateInfo also gives null through the as cast.
      if (!File.Exists(file))
        return null;
      XmlSerializer xSerializer = InfoSerializer;
      // FileShare.ReadWrite lets the file be read while another process holds it open for writing.
      using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        using (TextReader reader = new StreamReader(stream))
        {
          return xSerializer.Deserialize(reader) as UpdateInfo;
        }
      }
    }

    public static UpdateInfo Load(XmlDocument xDoc)
    {
      XmlSerializer xSerializer = InfoSerializer;
      using (TextReader reader = new StringReader(xDoc.OuterXml))
      {
        return xSerializer.Deserialize(reader) as UpdateInfo;
      }
    }

    public void Save(string file)
    {
      XmlSerializer xSerializer = InfoSerializer;
      // FileMode.Create truncates an existing file first, so an exception during Serialize leaves
      // it partly written.
      using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
      {
        xSerializer.Serialize(stream, this);
      }
    }

    public override bool Equals(object obj)
    {
      UpdateInfo y = obj as UpdateInfo;
      if (y == null)
        return false;
      if (LatestToolVersion != y.LatestToolVersion)
        return false;
      if (LatestSscVersion != y.LatestSscVersion)
        return false;
      if (Patch != y.Patch)
        return false;
      // Uses the IssueCollection operator: both null are equal, and otherwise the counts must
      // match and the issues must be equal in order.
      if (Issues != y.Issues)
        return false;
      return true;
    }

    public override int GetHashCode()
    {
      // PatchHash is left out because it follows from Patch. Issues hashes element by element,
      // which keeps equal objects on the same hash.
      return (LatestToolVersion, LatestSscVersion, Patch, Issues).GetHashCode();
    }

    public static bool operator !=(UpdateInfo x, UpdateInfo y)
    {
      return !(x == y);
    }

    public static bool operator ==(UpdateInfo x, UpdateInfo y)
    {
      // ReferenceEquals avoids recursing into this operator, so a null on either side is handled
      // before Equals runs.
      if (object.ReferenceEquals(x, null))
        return object.ReferenceEquals(y, null);
      if (object.ReferenceEquals(y, null))
        return false;
      return x.Equals(y);
    }
  }
}
