/*
 * Holds the JSON metadata read beside the frame data file, including per-frame byte counts, and
 * declares a source-generated serializer context so JsonSerializer can read it through generated
 * code.
 */
using System.Text.Json.Serialization;

namespace Gifmaker
{
    class GifMetadata
    {
        public FrameData[] Frames { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int FPS { get; set; }
        public float Scale { get; set; }

        internal class FrameData
        {
            public int FrameCompressedSize { get; set; }
            public int FrameOrigSize { get; set; }
        }
    }

    [JsonSerializable(typeof(GifMetadata))]
    [JsonSerializable(typeof(GifMetadata.FrameData))]
    [JsonSerializable(typeof(System.Collections.BitArray))]
    internal partial class SourceGenerationContext : JsonSerializerContext
    {
    }
}
