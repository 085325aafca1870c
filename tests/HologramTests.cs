/*
 * Tests of the hologram flow, run against the files under App.ServerData. HologramFileTests cover
 * downloads, deletion with undo, scene versions, missing audio fields, wrong file sizes and an
 * empty downloader. PlacementTests cover the reticle, placing a marker, its start scale, dropped
 * repeat requests and the missing-floor toast. PoseTests cover the actors built from poses, and
 * GestureTests cover taps and gestures on a marker. Tests that edit a served file keep its
 * original content and write it back in finally, so a failed assert never leaves the change
 * behind. Every app.WaitFor result is asserted, so a condition that is never met fails at that
 * wait.
 */
using System.IO;
using System.Linq;
using Obdemex.Network;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class HologramFileTests
{
	/// <summary>
	/// Downloaded .scene files and one folder per scene land under this directory, as the paths
	/// built from it below show.
	/// </summary>
	static string Scenes { get { return ObdemexPaths.SCENE_DIR; } }

	/// <summary>
	/// Downloading Cube must write cubStill.scene and a byte-for-byte copy of the server's
	/// cube.obj. The downloader, searched for among inactive children too, then reports that no
	/// download is required.
	/// </summary>
	[Fact]
	public void DownloadingAHologramFetchesItsFilesAndSavesItsScenes()
	{
		using (App app = new App())
		{
			app.Boot().Download("Cube");
			Assert.True(File.Exists(Path.Combine(Scenes, "cubStill.scene")));
			Assert.Equal(File.ReadAllBytes(Path.Combine(App.ServerData, "files", "scenes", "cubStill", "cube.obj")), File.ReadAllBytes(Path.Combine(Scenes, "cubStill", "cube.obj")));
			Assert.False(app.Hologram("Cube").GetComponentInChildren<FileGroupDownloader>(true).CheckDownloadRequired());
		}
	}

	/// <summary>
	/// The first delete is undone through the toast's ActionButton. Six seconds are then run so any
	/// delayed delete would have happened, and the file must still exist. The second delete, left
	/// alone, must remove the file and put a downloader back under the hologram.
	/// </summary>
	[Fact]
	public void DeletingFilesCanBeUndoneAndOtherwiseNeedsADownloadAgain()
	{
		using (App app = new App())
		{
			app.Boot().Download("Cube");
			string obj = Path.Combine(Scenes, "cubStill", "cube.obj");
			Host.Click(app.Hologram("Cube").transform.Find("DeleteButton").gameObject);
			Assert.True(app.WaitFor(() => app.Shows("ActionButton")));
			Host.Click("ActionButton");
			Host.Run(6);
			Assert.True(File.Exists(obj));
			Host.Click(app.Hologram("Cube").transform.Find("DeleteButton").gameObject);
			Assert.True(app.WaitFor(() => !File.Exists(obj)));
			Assert.True(app.WaitFor(() => app.Hologram("Cube").GetComponentInChildren<FileGroupDownloader>() != null));
		}
	}

	/// <summary>
	/// The cached balSpin.scene is the served JSON with sceneVersion raised from 1 to 9 and the
	/// description changed from Spin to "Cached spin". After sign-in, the server's version 1 must
	/// not replace it. balBow has no cached copy, so it is saved from the server at version 1.
	/// Waiting for balBow.scene shows the scene sync has run, and the extra second leaves time for
	/// any late write to balSpin.
	/// </summary>
	[Fact]
	public void AServerSceneReplacesTheCachedOneOnlyWhenItsVersionIsHigher()
	{
		using (App app = new App())
		{
			Directory.CreateDirectory(Scenes);
			string cached = File.ReadAllText(Path.Combine(App.ServerData, "scenes", "balSpin.json")).Replace("\"sceneVersion\": 1", "\"sceneVersion\": 9").Replace("\"Spin\"", "\"Cached spin\"");
			File.WriteAllText(Path.Combine(Scenes, "balSpin.scene"), cached);
			app.Boot().SignIn();
			Assert.True(app.WaitFor(() => File.Exists(Path.Combine(Scenes, "balBow.scene"))));
			Host.Run(1);
			Assert.Equal("Cached spin", SceneDescriptor.GetSceneDescriptor("balSpin").description);
			Assert.Equal(1, SceneDescriptor.GetSceneDescriptor("balBow").sceneVersion);
		}
	}

	/// <summary>
	/// Runs once with audioURL and once with audioFile removed from the second component of the
	/// first scene object. The scene is saved while signed in and online. The app then boots again
	/// with Host.Online false, so the Drummer hologram can come only from the saved scene.
	/// </summary>
	[Theory]
	[InlineData("audioURL")]
	[InlineData("audioFile")]
	public void AnAudioEntryWithoutItsUrlOrFileIsSavedAndReadBackOffline(string missing)
	{
		string scene = Path.Combine(App.ServerData, "scenes", "drmBeat.json");
		string original = File.ReadAllText(scene);
		Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(original);
		((Newtonsoft.Json.Linq.JObject)json["sceneObjects"][0]["components"][1]).Remove(missing);
		File.WriteAllText(scene, json.ToString());
		try
		{
			using (App app = new App())
			{
				app.Boot().SignIn();
				Assert.True(app.WaitFor(() => File.Exists(Path.Combine(Scenes, "drmBeat.scene"))));
				Host.Online = false;
				app.Boot();
				Assert.True(app.WaitFor(() => app.Hologram("Drummer") != null));
			}
		}
		finally { File.WriteAllText(scene, original); }
	}

	/// <summary>
	/// The appended line makes the served cube.mtl longer than the scene says it is. Clicking the
	/// downloader must then fire onDownloadFail and leave CheckDownloadRequired true.
	/// </summary>
	[Fact]
	public void AFileOfTheWrongSizeFailsTheDownloadAndLeavesItRequired()
	{
		string served = Path.Combine(App.ServerData, "files", "scenes", "cubStill", "cube.mtl");
		byte[] original = File.ReadAllBytes(served);
		File.AppendAllText(served, "# more than the scene says\n");
		try
		{
			using (App app = new App().Boot())
			{
				app.SignIn();
				// The listener needs the downloader, so both the hologram and its downloader must
				// exist before it is looked up.
				Assert.True(app.WaitFor(() => app.Hologram("Cube") != null && app.Hologram("Cube").GetComponentInChildren<FileGroupDownloader>() != null));
				FileGroupDownloader downloader = app.Hologram("Cube").GetComponentInChildren<FileGroupDownloader>();
				bool failed = false;
				downloader.onDownloadFail.AddListener(() => failed = true);
				Host.Click(downloader.gameObject);
				Assert.True(app.WaitFor(() => failed));
				Assert.True(downloader.CheckDownloadRequired());
			}
		}
		finally { File.WriteAllBytes(served, original); }
	}

	/// <summary>
	/// NotificationManager is added before Register and before the downloader. An
	/// AndroidFileGroupDownloader that was given no files must raise no DOWNLOAD_COMPLETED in its
	/// first frame.
	/// </summary>
	[Fact]
	public void ADownloaderEnabledBeforeItHasFilesFinishesNothing()
	{
		using (new App())
		{
			Host.Add("NotificationManager");
			int completed = 0;
			Obdemex.Core.NotificationManager.Register(FileGroupDownloader.DOWNLOAD_COMPLETED, () => completed++);
			Host.Add("AndroidFileGroupDownloader");
			Host.Step();
			Assert.Equal(0, completed);
		}
	}
}

