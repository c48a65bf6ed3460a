// Stand-in for UnityEngine's art assets: Texture, Texture2D (PNG through BigGustave), Material, Font, AudioClip.
using System;
using BigGustave;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int texWidth, texHeight;

        public int width => texWidth;
        public int height => texHeight;
    }

    /// <summary>Pixels kept as Colors, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            texWidth = w;
            texHeight = h;
            pixels = new Color[w * h];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * texWidth + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * texWidth + x, blockWidth);
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > texWidth || y + h > texHeight)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + "," + w + "," + h + " on " + texWidth + "x" + texHeight + ")");
        }

        /// <summary>
        /// Does nothing because there is no GPU copy to update; in Unity, Apply uploads SetPixels
        /// changes.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            PngBuilder builder = PngBuilder.Create(texWidth, texHeight, true);
            for (int y = 0; y < texHeight; y++)
                for (int x = 0; x < texWidth; x++)
                {
                    Color32 c = pixels[y * texWidth + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, texHeight - 1 - y);
                }
            return builder.Save();
        }

        /// <summary>Replaces size and pixels with the PNG in the bytes; other bytes give a blank 8x8 texture and false.</summary>
        public bool LoadImage(byte[] data)
        {
            Png png = null;
            // Only the PNG signature is accepted, so JPG bytes, which Unity's LoadImage also
            // decodes, take the blank-texture path.
            if (data != null && data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                try { png = Png.Open(data); }
                catch (Exception) { png = null; }
            }
            if (png == null)
            {
                Resize(8, 8);
                return false;
            }
            Resize(png.Width, png.Height);
            for (int row = 0; row < png.Height; row++)
                for (int x = 0; x < png.Width; x++)
                {
                    Pixel p = png.GetPixel(x, row);
                    pixels[(png.Height - 1 - row) * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        /// <summary>A new texture decoded from PNG bytes (blank 8x8 for anything else).</summary>
        public static Texture2D FromBytes(byte[] data)
        {
            var tex = new Texture2D(8, 8);
            tex.LoadImage(data);
            return tex;
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Ignores both arguments; Unity assigns the texture to the named shader property.
        /// </summary>
        public void SetTexture(string propertyName, Texture texture) { }
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }
}
