// Stand-in for the maker's plugin class com.cydafen.androidutils.files.FileUtilities and its TextureLoader: media scan and image decoding.
using System;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using UnityEngine;

namespace AndroidDevice
{
	[JavaClass("com.cydafen.androidutils.files.FileUtilities")]
	public static class FileUtilities
	{
		/// <summary>The media scanner has nothing to index here; it prints.</summary>
		public static void notifyGalleryAboutFile(Activity activity, string path)
		{
			Console.WriteLine("[device] gallery told about " + path);
		}

		/// <summary>Decodes an image in the background into int ARGB pixels, top row first. A file that does not decode gives 0 x 0.</summary>
		[JavaClass("com.cydafen.androidutils.files.FileUtilities$TextureLoader")]
		public class TextureLoader
		{
			public int width;

			public int height;

			public int[] pixels = new int[0];

			volatile bool loaded;

			public void load(string path)
			{
				loaded = false;
				Task.Run(() =>
				{
					try
					{
						ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
						int[] argb = new int[image.Width * image.Height];
						for (int i = 0; i < argb.Length; i++)
						{
							byte[] d = image.Data;
							argb[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
						}
						pixels = argb;
						width = image.Width;
						height = image.Height;
					}
					catch (Exception e) { Console.WriteLine("[device] TextureLoader could not decode " + path + ": " + e.Message); }
					loaded = true;
				});
			}

			public bool isLoaded() { return loaded; }
		}
	}
}
