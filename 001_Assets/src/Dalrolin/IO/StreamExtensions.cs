namespace Dalrolin.IO
{
    using System.IO;

    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream to its end from its current position. <paramref name="expectedLength"/>
        /// only sizes the first buffer; a stream holding more or fewer bytes is read whole.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream, int expectedLength)
        {
            using (MemoryStream memory = new MemoryStream(expectedLength > 0 ? expectedLength : 0))
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
