/*
 * Tests of the older mainscene_v2 screen. Enter signs in, waits for both packs, loads the scene
 * and waits for its three asset buttons. Download builds on Enter to fetch an asset's files, and
 * Place builds on Download to add one marker. The tests drive the pack list, deletes with undo,
 * placement on the floor and its failure, poses, gestures, photo and video capture, the gallery,
 * Escape, logout, rotation, an offline start and long presses. ScrollDrags, at the end, counts the
 * drag messages sent to a scroll view.
 */
using System;
using System.IO;
using System.Linq;
using EVDELIA.Android;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The older main screen, "mainscene_v2", entered signed in, and what its panels and managers do.
/// </summary>
public class MainSceneV2Tests
{
	/// <summary>
	/// The photo, video and gallery tests look for their files in this folder under the external
	/// public directory.
	/// </summary>
	static string Captures { get { return Path.Combine(AndroidFileUtils.GetExternalPublicDirectory(), "garroto Tango Videos"); } }
	static Transform PackList { get { return UnityEngine.Object.FindObjectOfType<ObdemexPackManager>().assetPackMenu; } }
	static AssetMarker[] Markers() { return UnityEngine.Object.FindObjectsOfType<AssetMarker>(); }
	/// <summary>
	/// Searches inactive buttons too, and returns null when no button has that assetName.
	/// </summary>
	static AssetButton Asset(string name) { return PackList.GetComponentsInChildren<AssetButton>(true).FirstOrDefault(b => b.assetName == name); }
	/// <summary>
	/// Returns null when nothing is found at the path, so a wait that compares the text keeps
	/// waiting.
	/// </summary>
	static string Text(string path) { GameObject g = Host.Find(path); return g == null ? null : g.GetComponent<Text>().text; }
	static bool DrawerOpen() { return Host.Find("UICanvas/Drawer").GetComponent<Obdemex.UI.CanvasGroupAnimator>().isActive; }

	/// <summary>Signs in, then enters the older main screen and waits for its packs.</summary>
	static App Enter()
	{
		App app = new App().Boot();
		app.SignIn();
		// Both packs must arrive before the scene change, and all three asset buttons after it, so
		// every test starts with the full list.
		Assert.True(app.WaitFor(() => app.Packs().Length == 2));
		SceneManager.LoadScene("mainscene_v2");
		Assert.True(app.WaitFor(() => PackList.GetComponentsInChildren<AssetButton>(true).Length == 3));
		return app;
	}

	/// <summary>Opens the drawer and downloads the asset's files with its downloader's button.</summary>
	static AssetButton Download(App app, string name)
	{
		// DrawerButton is clicked only when it is shown, so calling Download with the drawer
		// already open skips the click.
		if (app.Shows("DrawerButton")) Host.Click("DrawerButton");
		// The watcher's object is active while a download is needed. Clicking it starts the
		// download, and its turning inactive marks the end.
		Assert.True(app.WaitFor(() => Asset(name).downloadWatcher.gameObject.activeSelf));
		Host.Click(Asset(name).downloadWatcher.gameObject);
		Assert.True(app.WaitFor(() => !Asset(name).downloadWatcher.gameObject.activeSelf));
		return Asset(name);
	}

	/// <summary>Downloads the asset and drops it in the middle of the view with a click.</summary>
	static AssetMarker Place(App app, string name)
	{
		// Clicking the Face of the downloaded button places the asset. Place expects exactly one
		// marker afterwards, so it suits a scene that has none yet.
		Host.Click(Download(app, name).transform.Find("Face").gameObject);
		Assert.True(app.WaitFor(() => Markers().Length == 1));
		return Markers()[0];
	}

	/// <summary>
	/// Packs are listed by descending id, so Shapes comes before Dancers, and Dancers holds
	/// Ballerina then Drummer. The wait treats a texture 4 pixels wide as the loaded thumbnail for
	/// each pack and for Drummer.
	/// </summary>
	[Fact]
	public void ThePacksAppearByDescendingIdWithTheirAssetsAndThumbnails()
	{
		using (App app = Enter())
		{
			AssetPackButton[] packs = PackList.GetComponentsInChildren<AssetPackButton>(true);
			Assert.Equal(new[] { "Shapes", "Dancers" }, packs.Select(p => p.title.text));
			Assert.Equal(new[] { "Ballerina", "Drummer" }, packs[1].GetComponentsInChildren<AssetButton>(true).Select(b => b.assetName));
			Assert.True(app.WaitFor(() => packs.All(p => p.thumbnail.texture.width == 4) && Asset("Drummer").thumbnail.texture.width == 4));
		}
	}