public class PlacementTests
{
	/// <summary>
	/// Returns every marker in the scene. The array is empty when none exist, which the waits for
	/// zero markers rely on.
	/// </summary>
	static Obdemex.Hologram.HologramMarker[] Markers() { return Object.FindObjectsOfType<Obdemex.Hologram.HologramMarker>(); }

	/// <summary>Signs in with the studio account, whose private pack places a plain object.</summary>
	static App Studio()
	{
		App app = new App("bob@studio.example").Boot();
		app.SignIn();
		// Callers get an app with PrivatePack already shown, so they can click it at once.
		Assert.True(app.WaitFor(() => app.Shows("PrivatePack")));
		return app;
	}

	/// <summary>
	/// Cube is downloaded on one boot and the app booted again, so the hologram starts as
	/// downloaded. Clicking the Header next to it opens its pack in the drawer, and the reticle's
	/// alpha must reach 1. Half a second later, a second click closes the pack and the alpha must
	/// return to 0.
	/// </summary>
	[Fact]
	public void TheReticleShowsWhileAPackWithDownloadedHologramsIsOpenInTheDrawer()
	{
		using (App app = new App())
		{
			app.Boot().Download("Cube");
			app.Boot();
			Assert.True(app.WaitFor(() => app.Hologram("Cube") != null && app.Shows("DrawerButton")));
			System.Func<float> reticle = () => Object.FindObjectOfType<Obdemex.Hologram.HologramMenuManager>().reticle.GetComponent<CanvasGroup>().alpha;
			GameObject header = app.Hologram("Cube").transform.parent.Find("Header").gameObject;
			Host.Click("DrawerButton");
			Host.Click(header);
			Assert.True(app.WaitFor(() => reticle() == 1));
			Host.Run(0.5f);
			Host.Click(header);
			Assert.True(app.WaitFor(() => reticle() == 0));
		}
	}

