using System;
using System.IO;
using System.Xml.Serialization;

namespace jp.torlatix.ex
{
  /// <summary>
  /// Reads and writes settings, caches and program guides as XML through XmlSerializer.
  /// </summary>
  public static class EXMLSerializer
  {
    /// <summary>
    /// Writes the object to the file, creating its folder when it is missing.
    /// </summary>
    public static void saveXML(FileInfo file, object obj)
    {
      file.Directory.Create();
      using (var stream = new FileStream(file.FullName, FileMode.Create))
      {
        new XmlSerializer(obj.GetType()).Serialize(stream, obj);
      }
    }

    /// <summary>
    /// Returns the object read from the file, or null when the file is missing or can't be read.
    /// The FileInfo is refreshed first, so a file written after it was made is seen.
    /// </summary>
    public static object loadXML(FileInfo file, Type type)
    {
      file.Refresh();
      if (!file.Exists) { return null; }
      try
      {
        using (var stream = file.OpenRead())
        {
          return loadXML(stream, type);
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Malformed XML throws XmlSerializer's InvalidOperationException.
    /// </summary>
    public static object loadXML(Stream stream, Type type)
    {
      return new XmlSerializer(type).Deserialize(stream);
    }
  }
}
