/*
 * Drives the app end to end through Host and checks what lands on disk and on screen. Host clicks
 * buttons, runs simulated time, rotates the device and presses keys. Each test wraps an App in
 * using so it is disposed at the end, and every check that needs time goes through app.WaitFor,
 * whose result Assert.True requires. Capture seeds the shared capture folder with files whose
 * write times are set back, and that controls their order. Swipe delivers a drag straight to a UI
 * object's handlers in the order the EventSystem would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdemex.Core;
using Obdemex.Gallery;
using Obdemex.Hologram;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Photos and videos from the capture controls, and the gallery that shows them.</summary>
public class CaptureGalleryTests
{
	/// <summary>
	/// Captures lists this folder, so "*" counts every file the app wrote there, photos and videos
	/// alike.
	/// </summary>
	static string Folder { get { return EVDELIA.Android.AndroidFileUtils.GetExternalPublicDirectory("Obdemex"); } }
	static string[] Captures(string pattern) { return Directory.GetFiles(Folder, pattern); }
	static AndroidDevice.Activity Activity { get { return AndroidDevice.UnityPlayer.currentActivity; } }
	/// <summary>
	/// Only an alpha of exactly 1 counts as shown, so a button that is still fading in reads as
	/// hidden.
	/// </summary>
	static bool GalleryButtonShown() { return Host.Find("OpenGalleryButton").GetComponent<CanvasGroup>().alpha == 1; }
	static string Position() { return Host.Find("Position").GetComponent<UnityEngine.UI.Text>().text; }
	/// <summary>
	/// The cast throws if the current scroll item is not an AndroidGalleryItem.
	/// </summary>
	static AndroidGalleryItem Page() { return (AndroidGalleryItem)UnityEngine.Object.FindObjectOfType<GalleryManager>().galleryScroll.GetCurrentItem(); }

	/// <summary>Signs in and waits for the capture controls, which come once the packs are loaded.</summary>
	static App SignedIn(App app, string account = "ann@example.com")
	{
		app.Boot().SignIn();
		Assert.True(app.WaitFor(() => app.Shows("CaptureImageButton") && app.Shows("GalleryProvider")));
		return app;
	}

	/// <summary>A capture already on the device, written the given minutes ago.</summary>
	static string Capture(string name, int minutesAgo)
	{
		string path = Path.Combine(Folder, name);
		// A photo is a real 8 by 4 PNG so the gallery can decode it and report width 8; a video is
		// only a line of text.
		if (name.EndsWith(".png")) File.WriteAllBytes(path, new Texture2D(8, 4).EncodeToPNG());
		else File.WriteAllText(path, "placeholder video\n");
		// Setting the write time back is what orders captures: one written 1 minute ago counts as
		// newer than one written 3 minutes ago.
		File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesAgo));
		return path;
	}

	/// <summary>A finger swipe on a UI object as the EventSystem sends it: a begin, a drag each frame, an end.</summary>
	static void Swipe(GameObject target, float dx)
	{
		// Each of the ten drag steps moves dx/10, so -300 gives ten steps of -30, and a frame runs
		// between steps so per-frame code sees the motion.
		foreach (IBeginDragHandler h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData());
		for (int i = 0; i < 10; i++)
		{
			foreach (IDragHandler h in target.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData { delta = new Vector2(dx / 10, 0) });
			Host.Run(Host.FrameTime);
		}
		foreach (IEndDragHandler h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(new PointerEventData());
	}

	[Fact]
	public void APhotoIsSavedWithoutTheHologramOutlineAndOnlyWithStoragePermission()
	{
		using (App app = SignedIn(new App("bob@studio.example")))
		{
			Host.Click("PrivatePack");
			Assert.True(app.WaitFor(() => UnityEngine.Object.FindObjectOfType<HologramMarker>() != null));
			Renderer outline = UnityEngine.Object.FindObjectOfType<HologramMarker>().selectionRenderers[0];
			bool outlineInShot = true;
			// The flag starts true, so if the save event never fires the later check that it is
			// false fails.
			NotificationManager.Register(Obdemex.Capture.CaptureManager.LOG_EVENT_SAVE_PHOTO, () => outlineInShot = outline.enabled);

			// Storage permission is denied only inside this using block, and the second of run
			// time gives a write the chance to happen.
			using (App.Setting("OBDEMEX_PERMISSIONS", "denied")) { Host.Click("CaptureImageButton"); Host.Run(1); }
			Assert.Empty(Captures("*"));
			Assert.False(GalleryButtonShown());

			Host.Click("CaptureImageButton");
			Assert.True(app.WaitFor(() => Captures("*").Length == 1 && GalleryButtonShown()));
			// The name must end in a 14-digit stamp and .png.
			Assert.Matches(@"/ObdemexMix_\d{14}\.png$", Captures("*")[0]);
			// The outline was off when the shot was saved, yet it is back on afterwards.
			Assert.False(outlineInShot);
			Assert.True(outline.enabled);
		}
	}

	[Fact]
	public void UndoDropsTheLastClipAndSaveJoinsTheRestIntoOneVideoBehindTheLoader()
	{
		using (App app = SignedIn(new App()))
		{
			// The videos on the device each time success is reported.
			List<int> saved = new List<int>();
			// Storing the file count at each notification checks both that success is reported
			// once and that the file already exists when it is.
			NotificationManager.Register(Obdemex.Capture.CaptureManager.VIDEO_ASYNC_SAVING_SUCCEEDED, () => saved.Add(Captures("*.mp4").Length));
			Assert.Equal(0f, Host.Find("RecordingIcon").GetComponent<CanvasGroup>().alpha);
			Assert.Equal(65f, Camera.main.fieldOfView);
			Host.Click("StartRecordingButton");
			Host.Run(0.5f);
			// Rotating while recording leaves the screen portrait (width below height), but
			// rotating once paused turns it landscape.
			Host.Rotate(DeviceOrientation.LandscapeLeft);
			Assert.True(Screen.width < Screen.height);
			Host.Click("PauseRecordingButton");
			Host.Run(0.2f);
			Host.Rotate(DeviceOrientation.LandscapeLeft);
			Assert.True(Screen.width > Screen.height);
			Host.Click("StartRecordingButton");
			Host.Run(1f);
			Host.Click("PauseRecordingButton");
			Host.Run(0.2f);
			Host.Click("StartRecordingButton");
			Host.Run(0.5f);
			Host.Click("PauseRecordingButton");
			Host.Run(0.2f);
			// The undo drops the third clip of 0.5 s, and nothing is written to the folder before
			// the save.
			Host.Click("UndoRecordingButton");
			Assert.Empty(Captures("*"));

			Host.Click("SaveRecordingButton");
			Assert.True(app.WaitFor(() => Activity.asyncLoaderShown));
			Assert.True(app.WaitFor(() => !Activity.asyncLoaderShown));
			// Two clips, and the length of both (about 1.5 s), not of the last one or the one undone.
			string video = File.ReadAllText(Assert.Single(Captures("*.mp4")));
			Assert.StartsWith("placeholder video: 2 clips", video);
			// The invariant culture makes the decimal point parse on any locale; the kept clips
			// are 0.5 s and 1.0 s.
			Assert.InRange(float.Parse(System.Text.RegularExpressions.Regex.Match(video, @"([\d.]+) s,").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 1.3f, 1.8f);
			Assert.Equal(new[] { 1 }, saved);
		}
	}

	[Fact]
	public void RecordingStopsAndSavesAtTheMaximumLength()
	{
		using (App app = SignedIn(new App()))
		{
			// Sets the maximum to 2 s, so the run stops on its own once the clips add up to that.
			PlayerPrefs.SetFloat("__MAXIMUM_VIDEO_LENGTH", 2);
			Host.Click("StartRecordingButton");
			Host.Run(0.9f);
			Host.Click("PauseRecordingButton");
			Host.Click("StartRecordingButton");
			Host.Run(0.5f);
			// The bar counts both clips against the maximum.
			Assert.True(Host.Find("ProgressBar/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount > 0.5f);
			Assert.Empty(Captures("*"));
			// The second clip keeps running until the total reaches 2 s and the save starts by
			// itself, so this wait is given a limit of 5.
			Assert.True(app.WaitFor(() => Captures("*.mp4").Length == 1, 5));

			// An undo once the save has taken the clips has none to drop, and the next clip is
			// then undone as the only one.
			Assert.True(app.WaitFor(() => !Activity.asyncLoaderShown));
			// The undo is sent as a message to the Capture object instead of by a button click.
			Host.Find("Capture").SendMessage("UndoRecording");
			Host.Click("StartRecordingButton");
			Host.Run(0.5f);
			Host.Click("PauseRecordingButton");
			Host.Run(0.2f);
			Host.Click("UndoRecordingButton");
			// Hidden clip controls mean that no clip is left after the undo.
			Assert.False(app.Shows("ClipControls"));
		}
	}

	[Fact]
	public void OnAMonoDeviceTheClipsSoundIsWrittenAsMono()
	{
		using (App.Setting("OBDEMEX_SPEAKERS", "mono"))
		using (App app = SignedIn(new App()))
		{
			Host.Click("StartRecordingButton");
			Host.Run(0.5f);
			Host.Click("PauseRecordingButton");
			Host.Run(0.2f);
			// The clip's WAV header: channels, sample rate, byte rate and block align.
			byte[] wav = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Host.Folder("cache"), "*.wav")));
			// The header fields sit at offsets 22, 24, 28 and 32; mono 16-bit audio at 48000 Hz
			// gives a byte rate of 48000 × 1 × 2 = 96000 and a block align of 1 × 2 = 2.
			Assert.Equal(new[] { 1, 48000, 48000 * 2, 2 }, new[] { BitConverter.ToUInt16(wav, 22), BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 28), BitConverter.ToUInt16(wav, 32) });
		}
	}

	[Fact]
	public void TheGalleryBrowsesSharesAndDeletesWithUndoWhileTheHologramsFreeze()
	{
		using (App app = new App())
		{
			// The photo is 2 minutes old and the video 1 minute old, so the video is page 1 of 2.
			string photo = Capture("ObdemexMix_20260101000000.png", 2);
			string video = Capture("ObdemexMix_20260101000100.mp4", 1);
			app.Boot().Download("Ballerina");
			Host.Click(app.Hologram("Ballerina").gameObject);
			Assert.True(app.WaitFor(() => UnityEngine.Object.FindObjectOfType<HologramMarker>() != null && UnityEngine.Object.FindObjectOfType<HologramMarker>().playing));
			HologramMarker marker = UnityEngine.Object.FindObjectOfType<HologramMarker>();

			Assert.True(app.WaitFor(GalleryButtonShown));
			Host.Click("OpenGalleryButton");
			// Opening the gallery pauses the hologram right away, before the pages load.
			Assert.False(marker.playing);
			Assert.True(app.WaitFor(() => Position() == "1/2" && Page().fileName == video && Page().video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED));

			// Swiping left by 300 moves to the next, older page, the photo.
			Swipe(Host.Find("Scroll"), -300);
			Assert.True(app.WaitFor(() => Position() == "2/2" && Page().fileName == photo && Page().image.texture.width == 8));
			Host.Click("ShareCurrentButton");
			Assert.Equal(AndroidDevice.IntentUtility.nextTarget, AndroidDevice.ShareTargetReceiver.lastShareTarget);

			Host.Click("DeleteCurrentButton");
			// After a delete the counter shows 1/1 and the ActionButton offers the undo.
			Assert.True(app.WaitFor(() => app.Shows("ActionButton") && Position() == "1/1"));
			Host.Click("ActionButton");
			Assert.True(app.WaitFor(() => Position() == "2/2" && Page().fileName == photo));
			// Six seconds after the undo the photo is still on disk, so the undone delete never
			// removes the file.
			Host.Run(6);
			Assert.True(File.Exists(photo));
			Host.Click("DeleteCurrentButton");
			Assert.True(app.WaitFor(() => !File.Exists(photo)));

			// Escape closes the gallery, fades its UI out and lets the hologram play again.
			Host.Key(KeyCode.Escape);
			Assert.True(app.WaitFor(() => Host.Find("GalleryUi").GetComponent<CanvasGroup>().alpha == 0));
			Assert.True(marker.playing);
		}
	}

	[Fact]
	public void HiddenFilesAreSkippedEvenWhenTheyAreNeighbours()
	{
		using (App app = new App())
		{
			string[] files = { Capture("a.png", 1), Capture("b.png", 2), Capture("c.png", 3), Capture("d.png", 4) };
			SignedIn(app);
			Assert.True(app.WaitFor(() => AndroidGalleryWatcher.GetFilesLength() == 4));
			// Hiding two neighbours leaves two files, and the indices close the gap: index 1 is d,
			// not b or c.
			AndroidGalleryWatcher.HideFile(files[1]);
			AndroidGalleryWatcher.HideFile(files[2]);
			Assert.Equal(2, AndroidGalleryWatcher.GetFilesLength());
			Assert.Equal(new[] { files[0], files[3] }, new[] { AndroidGalleryWatcher.GetFile(0), AndroidGalleryWatcher.GetFile(1) });
		}
	}

	[Fact]
	public void ThePagesShowTheNewestCaptureFirst()
	{
		using (App app = new App())
		{
			// The write times of 1, 2 and 3 minutes ago fix this order, not the numbers in the
			// names, so _3 comes second.
			string[] newestFirst = { Capture("ObdemexMix_1.png", 1), Capture("ObdemexMix_3.mp4", 2), Capture("ObdemexMix_2.png", 3) };
			SignedIn(app);
			// Only pages at positions 0 to 2 are taken, sorted by position, so their file names
			// read in page order.
			Func<string[]> pages = () => UnityEngine.Object.FindObjectsOfType<AndroidGalleryItem>().Where(p => p.position < 3).OrderBy(p => p.position).Select(p => p.fileName).ToArray();
			Assert.True(app.WaitFor(() => pages().SequenceEqual(newestFirst)));
		}
	}
}
