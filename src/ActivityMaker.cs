/*
 * Loads and saves the activity database as one-line JSON through FullSerializer, switching between
 * two file paths under Assets/Resources. LoadActivityDatabase reads a single line, which matches
 * SaveActivityDatabase writing compressed JSON with one WriteLine. After loading, activityList
 * refers to the loaded pool, and saving wraps activityList in a fresh database. A nested helper
 * gzips strings into Base64 with a length prefix and reverses the process.
 */
using UnityEngine;
using FullSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

[System.Serializable]
public class ActivityDatabase
{
    public List<EventActivity> pool = new List<EventActivity>();

    public ActivityDatabase()
    {
        this.pool = new List<EventActivity>();
    }
    /// <summary>
    /// Static path used by ActivityPool.SaveActivityDatabase; ActivityMaker keeps its own
    /// switchable path.
    /// </summary>
    public static string path = "Assets/Resources/" + string.Format("Data/Activities/ActivityDatabase.json");
}

public class ActivityMaker : MonoBehaviour
{
    public ActivityDatabase activityDatabase;

    private ConfigurationDataRaw m_Configuration;
    [HideInInspector]
    public List<EventActivity> activityList = new List<EventActivity>();

    /// <summary>
    /// Defaults to the same file as setGlobalPath, while setCNPath points at a separate database
    /// file; the choice affects only later load and save calls.
    /// </summary>
    private string path = string.Format("{0}Data/Activities/ActivityDatabase.json", "Assets/Resources/");

    public void setCNPath()
    {
        path = string.Format("{0}Data/Activities/CN_ActivityDatabase.json", "Assets/Resources/");
    }

    public void setGlobalPath()
    {
        path = string.Format("{0}Data/Activities/ActivityDatabase.json", "Assets/Resources/");
    }

    public void LoadActivityDatabase()
    {
        StreamReader reader = new StreamReader(path);
        try
        {
            // Only the first line is parsed, so the file must hold the whole JSON on one line, as
            // SaveActivityDatabase writes it.
            var data = fsJsonParser.Parse(reader.ReadLine());
            object deserialized = null;
            var serializer = new fsSerializer();
            // AssertSuccessWithoutWarnings throws on failure or warnings; the finally block still
            // closes the reader.
            serializer.TryDeserialize(data, typeof(ActivityDatabase), ref deserialized).AssertSuccessWithoutWarnings();
            this.activityDatabase = deserialized as ActivityDatabase;
        }
        finally
        {
            reader.Close();
        }

        if (this.activityDatabase == null)
        {
            Debug.LogError("Failed to load activity database at path: " + this.path);
        }
        this.activityList = this.activityDatabase.pool;
    }

    public void SaveActivityDatabase()
    {
        this.activityDatabase = new ActivityDatabase();
        if (this.activityDatabase != null)
        {
            this.activityDatabase.pool = this.activityList;
            fsData data;
            var serializer = new fsSerializer();
            serializer.TrySerialize(typeof(ActivityDatabase), this.activityDatabase, out data).AssertSuccessWithoutWarnings();
            StreamWriter writer = new StreamWriter(this.path);
            writer.WriteLine(fsJsonPrinter.CompressedJson(data));
            writer.Close();
        }
    }

    private string GetDataFilePathOnCurrentDevice(string path)
    {
        return path;
    }

    private void LoadAsset(string name, string url, string localPath)
    {
        // Stores the text read from localPath under name in the configuration's files.
        var www = new WWW(localPath);
        this.m_Configuration.files.Add(name, www.text);
    }

    internal static class StringCompressor
    {
        /// <summary>
        /// Compresses the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            MemoryStream memoryStream = new MemoryStream();
            // leaveOpen is true so that memoryStream stays usable after the gzip stream is
            // disposed, which is what writes its final block.
            using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            // Layout: a 4-byte original UTF-8 length in BitConverter byte order, followed by the
            // gzip data, all Base64-encoded; a 10-byte text gives 4 bytes plus the compressed
            // bytes.
            var gZipBuffer = new byte[compressedData.Length + 4];
            System.Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        /// <summary>
        /// Decompresses the string.
        /// </summary>
        /// <param name="compressedText">The compressed text.</param>
        /// <returns></returns>
        public static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The length prefix sizes the output buffer; the gzip data after it is copied into
                // the stream and rewound before decompressing.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                memoryStream.Position = 0;
                using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    gZipStream.Read(buffer, 0, buffer.Length);
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
