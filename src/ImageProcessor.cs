/*
 * Turns one run-length-encoded raw RGB frame into a GIF-ready image on a worker thread. The
 * constructor captures the inputs, and DownScaleImage decompresses, flips, optionally resizes and
 * reduces the frame to 128 colors, then stores the result in its own slot of a shared array.
 */
using ImageMagick;

namespace GifMaker
{
    internal class ImageProcessor
    {
        public ImageProcessor(ref MagickImage[] destination, int index, byte[] compressedBytes, int origSize, MagickReadSettings settings, int delay, float scale)
        {
            this.destination = destination;
            this.index = index;
            this.compressedBytes = compressedBytes;
            this.origSize = origSize;
            this.settings = settings;
            this.delay = delay; // Delay is in 1/100 of a second
            this.scale = scale;
        }

        internal void DownScaleImage(object? threadContext)
        {
            byte[] decompressedBytes = new byte[origSize];
            RLE.DecompressRGB(compressedBytes, decompressedBytes);
            MagickImage tmp = new(decompressedBytes, settings);
            tmp.AnimationDelay = (uint)delay;
            tmp.GifDisposeMethod = GifDisposeMethod.Previous;

            tmp.Flip();
            if (scale != 1.0)
                tmp.AdaptiveResize((uint)(tmp.Width * scale), 0);
            tmp.Quantize(new QuantizeSettings { Colors = 128 });
            // Each worker gets its own index from the caller's loop, and a non-null slot tells the
            // caller this frame is done.
            destination[index] = tmp;
        }

        private MagickImage[] destination;
        private int index;
        private byte[] compressedBytes;
        private int origSize;
        private MagickReadSettings settings;
        private int delay;
        private float scale;
    }
}
