/*
 * Builds audio clips from sound files that are read whole into memory. LoadSound accepts only data
 * that starts with a RIFF header of type WAVE. LoadWav walks the chunks, takes the encoding from
 * the "fmt " chunk, and decodes the first "data" chunk through Decode into interleaved floats for
 * AudioClip. Unsupported or empty input is logged and gives null, while file read errors propagate
 * to the caller.
 */
namespace Dalrolin.Unity.IO
{
    using System;
    using System.IO;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Makes audio clips from sound files. WAV files with integer PCM (8, 16, 24 or 32 bit) or
    /// 32-bit float samples are decoded; other formats (Ogg Vorbis among them) are logged and
    /// give null.
    /// </summary>
    public static class SoundLoader
    {
        public static AudioClip LoadSound(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            string name = Path.GetFileNameWithoutExtension(path);
            if (data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
            {
                return LoadWav(data, name);
            }
            Debugging.LogAlways("[SOUND LOADER] Unsupported sound format: " + path, Debugging.MessageTypes.Warning);
            return null;
        }

        private static AudioClip LoadWav(byte[] data, string name)
        {
            int format = 0, channels = 0, frequency = 0, bits = 0;
            // Chunks begin after the 12-byte header: "RIFF", the total size and "WAVE".
            int position = 12;
            while (position + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, position, 4);
                int size = BitConverter.ToInt32(data, position + 4);
                int body = position + 8;
                // A negative size, or one that runs past the end, is cut down to the remaining
                // bytes, so a truncated file still yields what it holds.
                if (size < 0 || body + size > data.Length)
                {
                    size = data.Length - body;
                }
                if (id == "fmt ")
                {
                    // The fmt chunk holds the format tag at 0, channels at 2 and sample rate at 4;
                    // bits per sample sit at 14, past the byte rate and block align.
                    format = BitConverter.ToUInt16(data, body);
                    channels = BitConverter.ToUInt16(data, body + 2);
                    frequency = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToUInt16(data, body + 14);
                    // WAVE_FORMAT_EXTENSIBLE keeps the real format at the start of its sub-format GUID.
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(data, body + 24);
                    }
                }
                else if (id == "data")
                {
                    // The fmt chunk must come before the data chunk, because otherwise channels is
                    // still 0 and the data is rejected. Format 1 is integer PCM and format 3 is
                    // IEEE float.
                    if (channels <= 0 || frequency <= 0 || !(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32) || format == 3 && bits == 32))
                    {
                        Debugging.LogAlways("[SOUND LOADER] Unsupported WAV encoding (format " + format + ", " + bits + " bit): " + name, Debugging.MessageTypes.Warning);
                        return null;
                    }
                    float[] samples = Decode(data, body, size, format, bits);
                    // The clip length is in frames, e.g. 4000 bytes of 16-bit stereo give 2000
                    // samples, which is 1000 frames.
                    AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, frequency, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                // Chunks are padded to an even length.
                position = body + size + (size & 1);
            }
            Debugging.LogAlways("[SOUND LOADER] WAV file has no sound data: " + name, Debugging.MessageTypes.Warning);
            return null;
        }

        private static float[] Decode(byte[] data, int offset, int length, int format, int bits)
        {
            int bytesPerSample = bits / 8;
            // Integer division drops trailing bytes that don't fill a whole sample.
            float[] samples = new float[length / bytesPerSample];
            for (int i = 0; i < samples.Length; i++)
            {
                int at = offset + i * bytesPerSample;
                switch (bits)
                {
                    case 8:
                        // 8-bit samples are unsigned and centred on 128, so 0 maps to -1 and 255
                        // to about 0.992.
                        samples[i] = (data[at] - 128) / 128f;
                        break;
                    case 16:
                        samples[i] = BitConverter.ToInt16(data, at) / 32768f;
                        break;
                    case 24:
                        // Casting the top byte to sbyte carries the sign, e.g. bytes 00 00 80 give
                        // -8388608, which is -1.
                        samples[i] = ((data[at] | data[at + 1] << 8 | (sbyte)data[at + 2] << 16)) / 8388608f;
                        break;
                    default:
                        // Float samples are used as stored, while 32-bit integers are scaled by
                        // 2^31.
                        samples[i] = format == 3 ? BitConverter.ToSingle(data, at) : BitConverter.ToInt32(data, at) / 2147483648f;
                        break;
                }
            }
            return samples;
        }
    }
}