	/// <summary>
	/// beat.wav under drmBeat is the file watched. The first delete shows the "Asset Deleted"
	/// toast, whose ActionButton undoes it. Six seconds later the file must still exist and the
	/// watcher stay hidden. The second delete, left alone, removes the file and shows the watcher
	/// again.
	/// </summary>
	[Fact]
	public void DownloadedFilesAreKeptByUndoAndOtherwiseDeleted()
	{
		using (App app = Enter())
		{
			string file = Path.Combine(ObdemexPaths.SCENE_DIR, "drmBeat", "beat.wav");
			AssetButton drummer = Download(app, "Drummer");
			Assert.True(File.Exists(file));
			Host.Click(drummer.transform.Find("DeleteButton").gameObject);
			Assert.True(app.WaitFor(() => Text("Toast(Clone)/Title") == "Asset Deleted"));
			Host.Click("Toast(Clone)/ActionButton");
			Host.Run(6);
			Assert.True(File.Exists(file));
			Assert.False(drummer.downloadWatcher.gameObject.activeSelf);
			Host.Click(drummer.transform.Find("DeleteButton").gameObject);
			Assert.True(app.WaitFor(() => !File.Exists(file)));
			Assert.True(drummer.downloadWatcher.gameObject.activeSelf);
		}
	}

	/// <summary>
	/// balBow.hvrs is copied on the server to a name with a space, and the served scene is edited
	/// to name the copy. The download must still fetch it and save it under the same name, space
	/// included. The scene text is restored in finally.
	/// </summary>
	[Fact]
	public void AFileWhoseNameNeedsEscapingStillDownloadsWhenItsSceneIsAddedAgain()
	{
		string scene = Path.Combine(App.ServerData, "scenes", "balBow.json"), served = Path.Combine(App.ServerData, "files", "scenes", "balBow");
		string original = File.ReadAllText(scene);
		File.Copy(Path.Combine(served, "balBow.hvrs"), Path.Combine(served, "bal bow.hvrs"), true);
		File.WriteAllText(scene, original.Replace("balBow.hvrs", "bal bow.hvrs"));
		try
		{
			using (App app = Enter())
			{
				Download(app, "Ballerina");
				Assert.True(File.Exists(Path.Combine(ObdemexPaths.SCENE_DIR, "balBow", "bal bow.hvrs")));
			}
		}
		finally { File.WriteAllText(scene, original); }
	}

	/// <summary>
	/// With OBDEMEX_TANGO at 1, dragging the button's Face onto ARView must place the asset on the
	/// floor at y = -1.4. ScrollDrags is added to MainActorMenu before the drag, so it counts the
	/// begin and end messages from the whole drag.
	/// </summary>
	[Fact]
	public void AnAssetDraggedOntoTheViewIsPlacedOnTheTangoFloor()
	{
		using (App.Setting("OBDEMEX_TANGO", "1"))
		using (App app = Enter())
		{
			GameObject face = Download(app, "Ballerina").transform.Find("Face").gameObject;
			ScrollDrags scroll = Host.Find("MainActorMenu").AddComponent<ScrollDrags>();
			Host.DragOnto(face, Host.Find("ARView"));
			Assert.True(app.WaitFor(() => Markers().Length == 1));
			// The pack list's scroll, begun before the drag took the asset, was ended too.
			Assert.Equal(new[] { 1, 1 }, new[] { scroll.begun, scroll.ended });
			Assert.Equal(-1.4f, Markers()[0].transform.position.y, 2);
			// The copy that was dragged is gone; the button stays in its pack.
			Assert.True(app.WaitFor(() => !app.Shows("UICanvas/Ballerina(Clone)")));
			Assert.NotNull(Asset("Ballerina"));
			// Once placed, Ballerina offers Spin then Bow as its action buttons.
			Assert.Equal(new[] { "Spin", "Bow" }, UnityEngine.Object.FindObjectsOfType<AssetActionButton>().Select(b => b.GetComponentInChildren<Text>().text));
		}
	}

