/*
 * Shows one gallery page on Android for the file at the item's position in the watcher's visible
 * list. An .mp4 is loaded into a muted player and paused at its start. Any other file is decoded
 * through a Java texture loader and built in three passes of rising detail. Refresh is the entry
 * point: it cancels earlier coroutines and loader state before choosing a path. Image passes
 * alternate between two textures so the shown one is never rewritten, and each pass gets a
 * per-frame time budget from GetImageLoadPriority.
 */
using System;
using System.Collections;
using System.IO;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Gallery
{
	public class AndroidGalleryItem : GalleryItem
	{
		public RawImage image;
		public MediaPlayerCtrl video;
		public MediaPlayerProgressBar progressBar;
		public CanvasGroupAnimator canvasGroup;
		public GameObject loadingOverlay;
		public UnityEvent onVideoPause;
		public UnityEvent onIsImage;

		private Coroutine videoPause;
		private Coroutine imageLoad;
		private bool isImageLoading = false;

		private GalleryManager _galleryManager;
		private AndroidJavaObject _textureLoader;
		private Texture2D _imageTextureOne;
		private Texture2D _imageTextureTwo;

		/// <summary>
		/// Sampling strides for the successive passes: a 4000-pixel-wide image yields 250 columns,
		/// then 500, then 4000.
		/// </summary>
		int[] _imageLossLevels = new int[]
		{
			16, 8, 1
		};

		protected override void Refresh()
		{
			_galleryManager = Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<GalleryManager>();
			progressBar.gameObject.SetActive(false);
			if (Application.platform != RuntimePlatform.Android)
				return;

			// Positions past the visible count (raw files minus hidden ones) have nothing to show,
			// so the item is left as it is apart from hiding the progress bar.
			if (position >= AndroidGalleryWatcher.GetFilesLength())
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

			loadingOverlay.SetActive(true);

			string filePath = AndroidGalleryWatcher.GetFile(position);
			fileName = filePath;
			if (null == filePath)
				return;
			if (!File.Exists(filePath))
				return;
			if (IsCurrentVideo())
			{
				isImageLoading = false;
				video.gameObject.SetActive(true);
				video.SetVolume(0);
				video.OnReady = OnVideoReady;
				video.Load("file://" + filePath);
				refreshPreview = false;
			}
			else
			{
				isImageLoading = true;
				onIsImage.Invoke();
				image.gameObject.SetActive(true);

				// StartCoroutine needs an active object. When the item is inactive, refreshPreview
				// stays set, so GalleryItem.OnEnable runs Refresh again later.
				if (gameObject.activeInHierarchy)
				{
					LoadImage(filePath);
					refreshPreview = false;
				}
			}
		}

		internal void LoadImage(string path)
		{
			imageLoad = StartCoroutine(_LoadImage(path));
		}

		/// <summary>
		/// Returns the milliseconds per frame an image decode may spend. With the gallery closed it
		/// is 1 for the selected item and 0 otherwise. With the gallery open it is 10 for the
		/// selected item, or 3 while the scroll animates. Other items get 0 during animation, 2 as
		/// direct neighbours of the current item, and 1 otherwise.
		/// </summary>
		internal int GetImageLoadPriority()
		{
			int selectedItem = _galleryManager.galleryScroll.selectedItem;
			if (!_galleryManager.IsGalleryOpen())
			{
				if (selectedItem == position)
					return 1;
				else
					return 0;
			}
			if (selectedItem == position)
			{
				if (_galleryManager.galleryScroll.isAnimating)
					return 3;
				return 10;
			}

			if (_galleryManager.galleryScroll.isAnimating)
				return 0;
			SwipeScrollItem swipeScrollItem = _galleryManager.galleryScroll.GetCurrentItem();
			if (swipeScrollItem == null)
				return 1;
			if (swipeScrollItem.position == position - 1)
				return 2;
			if (swipeScrollItem.position == position + 1)
				return 2;
			return 1;
		}

		internal IEnumerator _LoadImage(string filePath)
		{
			if (_imageTextureOne == null)
				_imageTextureOne = new Texture2D(1, 1);
			if (_imageTextureTwo == null)
				_imageTextureTwo = new Texture2D(1, 1);

			// Showing a 1×1 texture drops the previous picture at once, and because the second
			// texture is on screen, the first pass writes into the first one.
			_imageTextureTwo.Resize(1, 1);
			_imageTextureTwo.Apply();
			image.texture = _imageTextureTwo;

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
			int priority = GetImageLoadPriority();
			// The budget is in seconds: priority 10 allows 0.01 s of pixel work per frame, and
			// priority 1 allows 0.001 s.
			float maximumTime = priority / 1000.0f;


			Texture2D currentTexture = _imageTextureOne;
			for (int l = 0; l < _imageLossLevels.Length; l++)
			{
				int lossLevel = _imageLossLevels[l];
				if (image.texture == _imageTextureOne)
					currentTexture = _imageTextureTwo;
				else
					currentTexture = _imageTextureOne;

				currentTexture.Resize(width / lossLevel, height / lossLevel);
				Color[] colors = new Color[currentTexture.width * currentTexture.height];

				for (int x = 0; x < width; x += lossLevel)
				{
					for (int y = 0; y < height; y += lossLevel)
					{
						// Source row height−1−y becomes texture row y, so rows are stored in
						// reverse order. The low 24 bits of p are split into red, green and blue,
						// and alpha is forced to 255.
						int index = (height - y - 1) * width + x;
						int p = pixels[index];
						byte R = (byte)((p & 0xff0000) >> 16);
						byte G = (byte)((p & 0xff00) >> 8);
						byte B = (byte)(p & 0xff);

						Color32 color = new Color32(R, G, B, 255);
						int colorIndex = (y / lossLevel) * currentTexture.width + (x / lossLevel);
						// width / lossLevel truncates, so a stride can map past the last texture
						// cell; writes beyond the array end are dropped.
						if (colorIndex < colors.Length)
							colors[colorIndex] = color;

					}
					// The budget is checked after each sampled column. On the first pass priority
					// is set to 1 and nothing yields, so the coarse preview finishes within the
					// frame. On later passes the coroutine yields at least one frame and keeps
					// waiting while GetImageLoadPriority returns 0, then uses the new priority as
					// its budget.
					if (Time.realtimeSinceStartup - startTime > maximumTime)
					{
						priority = 0;
						if (l == 0)
							priority = 1;
						while (priority == 0)
						{
							yield return null;
							priority = GetImageLoadPriority();
						}
						maximumTime = priority / 1000.0f;
						startTime = Time.realtimeSinceStartup;
					}
				}
				loadingOverlay.SetActive(false);
				SetAspectRatio();
				currentTexture.SetPixels(colors);
				currentTexture.Apply();
				image.texture = currentTexture;
				yield return null;
			}
			isImageLoading = false;
		}

		protected override void SetAspectRatio()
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
		/// Scale stays at one when the media's width/height is within 0.1 of the display's;
		/// otherwise the smaller ratio, squared, goes on its axis. For a 1080×1920 image on a
		/// 1920×1080 display, 0.5625 differs from 1.78, so the x scale becomes 0.5625² ≈ 0.32.
		/// </summary>
		private void _SetAspectRatio(Transform transform, int width, int height)
		{
			Resolution res = ResolutionUtility.currentResolution;

			transform.localScale = Vector3.one;
			float widthRatio = (float)width / height;
			float heightRatio = (float)height / width;
			float displayRatio = (float)res.width / res.height;

			if (Mathf.Abs(widthRatio - displayRatio) > 0.1f)
			{
				if (widthRatio < heightRatio)
					transform.localScale = new Vector3(widthRatio * widthRatio, 1, 1);
				else
					transform.localScale = new Vector3(1, heightRatio * heightRatio, 1);
			}
		}

		protected override void PauseVideo()
		{
			if (null != videoPause)
				StopCoroutine(videoPause);
			if (gameObject.activeInHierarchy)
				videoPause = StartCoroutine(_PauseLargePreview());
		}

		/// <summary>
		/// Each frame it pauses a playing video. Once the video is paused, it seeks to the start
		/// and waits a frame. If the video is still paused, it shows the progress bar, raises
		/// onVideoPause, schedules the overlay to hide after half a second and ends.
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
						progressBar.gameObject.SetActive(true);
						onVideoPause.Invoke();
						StartCoroutine(HideLoadingOverlayDelayed(0.5f));
						yield break;
					}
				}
				yield return null;
			}
		}

		IEnumerator HideLoadingOverlayDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			loadingOverlay.SetActive(false);
		}

		private void OnVideoReady()
		{
			// The overlay covers the player until _PauseLargePreview has paused it at the start
			// and the delayed hide runs.
			loadingOverlay.SetActive(true);
			PauseVideo();
		}

		protected override bool IsCurrentVideo()
		{
			string file = AndroidGalleryWatcher.GetFile(position);
			if (file == null)
				return false;
			return file.EndsWith(".mp4");
		}

		public override void ControllerPositionUpdated()
		{
			if (!IsCurrentVideo())
				return;

			if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				PauseVideo();
			}
		}

		public override void SetActive(bool active)
		{
			canvasGroup.SetActiveNow(active);
			if (IsCurrentVideo())
				video.gameObject.SetActive(active);
			else
				image.gameObject.SetActive(active);
		}
	}
}
