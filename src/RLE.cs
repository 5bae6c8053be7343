/*
 * Expands run-length-encoded RGB data in which every 4-byte record is a count byte followed by one
 * red, green and blue value, and that pixel is repeated count times.
 */
namespace GifMaker
{
    internal class RLE
    {
        public static void DecompressRGB(byte[] compressed, byte[] decompressed)
        {
            unsafe
            {
                fixed(byte* compressedStart = compressed)
                fixed(byte* decompressedStart = decompressed)
                {
                    byte* compressionPointer = compressedStart;
                    byte* decompressionPointer = decompressedStart;
                    byte* compressionLimit = compressedStart + compressed.Length;
                    byte* decompressionLimit = decompressedStart + decompressed.Length;
                    // Stops once fewer than four bytes remain or the output is full, so a trailing
                    // partial record is ignored.
                    while (compressionPointer + 3 < compressionLimit && decompressionPointer < decompressionLimit)
                    {
                        // A count of 0 writes nothing, and 255 is the longest run; the record
                        // 2,10,20,30 yields 10,20,30,10,20,30.
                        int length = *compressionPointer;
                        // If a run would overflow the output, it prints a message and returns,
                        // leaving the rest of the output untouched, which is zeros for a freshly
                        // allocated buffer.
                        if (decompressionPointer + length * 3 > decompressionLimit)
                        {
                            Console.WriteLine("DecompressRGB got too small output array!");
                            return;
                        }
                        for (int i = 0;i < length; i++)
                        {
                            *decompressionPointer = compressionPointer[1];
                            decompressionPointer++;
                            *decompressionPointer = compressionPointer[2];
                            decompressionPointer++;
                            *decompressionPointer = compressionPointer[3];
                            decompressionPointer++;
                        }

                        compressionPointer += 4;
                    }
                }
            }
        }
    }
}
