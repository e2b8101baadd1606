using System.IO;

namespace RENVATRA.Properties
{
    /// <summary>
    /// The library's embedded resources: the open-hand and gripping-hand cursors of the
    /// drag-to-scroll document viewers. The .cur files are plain placeholders (a ring and a
    /// filled disc) until the product's art is put in their place.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] curHandOpen
        {
            get { return Read("curHandOpen.cur"); }
        }

        internal static byte[] curHandGrip
        {
            get { return Read("curHandGrip.cur"); }
        }

        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("RENVATRA.Properties." + name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
