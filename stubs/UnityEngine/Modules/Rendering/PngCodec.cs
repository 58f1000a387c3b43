// Part of the stand-in for UnityEngine.Texture2D (engine image conversion module): PNG encoding
// and decoding with zlib from System.IO.Compression, and reading a JPEG's size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    static class PngCodec
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        /// <summary>8-bit RGBA PNG; rows are stored bottom-up in the texture and top-down in the file.</summary>
        public static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new byte[(width * 4 + 1) * height];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                    z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(signature, 0, signature.Length);
                var ihdr = new byte[13];
                WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
                ihdr[8] = 8; ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        /// <summary>Decodes non-interlaced PNG of 8-bit grey, grey+alpha, RGB, RGBA or palette (1-8 bit) colour.</summary>
        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0; pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;

            int bitDepth = 0, colourType = 0, interlace = 0;
            byte[] palette = null, paletteAlpha = null;
            var idat = new MemoryStream();
            int p = 8;
            while (p + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int start = p + 8;
                if (start + len > data.Length) return false;
                if (type == "IHDR")
                {
                    width = (int)ReadBE(data, start); height = (int)ReadBE(data, start + 4);
                    bitDepth = data[start + 8]; colourType = data[start + 9]; interlace = data[start + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                else if (type == "tRNS") { paletteAlpha = new byte[len]; Array.Copy(data, start, paletteAlpha, 0, len); }
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                // Each chunk's trailing CRC is stepped over and never compared.
                p = start + len + 4;
            }
            // Interlaced images are refused here. So are bit depths other than 8, except 1, 2 or 4
            // for palette images. Unity's LoadImage reads these standard PNG forms.
            if (width <= 0 || height <= 0 || interlace != 0) return false;
            int channels;
            switch (colourType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return false;
            }
            if (bitDepth != 8 && !(colourType == 3 && bitDepth < 8)) return false;

            int bitsPerPixel = channels * bitDepth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return false;
            }

            var prev = new byte[stride];
            var cur = new byte[stride];
            pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int rs = row * (stride + 1);
                byte filter = raw[rs];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[rs + 1 + i];
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) >> 1; break;
                        case 4: x += Paeth(a, b, c); break;
                    }
                    cur[i] = (byte)x;
                }
                int y = height - 1 - row;
                for (int col = 0; col < width; col++)
                {
                    Color32 px;
                    switch (colourType)
                    {
                        case 0: px = new Color32(cur[col], cur[col], cur[col], 255); break;
                        case 2: px = new Color32(cur[col * 3], cur[col * 3 + 1], cur[col * 3 + 2], 255); break;
                        case 4: px = new Color32(cur[col * 2], cur[col * 2], cur[col * 2], cur[col * 2 + 1]); break;
                        case 6: px = new Color32(cur[col * 4], cur[col * 4 + 1], cur[col * 4 + 2], cur[col * 4 + 3]); break;
                        default:
                            int bit = col * bitDepth;
                            int index = (cur[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
                            if (palette == null || index * 3 + 2 >= palette.Length) return false;
                            byte alpha = paletteAlpha != null && index < paletteAlpha.Length ? paletteAlpha[index] : (byte)255;
                            px = new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], alpha);
                            break;
                    }
                    pixels[y * width + col] = px;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        /// <summary>Width and height from a JPEG's start-of-frame marker.</summary>
        public static bool TryReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            int p = 2;
            while (p + 9 < data.Length)
            {
                if (data[p] != 0xFF) { p++; continue; }
                byte marker = data[p + 1];
                int len = (data[p + 2] << 8) | data[p + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[p + 5] << 8) | data[p + 6];
                    width = (data[p + 7] << 8) | data[p + 8];
                    return width > 0 && height > 0;
                }
                p += 2 + len;
            }
            return false;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
            crc = Crc(crc, body, 0, body.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte[] buf, int off, int len)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            for (int i = off; i < off + len; i++) crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static uint ReadBE(byte[] b, int o)
        {
            return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        }
    }
}
