/*
 * Checks start-up behaviour: the MainThreadDispatcher hand-off, the boot path from splash to menu,
 * camera choice by device, NatCamPreview resets, remembered and skipped sign-in, the
 * domain-limited private pack and how the pack catalogue follows the server's data. Each test
 * holds an App in a using block so its teardown always runs. Boot starts the module chain, SignIn
 * completes the login, and Packs returns the menu's pack titles in their shown order.
 */
using System.IO;
using System.Threading;
using NatCamU;
using Obdemex.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class StartupTests
{
	[Fact]
	public void DispatcherRunsWorkFromOtherThreadsOnTheMainThreadInALaterFrame()
	{
		using (new App())
		{
			MainThreadDispatcher.Initialize();
			int main = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
			Thread worker = new Thread(() => MainThreadDispatcher.instance.Enqueue(() => ranOn = Thread.CurrentThread.ManagedThreadId));
			worker.Start();
			worker.Join();
			// After Join the worker has finished, yet ranOn is still 0, so the action was only
			// queued, not run on the worker.
			Assert.Equal(0, ranOn);
			Host.Step();
			Host.Step();
			// Two frames later it has run, on the test's main thread.
			Assert.Equal(main, ranOn);
		}
	}

	[Fact]
	public void StartUpGoesFromTheSplashThroughLoginToTheMenu()
	{
		using (App app = new App().Boot())
		{
			// The splash shows right after Boot, before any frame has run.
			Assert.True(app.Shows("Splash"));
			Assert.True(app.WaitFor(() => app.Shows("SignInButton") && !app.Shows("Splash")));
			Assert.NotNull(Object.FindObjectOfType<Obdemex.Camera.AndroidCamera>());
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2 && app.Shows("DrawerButton") && !app.Shows("LoginScreen")));
		}
	}

	[Fact]
	public void WithATangoDeviceTheTangoCameraIsLoadedAndReportsIn()
	{
		// The OBDEMEX_TANGO setting makes boot load the Tango camera in place of AndroidCamera.
		using (App.Setting("OBDEMEX_TANGO", "1"))
		{
			using (App app = new App().Boot())
			{
				Assert.True(app.WaitFor(() => app.Shows("SignInButton")));
				Assert.NotNull(Object.FindObjectOfType<Obdemex.Camera.TangoCameraManager>());
				Assert.Null(Object.FindObjectOfType<Obdemex.Camera.AndroidCamera>());
			}
		}
	}
}

public class CameraPreviewTests
{
	[Fact]
	public void ThePreviewResetsItsPanAndZoomEvenWhilePausedAndDrawsAgainWhenEnabledAgain()
	{
		using (App app = new App())
		{
			GameObject view = new GameObject("CameraView", typeof(RectTransform));
			((RectTransform)view.transform).sizeDelta = new Vector2(1080, 1920);
			view.AddComponent<Canvas>();
			Graphic graphic = view.AddComponent<RawImage>();
			// The view stays inactive while the preview is set up, so it comes up with these
			// settings already in place.
			view.SetActive(false);
			NatCamPreview preview = view.AddComponent<NatCamPreview>();
			preview.transformMode = TransformMode.GraphicTransform;
			preview.zoomMode = ZoomMode.ForceDigitalZoomOnly;
			preview.trackPanGestures = true;
			preview.panBehaviour = ScrollRect.MovementType.Unrestricted;
			view.SetActive(true);

			// Turning the preview off and on must give the graphic the NatCam view shader again.
			preview.enabled = false;
			preview.enabled = true;
			Assert.Equal("Hidden/NatCam/View2D", graphic.material.shader.name);

			preview.OnDrag(new PointerEventData { position = new Vector2(440, 960), delta = new Vector2(-100, 0) });
			preview.OnPointerUp(new PointerEventData());
			Host.Step();
			Assert.NotEqual(0f, graphic.material.GetVector("_PanFactor").x);
			// Reset brings the pan back to 0 after one frame.
			preview.Reset();
			Host.Step();
			Assert.Equal(0f, graphic.material.GetVector("_PanFactor").x);

			preview.zoomRatio = 2;
			// With time stopped, the tweened reset must still bring zoom back to 1; the finally
			// block restores timeScale for later tests.
			Time.timeScale = 0;
			try
			{
				preview.Reset(ResetMode.Tween);
				Assert.True(app.WaitFor(() => Mathf.Abs(preview.zoomRatio - 1) < 0.01f, 2));
			}
			finally { Time.timeScale = 1; }
		}
	}
}