	[Fact]
	public void APlacementAtTheHorizonFailsOnceAndTheAssetStillPlacesOnTheFloorAfter()
	{
		using (App.Setting("OBDEMEX_TANGO", "1"))
		using (App app = Enter())
		{
			// The two counters follow ARSceneManager's success and failure events. The camera's
			// starting rotation is saved so the second try can use it again.
			ARSceneManager ar = UnityEngine.Object.FindObjectOfType<ARSceneManager>();
			int succeeded = 0, failed = 0;
			ar.onPlaceObjectSucceeded.AddListener(p => succeeded++);
			ar.onPlaceObjectFailed.AddListener(p => failed++);
			GameObject face = Download(app, "Ballerina").transform.Find("Face").gameObject;
			Quaternion down = Camera.main.transform.localRotation;
			// Held level, the ray misses the floor: the known floor cannot place it either.
			Camera.main.transform.localRotation = Quaternion.identity;
			Host.Click(face);
			Assert.True(app.WaitFor(() => failed == 1));
			Assert.Equal(0, succeeded);
			// Half a second after the failure there is still no marker, yet the button keeps its
			// assetMarker.
			Host.Run(0.5f);
			Assert.Empty(Markers());
			Assert.True(Asset("Ballerina").assetMarker != null);
			// With the starting rotation back, the same Face click must place the asset and count
			// exactly one success.
			Camera.main.transform.localRotation = down;
			Host.Click(face);
			Assert.True(app.WaitFor(() => Markers().Length == 1));
			Assert.Equal(1, succeeded);
		}
	}

	/// <summary>
	/// Clicking the second action button selects Bow: selectedAction becomes 1, the first action is
	/// hidden, and Bow's actor belongs to the action keyed balBow. A two-finger move must raise
	/// verticalPosition above 0 and lift the actor above the marker's origin.
	/// </summary>
	[Fact]
	public void ASecondPoseBuildsItsActorAndTwoFingersRaiseIt()
	{
		using (App app = Enter())
		{
			AssetMarker marker = Place(app, "Ballerina");
			Assert.True(app.WaitFor(() => UnityEngine.Object.FindObjectsOfType<AssetActionButton>().Length == 2));
			Host.Click(UnityEngine.Object.FindObjectsOfType<AssetActionButton>()[1].gameObject);
			AssetAction bow = marker.GetComponentsInChildren<AssetAction>(true)[1];
			Assert.Equal(1, marker.selectedAction);
			Assert.False(marker.GetComponentsInChildren<AssetAction>(true)[0].gameObject.activeSelf);
			Assert.Equal("balBow", bow.GetComponentInChildren<EVDELIA.EvdeliaActor>().GetComponentInParent<AssetAction>().sceneDescriptorKey);
			Host.TwoFinger(400);
			Assert.True(marker.verticalPosition > 0);
			Assert.True(bow.GetComponentInChildren<EVDELIA.EvdeliaActor>().transform.position.y > marker.transform.position.y);
		}
	}

	[Fact]
	public void AnObjAssetShowsItsMeshWhichATapSelects()
	{
		using (App app = Enter())
		{
			// The tap at (10, 10) clears the selection, and the drawer is closed with half a
			// second run before the next tap. The tap then aims at a point half the marker's y
			// scale above its origin, which must select it.
			AssetMarker marker = Place(app, "Cube");
			Assert.True(app.WaitFor(() => marker.GetComponentsInChildren<MeshFilter>().Any(f => f.mesh != null && f.mesh.vertices.Length >= 8)));
			Host.Tap(10, 10);
			Host.Click("CloseDrawerButton");
			Host.Run(0.5f);
			Vector3 cube = Camera.main.WorldToScreenPoint(marker.transform.position + Vector3.up * 0.5f * marker.transform.localScale.y);
			Host.Tap(cube.x, cube.y);
			Assert.True(UnityEngine.Object.FindObjectOfType<ARSceneManager>().isSelectedAssetMarker);
		}
	}

