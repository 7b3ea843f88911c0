// Stand-in for Unity's engine: Texture, Texture2D (pixels kept, SkiaSharp decoding and PNG encoding), TextureFormat (not the engine).
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    // Pixels run row by row from the bottom row up, as in the engine.
    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: the array holds " + (colors?.Length ?? 0) + " pixels, the texture " + pixels.Length);
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploading to a GPU is not modelled; the pixels are already in place.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Decodes PNG/JPG/... with SkiaSharp; the texture takes the image's size. false for data that is no image.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            using var skData = SKData.CreateCopy(data);
            using var codec = SKCodec.Create(skData);
            if (codec == null) return false;
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using var bitmap = new SKBitmap(info);
            var result = codec.GetPixels(info, bitmap.GetPixels());
            if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput) return false;
            byte[] raw = bitmap.Bytes;
            int w = info.Width, h = info.Height, stride = bitmap.RowBytes;
            var decoded = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int o = (h - 1 - y) * stride + x * 4;
                    decoded[y * w + x] = new Color32(raw[o], raw[o + 1], raw[o + 2], raw[o + 3]);
                }
            width = w; height = h; pixels = decoded;
            format = codec.EncodedFormat == SKEncodedImageFormat.Jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            return true;
        }

        // The pixels as a PNG, top row first.
        public byte[] EncodeToPNG()
        {
            using var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    bitmap.SetPixel(x, y, new SKColor(c.r, c.g, c.b, c.a));
                }
            using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }
    }
}