	/// <summary>
	/// Clicking Ballerina must give exactly one marker, selected and at (0, 0, 2). Once its poses
	/// load, two SceneDescriptorButtons appear and HologramNameText shows the name.
	/// </summary>
	[Fact]
	public void PlacingAHologramSelectsItsMarkerAndOpensItsPoseMenu()
	{
		using (App app = new App())
		{
			app.Boot().Download("Ballerina");
			Host.Click(app.Hologram("Ballerina").gameObject);
			Assert.True(app.WaitFor(() => Markers().Length == 1 && Markers()[0].selected));
			Assert.Equal(new Vector3(0, 0, 2), Markers()[0].transform.position);
			Assert.True(app.WaitFor(() => Object.FindObjectsOfType<Obdemex.Hologram.Evdelia.SceneDescriptorButton>().Length == 2));
			Assert.Equal("Ballerina", Host.Find("HologramNameText").GetComponent<UnityEngine.UI.Text>().text);
		}
	}

	/// <summary>
	/// Each pair is a camera z and the marker scale expected at that position, compared to three
	/// decimals. Clear runs after each round, and the wait for zero markers keeps one round's
	/// marker from being counted in the next.
	/// </summary>
	[Fact]
	public void TheStartScaleIsAThirdOfTheDistanceClampedAndSnappedToOne()
	{
		using (App app = Studio())
		{
			foreach (float[] c in new[] { new[] { 1.7f, 0.1f }, new[] { 0f, 1f }, new[] { -7f, 3f }, new[] { -40f, 10f } })
			{
				Camera.main.transform.position = new Vector3(0, 0, c[0]);
				Host.Click("PrivatePack");
				Assert.True(app.WaitFor(() => Markers().Length == 1));
				Assert.Equal(c[1], Markers()[0].scale, 3);
				Object.FindObjectOfType<Obdemex.Hologram.HologramSceneManager>().Clear();
				Assert.True(app.WaitFor(() => Markers().Length == 0));
			}
		}
	}

	/// <summary>
	/// With OBDEMEX_TANGO set to 1, a second click made while the first placement is pending must
	/// add nothing, even after another second. The single marker lies at y = -1.4 to two decimals.
	/// </summary>
	[Fact]
	public void APlacementAskedWhileAnotherIsPendingIsDropped()
	{
		using (App.Setting("OBDEMEX_TANGO", "1"))
		{
			using (App app = Studio())
			{
				Host.Click("PrivatePack");
				Host.Click("PrivatePack");
				Assert.True(app.WaitFor(() => Markers().Length == 1));
				Host.Run(1);
				Assert.Single(Markers());
				Assert.Equal(-1.4f, Markers()[0].transform.position.y, 2);
			}
		}
	}