	[Fact]
	public void TapsSelectAndDragsPinchesAndTheDeleteButtonActOnTheSelection()
	{
		using (App app = Enter())
		{
			AssetMarker marker = Place(app, "Ballerina");
			ARSceneManager ar = UnityEngine.Object.FindObjectOfType<ARSceneManager>();
			// A tap beside it clears the selection and shows the packs again.
			Host.Tap(10, 10);
			Assert.False(ar.isSelectedAssetMarker);
			Assert.True(app.Shows("MainActorMenu"));
			Host.Click("CloseDrawerButton");
			Host.Run(0.5f);
			// The body point is 0.5 above the marker's origin, and the ring point is the origin
			// itself.
			Vector3 body = Camera.main.WorldToScreenPoint(marker.transform.position + Vector3.up * 0.5f);
			Host.Tap(body.x, body.y);
			Assert.True(ar.isSelectedAssetMarker);
			// The pinch must grow localScale.x, and a drag from the body must turn the marker
			// about y. A 200 pixel drag from the ring point must move it more than 0.1 along x.
			float scale = marker.transform.localScale.x, turn = marker.transform.eulerAngles.y;
			Host.Pinch(400);
			Assert.True(marker.transform.localScale.x > scale);
			Host.Drag(body.x, body.y, body.x + 100, body.y);
			Assert.NotEqual(turn, marker.transform.eulerAngles.y);
			Vector3 ring = Camera.main.WorldToScreenPoint(marker.transform.position), position = marker.transform.position;
			Host.Drag(ring.x, ring.y, ring.x + 200, ring.y);
			Assert.True(marker.transform.position.x > position.x + 0.1f);
			// The selection's DeleteButton must destroy the marker and hide ActorControls.
			Host.Click("SelectedControls/DeleteButton");
			Assert.True(app.WaitFor(() => marker == null));
			Assert.False(app.Shows("ActorControls"));
		}
	}

	[Fact]
	public void APhotoAndAHeldVideoAreSavedWithTheRecordingTimeShownMeanwhile()
	{
		using (App app = Enter())
		{
			// lastVibration is reset to 0, so the 30 read after RecordButton comes from that
			// press.
			AndroidDevice.UnityPlayer.currentActivity.lastVibration = 0;
			Host.Click("CaptureImageButton");
			// One png must be saved by the capture button. During recording, RecordingTime must
			// read 00:01 within two seconds. Once the mp4 is saved, it must read empty.
			Assert.True(app.WaitFor(() => Directory.Exists(Captures) && Directory.GetFiles(Captures, "*.png").Length == 1));
			Host.Click("RecordButton");
			Assert.Equal(30, AndroidDevice.UnityPlayer.currentActivity.lastVibration);
			Assert.True(app.WaitFor(() => Text("RecordingTime") == "00:01", 2));
			Assert.True(app.WaitFor(() => Directory.GetFiles(Captures, "*.mp4").Length == 1 && Text("RecordingTime") == ""));
			// The release saved the clip, so an undo then has none to drop.
			UnityEngine.Object.FindObjectOfType<CaptureManager>().UndoRecording();
		}
	}

