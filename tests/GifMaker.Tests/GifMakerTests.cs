using System.Diagnostics;
using ImageMagick;
using Xunit;

namespace GifMaker.Tests
{
    public class GifMakerTests
    {
        private const int Width = 4, Height = 3;

        /// <summary>
        /// Starts the built program the way a user does, on the given path, and returns its exit
        /// code and what it printed.
        /// </summary>
        private static (int ExitCode, string Output) RunGifMaker(string path)
        {
            ProcessStartInfo start = new("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(RLE).Assembly.Location);
            start.ArgumentList.Add(path);
            using Process process = Process.Start(start)!;
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private static string NewTempPath()
        {
            string folder = Directory.CreateTempSubdirectory("gifmaker").FullName;
            return Path.Combine(folder, "clip.gif");
        }

        [Theory]
        [InlineData(25, 4u)]
        [InlineData(0, 20u)] // A zero FPS falls back to a delay of 20.
        public void MakesAnimatedGifAndDeletesInputs(int fps, uint delay)
        {
            string path = NewTempPath();
            byte[][] colours = { new byte[] { 255, 0, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 0, 255 } };
            using (FileStream data = File.Create(path + ".data"))
            {
                // Each frame: a white first row, then the rest in the frame's colour.
                foreach (byte[] colour in colours)
                {
                    data.Write(new byte[] { Width, 255, 255, 255 });
                    data.Write(new byte[] { Width * (Height - 1), colour[0], colour[1], colour[2] });
                }
            }
            int origSize = Width * Height * 3;
            File.WriteAllText(path + ".meta",
                "{\"Frames\":[" + string.Join(",", colours.Select(_ => $"{{\"FrameCompressedSize\":8,\"FrameOrigSize\":{origSize}}}")) +
                $"],\"Width\":{Width},\"Height\":{Height},\"FPS\":{fps},\"Scale\":2}}");

            (int exitCode, _) = RunGifMaker(path);

            Assert.Equal(0, exitCode);
            using MagickImageCollection gif = new(path);
            Assert.Equal(MagickFormat.Gif, gif[0].Format);
            Assert.Equal(colours.Length, gif.Count);
            Assert.Equal(2u * Width, gif[0].Width);
            Assert.All(gif, frame => Assert.Equal(delay, frame.AnimationDelay));
            // Flipped: the data's first row (white) is the bottom row of the GIF.
            using IPixelCollection<byte> pixels = gif[0].GetPixels();
            Assert.Equal(MagickColors.White, pixels.GetPixel(0, (int)gif[0].Height - 1).ToColor());
            Assert.Equal(MagickColors.Red, pixels.GetPixel(0, 0).ToColor());
            Assert.False(File.Exists(path + ".data"));
            Assert.False(File.Exists(path + ".meta"));
        }

        [Fact]
        public void RefusesMissingMeta()
        {
            string path = NewTempPath();
            File.WriteAllBytes(path + ".data", new byte[] { 1, 0, 0, 0 });

            (int exitCode, string output) = RunGifMaker(path);

            Assert.Equal(100, exitCode);
            Assert.Contains("Missing files", output);
            Assert.False(File.Exists(path));
            Assert.True(File.Exists(path + ".data"));
        }

        [Fact]
        public void DecompressRGBFollowsTheRecordRules()
        {
            // A record expands to count × RGB; a count of 0 writes nothing.
            byte[] output = new byte[9];
            RLE.DecompressRGB(new byte[] { 2, 1, 2, 3, 0, 9, 9, 9, 1, 4, 5, 6 }, output);
            Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 4, 5, 6 }, output);

            // A trailing record shorter than 4 bytes is ignored.
            output = new byte[6];
            RLE.DecompressRGB(new byte[] { 1, 7, 8, 9, 1, 5, 5 }, output);
            Assert.Equal(new byte[] { 7, 8, 9, 0, 0, 0 }, output);

            // A run that would overflow the output stops decoding and leaves the rest zero.
            output = new byte[9];
            RLE.DecompressRGB(new byte[] { 1, 7, 8, 9, 3, 1, 1, 1 }, output);
            Assert.Equal(new byte[] { 7, 8, 9, 0, 0, 0, 0, 0, 0 }, output);
        }
    }
}