	/// <summary>
	/// With OBDEMEX_TANGO set to nofloor, placing must show a Text reading "Couldn't find depth"
	/// and leave no marker.
	/// </summary>
	[Fact]
	public void WithoutAFloorTheToastOffersToRetry()
	{
		using (App.Setting("OBDEMEX_TANGO", "nofloor"))
		{
			using (App app = Studio())
			{
				Host.Click("PrivatePack");
				Assert.True(app.WaitFor(() => Object.FindObjectsOfType<UnityEngine.UI.Text>().Any(t => t.text == "Couldn't find depth")));
				Assert.Empty(Markers());
			}
		}
	}
}

public class PoseTests
{
	/// <summary>
	/// Clicking Drummer builds an EvdeliaActor that is already playing, and its marker reports
	/// audio. Pause stops the playback. Mute sets muted and mutes every AudioSource under the
	/// marker, while the blob shadow stays enabled.
	/// </summary>
	[Fact]
	public void PosesBuildTheActorThatPlaysPausesAndMutes()
	{
		using (App app = new App())
		{
			app.Boot().Download("Drummer");
			Host.Click(app.Hologram("Drummer").gameObject);
			Assert.True(app.WaitFor(() => Object.FindObjectOfType<EVDELIA.EvdeliaActor>() != null));
			EVDELIA.EvdeliaActor actor = Object.FindObjectOfType<EVDELIA.EvdeliaActor>();
			Obdemex.Hologram.HologramMarker marker = actor.GetComponentInParent<Obdemex.Hologram.HologramMarker>();
			Assert.True(actor.evdeliaAsset.IsPlaying());
			Assert.True(marker.hasAudio);
			Host.Click("PauseButton");
			Assert.False(actor.evdeliaAsset.IsPlaying());
			Host.Click("MuteButton");
			Assert.True(marker.muted);
			Assert.True(actor.GetComponentInParent<Obdemex.Hologram.HologramMarker>().GetComponentsInChildren<AudioSource>().All(a => a.mute));
			Assert.True(marker.GetComponentInChildren<EVDELIA.ActorProjectorBlobShadow>().enabled);
		}
	}

	/// <summary>
	/// The first Drummer is paused, and half a second later a second one is placed, so two actors
	/// exist. Mute and then Clear remove the selected one. The buttons must then show the remaining
	/// paused, unmuted actor: play instead of pause, and mute instead of unmute.
	/// </summary>
	[Fact]
	public void ClearingThePlayingMutedSelectionShowsThePausedUnmutedRest()
	{
		using (App app = new App())
		{
			app.Boot().Download("Drummer");
			Host.Click(app.Hologram("Drummer").gameObject);
			Assert.True(app.WaitFor(() => Object.FindObjectsOfType<EVDELIA.EvdeliaActor>().Length == 1));
			Host.Click("PauseButton");
			Host.Run(0.5f);
			Host.Click(app.Hologram("Drummer").gameObject);
			Assert.True(app.WaitFor(() => Object.FindObjectsOfType<EVDELIA.EvdeliaActor>().Length == 2));
			Obdemex.Hologram.HologramSceneManager scene = Object.FindObjectOfType<Obdemex.Hologram.HologramSceneManager>();
			Host.Click("MuteButton");
			Host.Click("ClearButton");
			Assert.True(app.WaitFor(() => Object.FindObjectsOfType<EVDELIA.EvdeliaActor>().Length == 1));
			Assert.True(scene.playButton.isActive && !scene.pauseButton.isActive);
			Assert.True(scene.muteButton.isActive && !scene.unMuteButton.isActive);
		}
	}

	/// <summary>
	/// The wait accepts any mesh under a marker with at least eight vertices, the number of corners
	/// of a cube.
	/// </summary>
	[Fact]
	public void AnObjPoseLoadsItsMeshUnderTheMarker()
	{
		using (App app = new App())
		{
			app.Boot().Download("Cube");
			Host.Click(app.Hologram("Cube").gameObject);
			Assert.True(app.WaitFor(() => Object.FindObjectsOfType<MeshFilter>().Any(f => f.mesh != null && f.mesh.vertices.Length >= 8 && f.GetComponentInParent<Obdemex.Hologram.HologramMarker>() != null)));
		}
	}

