// Engine stand-in: textures (pixels kept as RGBA bytes, bottom row first as in Unity; nothing renders) and render textures.
using System;
using System.IO;
using BigGustave;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Texture : Object
    {
        internal int width_, height_;
        public virtual int width { get { return width_; } }
        public virtual int height { get { return height_; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;   // RGBA, row 0 is the bottom row
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // The mipmap argument is ignored and no mip levels exist, while Unity builds a mip
            // chain when it is true.
            this.format = format;
            Resize(width, height);
        }

        void Resize(int w, int h) { width_ = w; height_ = h; pixels = new byte[Math.Max(0, w * h) * 4]; }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != width_ * height_) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) Store(i, colors[i]);
        }

        void Store(int index, Color c)
        {
            int i = index * 4;
            pixels[i] = ToByte(c.r); pixels[i + 1] = ToByte(c.g); pixels[i + 2] = ToByte(c.b);
            pixels[i + 3] = format == TextureFormat.RGB24 ? (byte)255 : ToByte(c.a);
        }

        static byte ToByte(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }

        /// <summary>
        /// Does nothing, since the pixels are already stored; Unity's Apply uploads the changes to
        /// the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Nothing renders, so the pixels read from the screen or RenderTexture.active are blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(height_, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width_, destX + w); x++)
                    Store(y * width_ + x, Color.black);
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            var png = PngBuilder.Create(width_, height_, alpha);
            for (int y = 0; y < height_; y++)
                for (int x = 0; x < width_; x++)
                {
                    int i = (y * width_ + x) * 4;
                    png.SetPixel(new Pixel(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3], false), x, height_ - 1 - y);
                }
            using (var stream = new MemoryStream())
            {
                png.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>Decodes a PNG or JPG; the texture takes the image's size. False (texture unchanged) when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null) return false;
            Resize(image.Width, image.Height);
            // Every decoded image becomes RGBA32 here; Unity loads a JPG as RGB24.
            format = TextureFormat.RGBA32;
            int row = image.Width * 4;
            for (int y = 0; y < image.Height; y++) Buffer.BlockCopy(image.Data, (image.Height - 1 - y) * row, pixels, y * row, row);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            width_ = width; height_ = height; this.depth = depth; this.format = format;
        }

        /// <summary>
        /// Allocates nothing and always reports success; Unity creates the GPU resource here.
        /// </summary>
        public bool Create() { return true; }
    }
}
