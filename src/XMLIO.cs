using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// XML to and from files and strings through XmlSerializer.
/// </summary>
public static class XMLIO
{
    public static void Export<T>(T obj, string path)
    {
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (StreamWriter writer = new StreamWriter(path))
        {
            serializer.Serialize(writer, obj);
        }
    }

    /// <summary>
    /// Default (null) for null or empty text.
    /// </summary>
    public static T Deserialization<T>(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return default(T);
        }
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (StringReader reader = new StringReader(xml))
        {
            return (T)serializer.Deserialize(reader);
        }
    }

    /// <summary>
    /// Default (null) when there is no such file.
    /// </summary>
    public static T Load<T>(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("No xml file at path: " + path);
            return default(T);
        }
        return Deserialization<T>(File.ReadAllText(path));
    }
}
