// Stand-in for the engine's WWW (UnityEngine): reads a local path or file:// URL at once; there is no network, so other URLs fail.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        public string url { get; }
        public byte[] bytes { get; }
        public string error { get; }
        /// <summary>
        /// Stays true from construction on, even after a failed read, while the engine's request
        /// starts with isDone false and completes later.
        /// </summary>
        public bool isDone => true;
        public float progress => 1f;
        public string text => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);

        public WWW(string url)
        {
            this.url = url;
            string path = url;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(url.Substring("file://".Length));
            }
            else if (url == null || url.Contains("://"))
            {
                error = "No network: cannot fetch " + url;
                return;
            }
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = e.Message;
            }
        }

        public void Dispose()
        {
        }
    }
}