public class SignInTests
{
	[Fact]
	public void TheSignedInUserIsRememberedAndSignedInSilentlyNextTime()
	{
		using (App app = new App("ann@example.com").Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			// The email is stored under "__USER_LOGGED_IN", so the second Boot signs in without
			// showing the login screen.
			Assert.Equal("ann@example.com", Preferences.GetString("__USER_LOGGED_IN"));
			app.Boot();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2 && !app.Shows("LoginScreen")));
		}
	}

	[Fact]
	public void OfflineAtStartTheSignInIsSkippedAndTheCachedPacksShow()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			Host.Online = false;
			app.Boot();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2 && !app.Shows("LoginScreen")));
			// Offline at boot, the skip flag is 1 and the cached packs still show.
			Assert.Equal(1, Preferences.GetInt("__NETWORK_ERROR_LOGIN_SKIPPED"));
		}
	}

	[Fact]
	public void ThePrivatePackStaysOnlyForTheStudioDomain()
	{
		using (App app = new App("bob@studio.example").Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			Assert.NotNull(GameObject.Find("HologramMenu/Canvas/Drawer/MainMenu/PrivatePack"));
		}
		// A second App with an address outside the studio domain must not get the private pack.
		using (App app = new App("ann@example.com").Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			Assert.Null(GameObject.Find("HologramMenu/Canvas/Drawer/MainMenu/PrivatePack"));
		}
	}
}

public class CatalogueTests
{
	[Fact]
	public void PacksAreListedByDescendingIdWithTheirTitles()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			// "Shapes" comes before "Dancers" because it has the higher id: dropping 2.json leaves
			// only "Dancers".
			Assert.Equal(new[] { "Shapes", "Dancers" }, app.Packs());
		}
	}

	[Fact]
	public void APackThatTheServerDropsDisappearsFromTheMenu()
	{
		string pack = Path.Combine(App.ServerData, "packs", "2.json"), kept = pack + ".dropped";
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2 && Directory.Exists(Path.Combine(ObdemexPaths.ASSET_PACK_DIR, "2"))));
			// The server's file is moved aside and always moved back in finally, so later tests
			// see the full server data.
			File.Move(pack, kept);
			try
			{
				app.Boot();
				Assert.True(app.WaitFor(() => app.Packs().Length == 1));
				Assert.Equal(new[] { "Dancers" }, app.Packs());
				// The dropped pack's cached file and folder are both removed.
				Assert.False(File.Exists(Path.Combine(ObdemexPaths.ASSET_PACK_DIR, "2.pack")) || Directory.Exists(Path.Combine(ObdemexPaths.ASSET_PACK_DIR, "2")));
			}
			finally { File.Move(kept, pack); }
		}
	}

	[Fact]
	public void ACachedPackWithoutHologramsShowsOnceAndTakesTheServersHolograms()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2 && File.Exists(Path.Combine(ObdemexPaths.ASSET_PACK_DIR, "1.pack"))));
			string cached = Path.Combine(ObdemexPaths.ASSET_PACK_DIR, "1.pack");
			Newtonsoft.Json.Linq.JObject pack = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(cached));
			// Cleared actionLists make the next boot take the holograms from the server.
			pack["actionLists"] = null;
			File.WriteAllText(cached, pack.ToString());
			app.Boot();
			Assert.True(app.WaitFor(() => app.Hologram("Drummer") != null && app.Hologram("Cube") != null));
			Host.Run(1);
			// One second later both packs are still listed exactly once.
			Assert.Equal(new[] { "Shapes", "Dancers" }, app.Packs());
		}
	}
}
