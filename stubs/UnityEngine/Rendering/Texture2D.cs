// Stand-in for UnityEngine.Texture2D with ImageConversion's EncodeToPNG/LoadImage (Unity engine): see README.md.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    // RGBA32 pixels, row 0 at the bottom as in Unity. The PNG coder is real (8-bit RGBA, non-interlaced, unfiltered),
    // so a screenshot written with EncodeToPNG reads back with LoadImage.
    public sealed class Texture2D : Texture
    {
        byte[] mPixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        void Resize(int width, int height)
        {
            mWidth = width;
            mHeight = height;
            mPixels = new byte[width * height * 4];
        }

        // Nothing is drawn: the active render target reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < destY + (int)source.height; y++)
            {
                for (int x = destX; x < destX + (int)source.width; x++)
                {
                    if (x < 0 || y < 0 || x >= mWidth || y >= mHeight)
                        continue;
                    int i = (y * mWidth + x) * 4;
                    mPixels[i] = mPixels[i + 1] = mPixels[i + 2] = 0;
                    mPixels[i + 3] = 255;
                }
            }
        }

        /// <summary>
        /// Does nothing: the pixels live only in mPixels here, while Unity uploads them to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = mHeight - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(mPixels, y * mWidth * 4, mWidth * 4);
                }
            }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), mWidth);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), mHeight);
            header[8] = 8;
            header[9] = 6;
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads back what EncodeToPNG writes: 8-bit RGBA, each row unfiltered.
        public bool LoadImage(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                    return false;
                int width = 0, height = 0;
                MemoryStream compressed = new MemoryStream();
                for (int pos = 8; pos + 8 <= data.Length; )
                {
                    int length = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos));
                    string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (type == "IHDR")
                    {
                        width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos + 8));
                        height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos + 12));
                    }
                    else if (type == "IDAT")
                        compressed.Write(data, pos + 8, length);
                    pos += 12 + length;
                }
                compressed.Position = 0;
                MemoryStream raw = new MemoryStream();
                using (ZLibStream z = new ZLibStream(compressed, CompressionMode.Decompress))
                    z.CopyTo(raw);
                byte[] rows = raw.ToArray();
                int stride = width * 4;
                if (width <= 0 || height <= 0 || rows.Length < height * (stride + 1))
                    return false;
                Resize(width, height);
                for (int y = 0; y < height; y++)
                    Array.Copy(rows, y * (stride + 1) + 1, mPixels, (height - 1 - y) * stride, stride);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(0), data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            stream.Write(head);
            stream.Write(data);
            uint crc = ~Crc(data, Crc(head.AsSpan(4), 0xFFFFFFFFu));
            byte[] tail = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(tail, crc);
            stream.Write(tail);
        }

        static uint Crc(ReadOnlySpan<byte> bytes, uint crc)
        {
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
