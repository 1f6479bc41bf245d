/*
 * Stream helpers used by FileUtils: a chunked copy, reading a whole stream into a byte array,
 * line-based text reading and writing, and in-memory GZip compression and decompression, both of
 * which run through Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Dalvatro.SYSADEX.Util
{
    public static class StreamUtils
    {
        public static void Copy(Stream aoInput, Stream aoOutput)
        {
            // Copies from the input's current position to its end in 1024-byte blocks, flushing
            // the output after each block.
            Byte[] lcBuffer = new Byte[1024];

            int liRead = aoInput.Read(lcBuffer, 0, lcBuffer.Length);

            while (liRead > 0)
            {
                aoOutput.Write(lcBuffer, 0, liRead);
                aoOutput.Flush();
                liRead = aoInput.Read(lcBuffer, 0, lcBuffer.Length);
            }
        }

        public static Byte[] ToArray(Stream aoInput)
        {
            Byte[] lcOutput;
            // A MemoryStream returns its whole contents, whatever its current position.
            if (aoInput is MemoryStream)
                lcOutput = ((MemoryStream)aoInput).ToArray();
            else
            {
                try
                {
                    // Reads from the current position until the array is full or the stream ends,
                    // as one Read may return fewer bytes than asked.
                    lcOutput = new Byte[aoInput.Length];
                    int liRead, liTotal = 0;
                    while (liTotal < lcOutput.Length && (liRead = aoInput.Read(lcOutput, liTotal, lcOutput.Length - liTotal)) > 0)
                        liTotal += liRead;
                }
                catch (Exception)
                {
                    // Reached when Length or Read throws, as on a stream that cannot seek; the
                    // remaining bytes are then collected through a MemoryStream.
                    using (MemoryStream lsTemp = new MemoryStream())
                    {
                        Copy(aoInput, lsTemp);
                        lcOutput = lsTemp.ToArray();
                    }
                }
            }
            return lcOutput;
        }

        public static List<String> LoadStringList(StreamReader aoReader)
        {
            List<string> loList = new List<string>();
            // Reads to the end of the stream; an empty line is an empty entry.
            for (String lsLine = aoReader.ReadLine(); lsLine != null; lsLine = aoReader.ReadLine())
            {
                loList.Add(lsLine);
            }
            return loList;
        }

        public static void SaveStringList(StreamWriter aoWriter, List<String> aoList)
        {
            // The cast selects the ICollection overload; without it, the call would bind back to
            // this same method.
            SaveStringList(aoWriter, (ICollection<String>)aoList);
        }

        public static void SaveStringList(StreamWriter aoWriter, ICollection<String> aoList)
        {
            foreach (String lsLine in aoList)
                aoWriter.WriteLine(lsLine);
        }

        public static Byte[] Compress(Stream aoSource)
        {
            MemoryStream locTempStream = new MemoryStream();
            // The source is rewound and compressed whole, so it must support seeking.
            aoSource.Seek(0, SeekOrigin.Begin);
            // The GZipStream is disposed before ToArray so that its buffered data and footer reach
            // locTempStream.
            using (GZipStream loCompress = new GZipStream(locTempStream, CompressionMode.Compress))
            {
                Copy(aoSource, loCompress);
            }
            return locTempStream.ToArray();
        }

        public static Stream Decompress(Byte[] aoSource)
        {
            MemoryStream locTempCompressedStream = new MemoryStream(aoSource.Length);
            MemoryStream locTempStream = new MemoryStream();
            locTempCompressedStream.Write(aoSource, 0, aoSource.Length);
            locTempCompressedStream.Seek(0, SeekOrigin.Begin);
            using (GZipStream loCompress = new GZipStream(locTempCompressedStream, CompressionMode.Decompress))
            {
                Copy(loCompress, locTempStream);
            }
            // The result is rewound so the caller reads the decompressed bytes from the start; the
            // caller owns the returned stream.
            locTempStream.Seek(0, SeekOrigin.Begin);
            return locTempStream;
        }
    }

}
