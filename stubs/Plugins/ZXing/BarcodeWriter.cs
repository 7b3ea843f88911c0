// Stand-in for ZXing's Unity writer (ZXing.BarcodeWriter of the Unity build): the real ZXing.Net encodes.
using ZXing.Common;
using ZXing.Rendering;
using UnityEngine;

namespace ZXing
{
	public class BarcodeWriter : BarcodeWriter<Color32[]>
	{
		public BarcodeWriter() { Renderer = new Color32Renderer(); }
	}

	// Turns the matrix into Width x Height pixels, black where the bit is set, white elsewhere; the top row last, as
	// a texture's rows run from the bottom up.
	public class Color32Renderer : IBarcodeRenderer<Color32[]>
	{
		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			int w = matrix.Width, h = matrix.Height;
			var px = new Color32[w * h];
			Color32 black = new Color32(0, 0, 0, 255), white = new Color32(255, 255, 255, 255);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					px[(h - 1 - y) * w + x] = matrix[x, y] ? black : white;
			return px;
		}
	}
}
