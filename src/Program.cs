/*
 * Converts a pair of files into an animated image written at the path given as the first argument:
 * path.meta holds the JSON metadata, and path.data holds the compressed frames stored back to
 * back. Frames are read one after another and handed to thread-pool workers for decoding and
 * resizing. Once every slot is filled, they are collected, optimized and written, and the two
 * input files are deleted.
 */
using ImageMagick;
using Gifmaker;
using System.Text.Json;

namespace GifMaker
{
    internal class Program
    {
        static int Main(string[] args)
        {
            string path = args[0];

            if (!File.Exists(path + ".data") || !File.Exists(path + ".meta"))
            {
                Console.WriteLine("Missing files");
                return 100;
            }
            GifMetadata? metadata = JsonSerializer.Deserialize(File.ReadAllText(path + ".meta"), SourceGenerationContext.Default.GifMetadata);

            // The GIF delay is in hundredths of a second, with integer division: 25 FPS gives 4. A
            // missing or zero FPS falls back to 20.
            int delay = metadata?.FPS > 0 ? 100 / metadata.FPS : 20;

            // Slots start as null, and the wait loop below counts a filled slot as a finished
            // frame.
            MagickImage[] images = new MagickImage[metadata.Frames.Length];
            MagickReadSettings settings = new()
            {
                Width = (uint)metadata.Width,
                Height = (uint)metadata.Height,
                Format = MagickFormat.Rgb
            };

            using (FileStream dataReader = new(path + ".data", FileMode.Open, FileAccess.Read))
            {
                for (int i = 0; i < metadata.Frames.Length; i++)
                {
                    GifMetadata.FrameData frame = metadata.Frames[i];
                    byte[] compressedData = new byte[frame.FrameCompressedSize];
                    // Frames must be read in metadata order, because each size tells how far to
                    // advance in the stream; a file that ends early makes ReadExactly throw.
                    dataReader.ReadExactly(compressedData, 0, frame.FrameCompressedSize);
                    ImageProcessor imageProcessor = new(ref images, i, compressedData, frame.FrameOrigSize, settings, delay, metadata.Scale);
                    ThreadPool.QueueUserWorkItem(imageProcessor.DownScaleImage);

                }
            }

            // Polls every 100 ms until all workers have stored their frame.
            while (images.Count((MagickImage img) => img != null) != metadata.Frames.Length)
            {
                Thread.Sleep(100);
            }

            MagickImageCollection imageCollection = new MagickImageCollection(images);

            Console.WriteLine("Starting gif gen");
            new QuantizeSettings().Colors = 128;
            imageCollection.Optimize();
            imageCollection.Write(path);
            File.Delete(path + ".data");
            File.Delete(path + ".meta");
            return 0;
        }
    }
}
