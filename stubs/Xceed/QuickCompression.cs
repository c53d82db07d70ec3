// Stand-in for the Xceed Compression component (Xceed.Compression.QuickCompression): only the
// members the project calls, with the work handed to System.IO.Compression (Deflate).
using System.IO;
using System.IO.Compression;

namespace Xceed.Compression
{
    public static class QuickCompression
    {
        public static byte[] Compress(byte[] Data)
        {
            using (MemoryStream Output = new MemoryStream())
            {
                using (DeflateStream Deflate = new DeflateStream(Output, CompressionLevel.Optimal))
                {
                    Deflate.Write(Data, 0, Data.Length);
                }
                return Output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] Data)
        {
            using (DeflateStream Inflate = new DeflateStream(new MemoryStream(Data), CompressionMode.Decompress))
            using (MemoryStream Output = new MemoryStream())
            {
                Inflate.CopyTo(Output);
                return Output.ToArray();
            }
        }
    }
}