	[Fact]
	public void TheGalleryBrowsesNewestFirstSharesAndDeletesWithUndo()
	{
		using (App app = Enter())
		{
			// The two files are given write times a minute apart to fix the newest-first order:
			// the png is page 1/2 and the text file named as an mp4 is page 2/2. The first page's
			// texture is kept, because after the delete Unity's == must report it as null once it
			// is destroyed.
			Directory.CreateDirectory(Captures);
			string older = Path.Combine(Captures, "8iVideo_1.mp4"), newer = Path.Combine(Captures, "8iPhoto_2.png");
			File.WriteAllText(older, "placeholder video");
			File.SetLastWriteTimeUtc(older, DateTime.UtcNow.AddMinutes(-1));
			File.Copy(Path.Combine(App.ServerData, "files", "packs", "1", "thumbnail.png"), newer);
			File.SetLastWriteTimeUtc(newer, DateTime.UtcNow);
			Host.Click("GalleryButton");
			Assert.True(app.WaitFor(() => Text("Gallery/Position") == "1/2"));
			Assert.True(app.WaitFor(() => app.Shows("Gallery/Scroll/1/Image") && Host.Find("Gallery/Scroll/1/Image").GetComponent<RawImage>().texture != null));
			Texture shown = Host.Find("Gallery/Scroll/1/Image").GetComponent<RawImage>().texture;
			// A swipe to the left: the page hands the drag to the scroll.
			Host.Drag(900, 960, 100, 960);
			Assert.True(app.WaitFor(() => Text("Gallery/Position") == "2/2"));
			Assert.True(app.WaitFor(() => Host.Find("Gallery/Scroll/2/Video").GetComponent<MediaPlayerCtrl>().GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING));
			// Share on page 2 must pass the older file's path to the activity.
			Host.Click("ShareButton");
			Assert.Equal(older, AndroidDevice.UnityPlayer.currentActivity.lastShared);
			// Deleting the page must leave 1/1 at once. The toast's ActionButton brings it back at
			// 2/2, and a second delete, left alone, removes the video file while the photo stays.
			Host.Click("Gallery/DeleteButton");
			Assert.Equal("1/1", Text("Gallery/Position"));
			// The page loads its image again, and the texture it showed before is released.
			Assert.True(app.WaitFor(() => Host.Find("Gallery/Scroll/1/Image").GetComponent<RawImage>().texture != null && shown == null));
			Host.Click("Toast(Clone)/ActionButton");
			Assert.True(app.WaitFor(() => Text("Gallery/Position") == "2/2"));
			Host.Click("Gallery/DeleteButton");
			Assert.True(app.WaitFor(() => !File.Exists(older)));
			Assert.True(File.Exists(newer));
		}
	}

	/// <summary>
	/// The first Escape must close only the settings page and leave the drawer open. The second
	/// closes the drawer, after which DrawerButton shows again.
	/// </summary>
	[Fact]
	public void EscapeClosesTheNewestPanelFirst()
	{
		using (App app = Enter())
		{
			Host.Click("DrawerButton");
			Host.Click("SettingsButton");
			Assert.True(DrawerOpen() && app.Shows("SettingsPage"));
			Host.Key(KeyCode.Escape);
			Assert.True(DrawerOpen() && !app.Shows("SettingsPage"));
			Host.Key(KeyCode.Escape);
			Assert.False(DrawerOpen());
			Assert.True(app.Shows("DrawerButton"));
		}
	}

	/// <summary>
	/// Logout must go to firstscreen with GoogleSignin's email empty, and then to onboardscreen.
	/// ButtonSkip returns to mainscene_v2, where the two packs load again.
	/// </summary>
	[Fact]
	public void TheSettingsLogoutForgetsTheAccountAndGoesBackThroughOnboardingToThisScreenWithItsPacks()
	{
		using (App app = Enter())
		{
			Host.Click("DrawerButton");
			Host.Click("SettingsButton");
			Host.Click("SettingsPage/LogoutButton");
			Assert.True(app.WaitFor(() => SceneManager.GetActiveScene().name == "firstscreen"));
			Assert.Equal("", GoogleSignin.GetEmail());
			Assert.True(app.WaitFor(() => SceneManager.GetActiveScene().name == "onboardscreen"));
			Host.Click("ButtonSkip");
			Assert.True(app.WaitFor(() => SceneManager.GetActiveScene().name == "mainscene_v2" && PackList.GetComponentsInChildren<AssetPackButton>(true).Length == 2));
		}
	}

	/// <summary>
	/// 0.2 seconds are run after each turn before it is checked. LandscapeLeft must set the screen
	/// orientation, a CameraView texture 1920 wide, and the UICanvas animator's Landscape state.
	/// </summary>
	[Fact]
	public void TurningTheDeviceTurnsTheScreenTheCaptureTextureAndTheUi()
	{
		using (App app = Enter())
		{
			Host.Rotate(DeviceOrientation.LandscapeLeft);
			Host.Run(0.2f);
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
			Assert.Equal(1920, Host.Find("CameraView").GetComponent<RawImage>().texture.width);
			Assert.Equal("Landscape", Host.Find("UICanvas").GetComponent<Animator>().currentState);
			Host.Rotate(DeviceOrientation.Portrait);
			Host.Run(0.2f);
			Assert.Equal("Portrait", Host.Find("UICanvas").GetComponent<Animator>().currentState);
			// Without Tango the camera is rolled to the portrait screen.
			Assert.Equal(90f, Camera.main.transform.localEulerAngles.z, 1);
			// Through upside-down, the screen still comes back to portrait.
			foreach (DeviceOrientation turn in new[] { DeviceOrientation.LandscapeLeft, DeviceOrientation.PortraitUpsideDown, DeviceOrientation.Portrait })
			{
				Host.Rotate(turn);
				Host.Run(0.2f);
			}
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		}
	}

