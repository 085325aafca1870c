/*
 * Shows a thumbnail of the first visible gallery file on a button. Start registers Refresh for the
 * new-content and content-deleted notifications and runs it once. Refresh cancels any pending
 * coroutine and loader. It then loads an .mp4 into a muted player paused at its start, or decodes
 * an image through the Java texture loader in one pass that samples every eighth pixel. The image
 * pass yields whenever it has spent 2 ms in a frame. The result is sized so its shorter side is 64
 * units.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using Obdemex.Core;

namespace Obdemex.Gallery
{
	public class GalleryButtonPreview : MonoBehaviour
	{
		public GalleryManager galleryManager;
		public RawImage image;
		public MediaPlayerCtrl video;

		private Coroutine videoPause;
		private Coroutine imageLoad;

		private AndroidJavaObject _textureLoader;
		private Texture2D _imageTextureOne;
		private Texture2D _imageTextureTwo;
		private readonly int[] _imageLossLevels = new int[]
		{
			8
		};

		/// <summary>
		/// True until the first image has been built; LoadImage hides the RawImage during that
		/// first load so nothing shows before a texture exists.
		/// </summary>
		private bool firstImageLoad = true;

		protected void Start()
		{
			NotificationManager.Register(GalleryProvider.ON_NEW_GALLERY_CONTENT_DETECTED, delegate()
			{
				Refresh();
			});
			NotificationManager.Register(GalleryProvider.ON_GALLERY_CONTENT_DELETED, delegate()
			{
				Refresh();
			});
			Refresh();
		}

		protected void Refresh()
		{
			// When GetGalleryItems returns 0, the method returns before unloading anything, so the
			// current preview stays as it is.
			if (galleryManager.GetGalleryItems() == 0)
				return;
			if (Application.platform != RuntimePlatform.Android)
				return;
			
			if (null != videoPause)
				StopCoroutine(videoPause);
			if (null != imageLoad)
				StopCoroutine(imageLoad);
			// A load stopped while it waited for the decode still holds its local frame.
			if (null != _textureLoader)
			{
				_textureLoader.Dispose();
				_textureLoader = null;
				AndroidJNI.PopLocalFrame(IntPtr.Zero);
			}

			video.UnLoad();
			video.gameObject.SetActive(false);
			image.gameObject.SetActive(false);
			
			string filePath = AndroidGalleryWatcher.GetFile(0);
			if (null == filePath)
				return;
			if (!System.IO.File.Exists(filePath))
				return;
			if (IsCurrentVideo())
			{
				video.gameObject.SetActive(true);
				video.SetVolume(0);
				video.OnReady = OnVideoReady;
				video.Load("file://" + filePath);
			}
			else
			{
				image.gameObject.SetActive(true);
				if (gameObject.activeInHierarchy)
				{
					LoadImage(filePath);
				}
			}
		}
		
		internal void LoadImage(string path)
		{
			if (firstImageLoad)
			{
				image.gameObject.SetActive(false);
			}
			imageLoad = StartCoroutine(_LoadImage(path));
		}

		internal IEnumerator _LoadImage(string filePath)
		{
			if (_imageTextureOne == null)
				_imageTextureOne = new Texture2D(1, 1);
			if (_imageTextureTwo == null)
				_imageTextureTwo = new Texture2D(1, 1);

			if (_textureLoader != null)
				_textureLoader.Dispose();
			AndroidJNI.PushLocalFrame(0);

			_textureLoader = new AndroidJavaObject("com.cydafen.androidutils.files.FileUtilities$TextureLoader");
			_textureLoader.Call("load", filePath);

			while (!_textureLoader.Call<bool>("isLoaded"))
				yield return null;


			int width = _textureLoader.Get<int>("width");
			int height = _textureLoader.Get<int>("height");
			int[] pixels = _textureLoader.Get<int[]>("pixels");
			_textureLoader.Dispose();
			_textureLoader = null;
			AndroidJNI.PopLocalFrame(IntPtr.Zero);

			float startTime = Time.realtimeSinceStartup;
			float maximumTime = 0.002f;
			// The pass writes into whichever texture isn't on screen, so the shown thumbnail is
			// replaced only once the new one is complete.
			Texture2D currentTexture = image.texture == _imageTextureOne ? _imageTextureTwo : _imageTextureOne;
			for (int l = 0; l < _imageLossLevels.Length; l++)
			{
				int lossLevel = _imageLossLevels[l];
				currentTexture.Resize(width / lossLevel, height / lossLevel);
				Color[] colors = new Color[currentTexture.width * currentTexture.height];

				for (int x = 0; x < width; x += lossLevel)
				{
					for (int y = 0; y < height; y += lossLevel)
					{
						// Source row height−1−y goes to texture row y; with stride 8, a 1920×1080
						// image becomes a 240×135 texture.
						int index = (height - y - 1) * width + x;
						int p = pixels[index];
						byte R = (byte)((p & 0xff0000) >> 16);
						byte G = (byte)((p & 0xff00) >> 8);
						byte B = (byte)(p & 0xff);

						Color32 color = new Color32(R, G, B, 255);
						int colorIndex = (y / lossLevel) * currentTexture.width + (x / lossLevel);
						if (colorIndex < colors.Length)
							colors[colorIndex] = color;

					}
					// There is no priority here: after each column that overruns 2 ms, the
					// coroutine yields one frame and starts a new 2 ms slice.
					if (Time.realtimeSinceStartup - startTime > maximumTime)
					{
						yield return null;
						maximumTime = 0.002f;
						startTime = Time.realtimeSinceStartup;
					}
				}
				currentTexture.SetPixels(colors);
				currentTexture.Apply();
				image.texture = currentTexture;
				SetAspectRatio();
				yield return null;
			}
			
			// After the first load, later refreshes keep the old thumbnail visible while the next
			// one is built.
			firstImageLoad = false;
			image.gameObject.SetActive(true);
		}
		
		protected void SetAspectRatio()
		{
			if (IsCurrentVideo())
			{
				_SetAspectRatio(video.transform, video.GetVideoWidth(), video.GetVideoHeight());
			}
			else if (image.texture != null)
			{
				_SetAspectRatio(image.transform, image.texture.width, image.texture.height);
			}
		}

		/// <summary>
		/// Only a RectTransform is resized, and localScale is reset to one first. The shorter side
		/// gets 64 and the longer side 64 times the ratio, so 1920×1080 gives 113.8×64.
		/// </summary>
		private void _SetAspectRatio(Transform transform, int width, int height)
		{
			Resolution res = ResolutionUtility.currentResolution;

			transform.localScale = Vector3.one;
			float widthRatio = (float)width / height;
			float heightRatio = (float)height / width;
			float displayRatio = (float)res.width / res.height;

			RectTransform rectTransform = transform as RectTransform;
			if (rectTransform == null)
				return;

			if (widthRatio > heightRatio)
				rectTransform.sizeDelta = new Vector2(64 * widthRatio, 64);
			else
				rectTransform.sizeDelta = new Vector2(64, 64 * heightRatio);
		}

		protected void PauseVideo()
		{
			if (null != videoPause)
				StopCoroutine(videoPause);
			if (gameObject.activeInHierarchy)
				videoPause = StartCoroutine(_PauseLargePreview());
		}

		/// <summary>
		/// Pauses a playing video, seeks to the start, and ends once the player is still paused one
		/// frame after the seek.
		/// </summary>
		private IEnumerator _PauseLargePreview(bool newContent = false)
		{
			while (true)
			{
				if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
					video.Pause();
				if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
				{
					SetAspectRatio();
					video.SeekTo(0);
					yield return null;
					if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
					{
						yield break;
					}
				}
				yield return null;
			}
		}
		
		private void OnVideoReady()
		{
			PauseVideo();
		}

		protected bool IsCurrentVideo()
		{
			// The preview always follows index 0 of the watcher's visible list.
			string file = AndroidGalleryWatcher.GetFile(0);
			if (file == null)
				return false;
			return file.EndsWith(".mp4");
		}
	}
}
