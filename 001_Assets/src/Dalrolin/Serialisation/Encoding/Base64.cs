namespace Dalrolin.Serialisation.Encoding
{
    using System;

    /// <summary>
    /// Standard Base64 text for binary data stored in text, e.g. images in saved strings.
    /// </summary>
    public static class Base64
    {
        public static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] Decode(string text)
        {
            return Convert.FromBase64String(text);
        }
    }
}