	/// <summary>
	/// The first scene object is moved to x = 0.5, which must come out as local x = -0.5. Its
	/// quaternion (0.7071068, 0, 0, 0.7071068) is a 90 degree turn about X. A turn about the mirror
	/// axis is unchanged by the mirror, so the actor must stay within one degree of Euler(90, 0,
	/// 0).
	/// </summary>
	[Fact]
	public void ASceneObjectIsMirroredOnXWithItsRotation()
	{
		string served = Path.Combine(App.ServerData, "scenes", "drmBeat.json");
		string original = File.ReadAllText(served);
		Newtonsoft.Json.Linq.JObject scene = Newtonsoft.Json.Linq.JObject.Parse(original);
		scene["sceneObjects"][0]["transform"]["position"]["x"] = 0.5;
		scene["sceneObjects"][0]["transform"]["quaternion"] = Newtonsoft.Json.Linq.JObject.FromObject(new { x = 0.7071068, y = 0.0, z = 0.0, w = 0.7071068 });
		File.WriteAllText(served, scene.ToString());
		try
		{
			using (App app = new App())
			{
				app.Boot().Download("Drummer");
				Host.Click(app.Hologram("Drummer").gameObject);
				Assert.True(app.WaitFor(() => Object.FindObjectOfType<EVDELIA.EvdeliaActor>() != null));
				Transform actor = Object.FindObjectOfType<EVDELIA.EvdeliaActor>().transform;
				Assert.Equal(-0.5f, actor.localPosition.x, 3);
				Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0), actor.localRotation) < 1);
			}
		}
		finally { File.WriteAllText(served, original); }
	}
}

public class GestureTests
{
	/// <summary>
	/// The tap at (10, 10) misses the marker and must not select it. The tap at the projected point
	/// selects it. A pinch must raise scale and a two-finger move must raise floatingHeight. A drag
	/// from the marker's origin on screen must move it. After Clear, Unity's == reports the
	/// destroyed marker as null.
	/// </summary>
	[Fact]
	public void TapsSelectAndGesturesMoveScaleAndRaiseTheSelection()
	{
		using (App.Setting("OBDEMEX_TANGO", "1"))
		{
			using (App app = new App("bob@studio.example").Boot())
			{
				app.SignIn();
				Assert.True(app.WaitFor(() => app.Shows("PrivatePack")));
				Host.Click("PrivatePack");
				Assert.True(app.WaitFor(() => Object.FindObjectOfType<Obdemex.Hologram.HologramMarker>() != null));
				Obdemex.Hologram.HologramMarker marker = Object.FindObjectOfType<Obdemex.Hologram.HologramMarker>();
				// The tap aims at a point 0.2 above the marker's origin, projected to screen
				// pixels.
				Vector3 onMarker = Camera.main.WorldToScreenPoint(marker.transform.position + Vector3.up * 0.2f);
				Host.Tap(10, 10);
				Assert.False(marker.selected);
				Host.Run(0.5f);
				Host.Tap(onMarker.x, onMarker.y);
				Assert.True(marker.selected);
				float scale = marker.scale, height = marker.floatingHeight;
				Vector3 position = marker.transform.position;
				Host.Pinch(400);
				Assert.True(marker.scale > scale);
				Host.TwoFinger(400);
				Assert.True(marker.floatingHeight > height);
				onMarker = Camera.main.WorldToScreenPoint(marker.transform.position);
				Host.Drag(onMarker.x, onMarker.y, onMarker.x + 200, onMarker.y);
				Assert.NotEqual(position, marker.transform.position);
				Host.Click("ClearButton");
				Assert.True(app.WaitFor(() => marker == null));

				// A quick diagonal drag is no tap.
				TouchManager surface = Host.Find("TouchSurface").GetComponent<TouchManager>();
				int taps = 0;
				surface.onClicked.AddListener(p => taps++);
				// One event object is passed to down, drag and up. Its delta of 150 pixels on both
				// axes must keep onClicked from firing.
				PointerEventData e = new PointerEventData { position = new Vector2(300, 300), delta = new Vector2(150, -150) };
				surface.OnPointerDown(e);
				surface.OnDrag(e);
				surface.OnPointerUp(e);
				Assert.Equal(0, taps);
			}
		}
	}
}
