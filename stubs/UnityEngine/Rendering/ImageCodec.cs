// Stand-in for the Unity engine (UnityEngine): the image encoders behind Texture2D.EncodeToPNG / EncodeToJPG and the
// PNG decoder behind LoadImage. PNG: 8-bit RGBA written (zlib via System.IO.Compression); 8-bit grey, grey+alpha,
// RGB, RGBA and palette images (non-interlaced) read. JPG: baseline JFIF, 4:4:4, standard tables scaled by quality.
// Pixel rows are bottom-up in Unity and top-down in the files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        // ---------------- PNG ----------------

        private static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_CrcTable;

        private static uint Crc(byte[] data, int offset, int count, uint crc)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = 0; i < count; i++) crc = s_CrcTable[(crc ^ data[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = BigEndian((uint)data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(typeBytes, 0, 4, 0xFFFFFFFFu);
            crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            s.Write(BigEndian(crc), 0, 4);
        }

        private static byte[] BigEndian(uint v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        private static byte ToByte(float f)
        {
            if (f <= 0f) return 0;
            if (f >= 1f) return 255;
            return (byte)Math.Round(f * 255f);
        }

        internal static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            MemoryStream outStream = new MemoryStream();
            outStream.Write(s_PngSignature, 0, s_PngSignature.Length);
            byte[] ihdr = new byte[13];
            Array.Copy(BigEndian((uint)width), 0, ihdr, 0, 4);
            Array.Copy(BigEndian((uint)height), 0, ihdr, 4, 4);
            ihdr[8] = 8;  // bit depth
            // Output is always RGBA with an alpha channel in this stub, while Unity's EncodeToPNG
            // writes no alpha channel for an RGB24 texture.
            ihdr[9] = 6;  // RGBA
            WriteChunk(outStream, "IHDR", ihdr);

            byte[] raw = new byte[(width * 4 + 1) * height];
            int p = 0;
            for (int row = 0; row < height; row++)
            {
                int y = height - 1 - row;
                raw[p++] = 0; // filter: none
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw[p++] = ToByte(c.r);
                    raw[p++] = ToByte(c.g);
                    raw[p++] = ToByte(c.b);
                    raw[p++] = ToByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(outStream, "IDAT", z.ToArray());
            WriteChunk(outStream, "IEND", new byte[0]);
            return outStream.ToArray();
        }

        internal static bool TryDecodePng(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = 0; height = 0; pixels = null;
            // Any data without the PNG signature fails here, JPG data included, while Unity's
            // LoadImage also decodes JPG.
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != s_PngSignature[i]) return false;
            try
            {
                int pos = 8;
                int bitDepth = 0, colorType = 0, interlace = 0;
                byte[] palette = null, paletteAlpha = null;
                MemoryStream idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                    string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                    int body = pos + 8;
                    if (len < 0 || body + len > data.Length) return false;
                    if (type == "IHDR")
                    {
                        width = (data[body] << 24) | (data[body + 1] << 16) | (data[body + 2] << 8) | data[body + 3];
                        height = (data[body + 4] << 24) | (data[body + 5] << 16) | (data[body + 6] << 8) | data[body + 7];
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                    }
                    else if (type == "PLTE")
                    {
                        palette = new byte[len];
                        Array.Copy(data, body, palette, 0, len);
                    }
                    else if (type == "tRNS")
                    {
                        paletteAlpha = new byte[len];
                        Array.Copy(data, body, paletteAlpha, 0, len);
                    }
                    else if (type == "IDAT")
                    {
                        idat.Write(data, body, len);
                    }
                    else if (type == "IEND")
                    {
                        break;
                    }
                    pos = body + len + 4;
                }
                // Only 8-bit, non-interlaced PNGs decode in this stub; 1-, 2-, 4- and 16-bit or
                // Adam7-interlaced files fail here, though Unity's LoadImage reads such files.
                if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0) return false;
                int channels;
                switch (colorType)
                {
                    case 0: channels = 1; break;
                    case 2: channels = 3; break;
                    case 3: channels = 1; if (palette == null) return false; break;
                    case 4: channels = 2; break;
                    case 6: channels = 4; break;
                    default: return false;
                }
                int stride = width * channels;
                byte[] raw;
                idat.Position = 0;
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
                using (MemoryStream ms = new MemoryStream())
                {
                    zs.CopyTo(ms);
                    raw = ms.ToArray();
                }
                if (raw.Length < (stride + 1) * height) return false;
                byte[] prev = new byte[stride];
                byte[] cur = new byte[stride];
                pixels = new Color[width * height];
                for (int row = 0; row < height; row++)
                {
                    int rp = row * (stride + 1);
                    int filter = raw[rp];
                    for (int i = 0; i < stride; i++)
                    {
                        int x = raw[rp + 1 + i];
                        int a = i >= channels ? cur[i - channels] : 0;
                        int b = prev[i];
                        int c = i >= channels ? prev[i - channels] : 0;
                        switch (filter)
                        {
                            case 1: x += a; break;
                            case 2: x += b; break;
                            case 3: x += (a + b) / 2; break;
                            case 4: x += Paeth(a, b, c); break;
                        }
                        cur[i] = (byte)x;
                    }
                    int y = height - 1 - row;
                    for (int px = 0; px < width; px++)
                    {
                        int o = px * channels;
                        Color col;
                        switch (colorType)
                        {
                            case 0: col = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, 1f); break;
                            case 2: col = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, 1f); break;
                            case 3:
                                {
                                    int idx = cur[o];
                                    float alpha = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] / 255f : 1f;
                                    col = idx * 3 + 2 < palette.Length
                                        ? new Color(palette[idx * 3] / 255f, palette[idx * 3 + 1] / 255f, palette[idx * 3 + 2] / 255f, alpha)
                                        : new Color(0f, 0f, 0f, alpha);
                                    break;
                                }
                            case 4: col = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, cur[o + 1] / 255f); break;
                            default: col = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, cur[o + 3] / 255f); break;
                        }
                        pixels[y * width + px] = col;
                    }
                    byte[] t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception)
            {
                pixels = null;
                return false;
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }

        // ---------------- JPG (baseline) ----------------

        private static readonly int[] s_ZigZag =
        {
            0, 1, 5, 6, 14, 15, 27, 28, 2, 4, 7, 13, 16, 26, 29, 42, 3, 8, 12, 17, 25, 30, 41, 43, 9, 11, 18, 24, 31, 40, 44, 53,
            10, 19, 23, 32, 39, 45, 52, 54, 20, 22, 33, 38, 46, 51, 55, 60, 21, 34, 37, 47, 50, 56, 59, 61, 35, 36, 48, 49, 57, 58, 62, 63
        };

        private static readonly int[] s_LumQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] s_ChromQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        // Standard Huffman tables (ITU T.81 Annex K): code counts per length 1..16, then the values.
        private static readonly byte[] s_DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcLumVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] s_DcChromBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] s_DcChromVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] s_AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] s_AcLumVals =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };
        private static readonly byte[] s_AcChromBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        private static readonly byte[] s_AcChromVals =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private sealed class HuffTable
        {
            public readonly int[] code = new int[256];
            public readonly int[] size = new int[256];

            public HuffTable(byte[] bits, byte[] vals)
            {
                int k = 0, c = 0;
                for (int len = 1; len <= 16; len++)
                {
                    for (int i = 0; i < bits[len - 1]; i++)
                    {
                        code[vals[k]] = c;
                        size[vals[k]] = len;
                        k++;
                        c++;
                    }
                    c <<= 1;
                }
            }
        }

        private sealed class BitWriter
        {
            private readonly MemoryStream m_Out;
            private int m_Buffer;
            private int m_Count;

            public BitWriter(MemoryStream output) { m_Out = output; }

            public void Write(int code, int size)
            {
                for (int i = size - 1; i >= 0; i--)
                {
                    m_Buffer = (m_Buffer << 1) | ((code >> i) & 1);
                    m_Count++;
                    if (m_Count == 8) Flush8();
                }
            }

            private void Flush8()
            {
                m_Out.WriteByte((byte)m_Buffer);
                if (m_Buffer == 0xFF) m_Out.WriteByte(0);
                m_Buffer = 0;
                m_Count = 0;
            }

            public void Finish()
            {
                while (m_Count != 0) Write(1, 1);
            }
        }

        internal static byte[] EncodeJpg(int width, int height, Color[] pixels, int quality)
        {
            quality = Math.Min(100, Math.Max(1, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] qLum = new int[64], qChrom = new int[64];
            for (int i = 0; i < 64; i++)
            {
                qLum[i] = Math.Min(255, Math.Max(1, (s_LumQuant[i] * scale + 50) / 100));
                qChrom[i] = Math.Min(255, Math.Max(1, (s_ChromQuant[i] * scale + 50) / 100));
            }

            MemoryStream o = new MemoryStream();
            // SOI + APP0 (JFIF)
            o.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 20);
            // DQT: two tables, in zig-zag order
            o.Write(new byte[] { 0xFF, 0xDB, 0, 132 }, 0, 4);
            o.WriteByte(0);
            byte[] zq = new byte[64];
            for (int i = 0; i < 64; i++) zq[s_ZigZag[i]] = (byte)qLum[i];
            o.Write(zq, 0, 64);
            o.WriteByte(1);
            for (int i = 0; i < 64; i++) zq[s_ZigZag[i]] = (byte)qChrom[i];
            o.Write(zq, 0, 64);
            // SOF0
            o.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 }, 0, 19);
            // DHT
            WriteHuffman(o, 0x00, s_DcLumBits, s_DcLumVals);
            WriteHuffman(o, 0x10, s_AcLumBits, s_AcLumVals);
            WriteHuffman(o, 0x01, s_DcChromBits, s_DcChromVals);
            WriteHuffman(o, 0x11, s_AcChromBits, s_AcChromVals);
            // SOS
            o.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 }, 0, 14);

            HuffTable dcLum = new HuffTable(s_DcLumBits, s_DcLumVals), acLum = new HuffTable(s_AcLumBits, s_AcLumVals);
            HuffTable dcChrom = new HuffTable(s_DcChromBits, s_DcChromVals), acChrom = new HuffTable(s_AcChromBits, s_AcChromVals);
            BitWriter bw = new BitWriter(o);
            float[] yb = new float[64], cbb = new float[64], crb = new float[64];
            int prevY = 0, prevCb = 0, prevCr = 0;
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int row = Math.Min(by + j, height - 1);
                        int srcY = height - 1 - row;
                        for (int i = 0; i < 8; i++)
                        {
                            int col = Math.Min(bx + i, width - 1);
                            Color c = pixels[srcY * width + col];
                            float r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b);
                            yb[j * 8 + i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            cbb[j * 8 + i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            crb[j * 8 + i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    }
                    prevY = EncodeBlock(bw, yb, qLum, prevY, dcLum, acLum);
                    prevCb = EncodeBlock(bw, cbb, qChrom, prevCb, dcChrom, acChrom);
                    prevCr = EncodeBlock(bw, crb, qChrom, prevCr, dcChrom, acChrom);
                }
            }
            bw.Finish();
            o.WriteByte(0xFF);
            o.WriteByte(0xD9);
            return o.ToArray();
        }

        private static void WriteHuffman(MemoryStream o, byte tableClassAndId, byte[] bits, byte[] vals)
        {
            int len = 2 + 1 + 16 + vals.Length;
            o.WriteByte(0xFF); o.WriteByte(0xC4);
            o.WriteByte((byte)(len >> 8)); o.WriteByte((byte)len);
            o.WriteByte(tableClassAndId);
            o.Write(bits, 0, 16);
            o.Write(vals, 0, vals.Length);
        }

        private static double[] s_Cos;

        private static int EncodeBlock(BitWriter bw, float[] block, int[] quant, int prevDc, HuffTable dc, HuffTable ac)
        {
            if (s_Cos == null)
            {
                double[] t = new double[64];
                for (int x = 0; x < 8; x++)
                    for (int u = 0; u < 8; u++)
                        t[x * 8 + u] = Math.Cos((2 * x + 1) * u * Math.PI / 16) * (u == 0 ? 1 / Math.Sqrt(2) : 1) * 0.5;
                s_Cos = t;
            }
            double[] cos = s_Cos;
            // Separable 2D DCT: rows, then columns.
            double[] tmp = new double[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    double sum = 0;
                    for (int x = 0; x < 8; x++) sum += block[y * 8 + x] * cos[x * 8 + u];
                    tmp[y * 8 + u] = sum;
                }
            int[] zz = new int[64];
            for (int u = 0; u < 8; u++)
                for (int v = 0; v < 8; v++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++) sum += tmp[y * 8 + u] * cos[y * 8 + v];
                    int idx = v * 8 + u;
                    zz[s_ZigZag[idx]] = (int)Math.Round(sum / quant[idx]);
                }
            int diff = zz[0] - prevDc;
            int cat = BitCount(diff);
            bw.Write(dc.code[cat], dc.size[cat]);
            if (cat > 0) bw.Write(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int val = zz[k];
                if (val == 0) { run++; continue; }
                while (run > 15) { bw.Write(ac.code[0xF0], ac.size[0xF0]); run -= 16; }
                int s = BitCount(val);
                int sym = (run << 4) | s;
                bw.Write(ac.code[sym], ac.size[sym]);
                bw.Write(val < 0 ? val + (1 << s) - 1 : val, s);
                run = 0;
            }
            if (run > 0) bw.Write(ac.code[0x00], ac.size[0x00]);
            return zz[0];
        }

        private static int BitCount(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            while (v > 0) { n++; v >>= 1; }
            return n;
        }
    }
}