	[Fact]
	public void OfflineAtStartTheRequestsQueueAndReplayOnceSignedInAgain()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			// Nothing is cached: the old screen has only the server's list to show.
			Host.Run(2);
			// The .pack files are deleted after two seconds of running, and the app goes offline
			// before firstscreen loads. The "No connection" toast must then show over an empty
			// pack list, and going online must bring both packs.
			foreach (string pack in Directory.GetFiles(ObdemexPaths.ASSET_PACK_DIR, "*.pack")) File.Delete(pack);
			AndroidDevice.MiscUtilities.SetOnline(false);
			// The log, to see that each toast and pack button takes "InitRotation".
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				SceneManager.LoadScene("firstscreen");
				Assert.True(app.WaitFor(() => Text("Toast(Clone)/Title") == "No connection"));
				Assert.Empty(PackList.GetComponentsInChildren<AssetPackButton>(true));
				AndroidDevice.MiscUtilities.SetOnline(true);
				Assert.True(app.WaitFor(() => PackList.GetComponentsInChildren<AssetPackButton>(true).Length == 2));
			}
			finally { Console.SetOut(console); }
			// The log is captured from before the scene load until the packs arrive, and must hold
			// no "has no receiver" line.
			Assert.DoesNotContain("has no receiver", log.ToString());
		}
	}

	/// <summary>
	/// A drag during a press must make the long press fail once and leave the marker. A later press
	/// with no drag, held, must clear all markers within three seconds. The same event e is reused:
	/// its delta becomes 40 for the handle, whose down, drag and up must fire onClicked exactly
	/// once.
	/// </summary>
	[Fact]
	public void ADragFailsTheClearButtonsLongPressOnceAndHoldingItClearsAllAndTheHandleClosesOnce()
	{
		using (App app = Enter())
		{
			Place(app, "Drummer");
			Host.Click("DoneButton");
			Host.Click("DrawerButton");
			LongPressButton clear = Host.Find("ClearAllButton").GetComponent<LongPressButton>();
			int fails = 0;
			clear.onLongPressFail.AddListener(() => fails++);
			PointerEventData e = new PointerEventData { delta = new Vector2(0, 20) };
			clear.OnPointerDown(e);
			clear.OnDrag(e);
			Host.Run(0.2f);
			clear.OnPointerUp(e);
			Assert.Equal(1, fails);
			Assert.Single(Markers());
			clear.OnPointerDown(new PointerEventData());
			Assert.True(app.WaitFor(() => Markers().Length == 0, 3));
			// A drag after the success fails nothing.
			clear.OnDrag(e);
			clear.OnPointerUp(e);
			Assert.Equal(1, fails);

			// A quick flick of the drawer's handle closes it once.
			DragButton handle = Host.Find("DrawerHandle").GetComponent<DragButton>();
			int closes = 0;
			handle.onClicked.AddListener(() => closes++);
			e.delta = new Vector2(0, 40);
			handle.OnPointerDown(e);
			handle.OnDrag(e);
			handle.OnPointerUp(e);
			Assert.Equal(1, closes);
		}
	}
}

/// <summary>Counts the drags that the scroll view on its object is told to begin and to end.</summary>
public class ScrollDrags : MonoBehaviour
{
	/// <summary>
	/// No interface declares these handlers, so only a call by method name reaches them. Each one
	/// just counts.
	/// </summary>
	public int begun, ended;
	void OnBeginDrag(PointerEventData eventData) { begun++; }
	void OnEndDrag(PointerEventData eventData) { ended++; }
}
