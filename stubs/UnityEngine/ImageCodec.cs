// Stand-in for Unity's image decoding and encoding, handed on to StbImageSharp and StbImageWriteSharp.
using System.IO;

namespace UnityEngine
{
	internal static class ImageCodec
	{
		internal static bool Decode(byte[] data, Texture2D t)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch { return false; }
			t.w = img.Width; t.h = img.Height;
			t.pixels = new Color32[img.Width * img.Height];
			for (int y = 0; y < img.Height; y++)
				for (int x = 0; x < img.Width; x++)
				{
					int s = ((img.Height - 1 - y) * img.Width + x) * 4;
					t.pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			return true;
		}

		internal static byte[] EncodePng(Texture2D t)
		{
			byte[] raw = new byte[t.w * t.h * 4];
			for (int y = 0; y < t.h; y++)
				for (int x = 0; x < t.w; x++)
				{
					Color32 c = t.pixels[(t.h - 1 - y) * t.w + x];
					int d = (y * t.w + x) * 4;
					raw[d] = c.r; raw[d + 1] = c.g; raw[d + 2] = c.b; raw[d + 3] = c.a;
				}
			using (MemoryStream m = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(raw, t.w, t.h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m);
				return m.ToArray();
			}
		}
	}
}
