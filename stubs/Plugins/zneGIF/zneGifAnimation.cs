// Stand-in for the zneGIF plugin: decodes a GIF's frames with SkiaSharp and plays them by their delays,
// sending "OnGIF_SetFrame" with the new zneGIF.Frame to its GameObject.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;
using UnityEngine;

namespace zneGIF
{
	public class Frame
	{
		public int _index;
		public Texture2D _texture;
		public float _delay;   // seconds
	}

	public class Clip
	{
		public Frame[] _frames = new Frame[0];
	}
}

public class zneGifAnimation : MonoBehaviour
{
	// Empty until a GIF is loaded.
	public zneGIF.Clip Clip { get; private set; } = new zneGIF.Clip();

	int current = -1;
	float shownAt;   // game time when the current frame appeared

	// Decodes every frame (each composed over the frame it depends on); throws on data that is no image.
	public void LoadGifClipByStream(Stream stream)
	{
		using var data = SKData.Create(stream);
		using var codec = data == null ? null : SKCodec.Create(data);
		if (codec == null) throw new InvalidDataException("zneGIF: not a GIF image");
		int w = codec.Info.Width, h = codec.Info.Height;
		var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
		var infos = codec.FrameInfo;
		int n = Math.Max(1, codec.FrameCount);
		var raw = new byte[n][];
		var frames = new zneGIF.Frame[n];
		for (int i = 0; i < n; i++)
		{
			int req = i < infos.Length ? infos[i].RequiredFrame : -1;
			raw[i] = req >= 0 ? (byte[])raw[req].Clone() : new byte[w * h * 4];
			var pin = GCHandle.Alloc(raw[i], GCHandleType.Pinned);
			try
			{
				var r = codec.GetPixels(info, pin.AddrOfPinnedObject(), new SKCodecOptions(i, req));
				if (r != SKCodecResult.Success && r != SKCodecResult.IncompleteInput)
					throw new InvalidDataException("zneGIF: frame " + i + ": " + r);
			}
			finally { pin.Free(); }
			var px = new Color32[w * h];
			for (int y = 0; y < h; y++)          // Unity's rows run bottom-up
				for (int x = 0; x < w; x++)
				{
					int s = ((h - 1 - y) * w + x) * 4;
					px[y * w + x] = new Color32(raw[i][s], raw[i][s + 1], raw[i][s + 2], raw[i][s + 3]);
				}
			var tex = new Texture2D(w, h);
			tex.SetPixels32(px);
			tex.Apply();
			int ms = i < infos.Length ? infos[i].Duration : 0;
			frames[i] = new zneGIF.Frame { _index = i, _texture = tex, _delay = (ms > 0 ? ms : 100) / 1000f };
		}
		Clip = new zneGIF.Clip { _frames = frames };
		shownAt = Time.time;
		ShowFrame(0);
	}

	protected void Update()
	{
		var frames = Clip._frames;
		if (frames.Length < 2 || current < 0) return;
		int next = current;
		while (Time.time - shownAt >= frames[next]._delay) { shownAt += frames[next]._delay; next = (next + 1) % frames.Length; }
		if (next != current) ShowFrame(next);
	}

	void ShowFrame(int i)
	{
		current = i;
		SendMessage("OnGIF_SetFrame", Clip._frames[i], SendMessageOptions.DontRequireReceiver);
	}
}
