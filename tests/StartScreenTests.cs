/*
 * Checks the first-screen flow: automatic sign-in outcomes, the permission dialog, onboarding with
 * its unpacking of the bundled hologram files and progress slider, the pack JSON round trip and
 * the swiping onboarding pages. Tests either boot the whole module chain or enter "firstscreen"
 * directly through AtFirstScreen, which starts the MainThreadDispatcher and makes sure
 * "mainscene_v2" can be loaded. Bundled and Unpacked name the source and destination of the same
 * drmBeat file, so a copy can be compared byte for byte. SignedInBefore runs the login activity
 * with no-op callbacks so that the next automatic sign-in finds a previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVDELIA;
using EVDELIA.Android;
using Newtonsoft.Json;
using Obdemex.Core;
using Obdemex.Login;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartScreenTests
{
	/// <summary>
	/// "mainscene_v2" comes with its own scene file; until it is in the build an empty scene stands
	/// in for it, so that its load can be seen.
	/// </summary>
	static void MainSceneInBuild()
	{
		// The probe keeps allowSceneActivation false, so a scene already in the build is loaded
		// but never activated; an ArgumentException means the scene is absent.
		try { SceneManager.LoadSceneAsync("mainscene_v2", LoadSceneMode.Additive).allowSceneActivation = false; }
		catch (ArgumentException) { SceneManager.AddToBuild("mainscene_v2", () => { }); }
	}

	/// <summary>The first screen on a running player, as the module chain leaves it: with the dispatcher.</summary>
	static App AtFirstScreen(App app)
	{
		MainThreadDispatcher.Initialize();
		MainSceneInBuild();
		SceneManager.LoadScene("firstscreen");
		return app;
	}

	static void SignedInBefore() { GoogleSignin.LaunchLoginActivity(() => { }, () => { }, () => { }); }
	static bool In(string scene) { return SceneManager.GetActiveScene().name == scene; }
	static string Bundled(string name) { return Path.Combine(Host.ProjectFolder, "src", "StreamingAssets", "scenes", "drmBeat", name); }
	static string Unpacked(string name) { return Path.Combine(ObdemexPaths.SCENE_DIR, "drmBeat", name); }

	[Fact]
	public void AnInvalidSignInInTheModuleChainLandsOnTheFirstScreenWhichFetchesTheExpansionFileAndGoesToOnboarding()
	{
		using (App app = new App(online: false).Boot())
		{
			// Offline at boot, the sign-in is skipped, the skip flag is set to 1 and the
			// NetworkManager shows.
			Assert.True(app.WaitFor(() => PlayerPrefs.GetInt(Preferences.NETWORK_ERROR_LOGIN_SKIPPED) == 1 && app.Shows("NetworkManager")));
			AndroidDevice.MiscUtilities.SetOnline(true);
			// Once online, the dialog answered yes leads through the first screen to onboarding,
			// and an expansion file path can be resolved.
			Assert.True(app.WaitFor(() => AndroidDialog.Answer(true)));
			Assert.True(app.WaitFor(() => app.Shows("FirstScreen")));
			Assert.True(app.WaitFor(() => app.Shows("OnboardScreen")));
			Assert.NotNull(GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath()));
		}
	}

	[Theory]
	[InlineData(true, true, "mainscene_v2", 0)]
	[InlineData(false, true, "onboardscreen", 0)]
	[InlineData(true, false, "mainscene_v2", 1)]
	public void TheAutomaticSignInGoesOnByItsOutcome(bool signedInBefore, bool online, string next, int skipped)
	{
		using (App app = new App(online: online))
		{
			if (signedInBefore) SignedInBefore();
			AtFirstScreen(app);
			// Rows: signed in before and online goes to the main scene with no skip; never signed
			// in goes to onboarding; signed in before but offline goes to the main scene with the
			// skip flag at 1.
			Assert.True(app.WaitFor(() => In(next)));
			Assert.Equal(skipped, PlayerPrefs.GetInt(ObdemexConsts.NETWORK_ERROR_LOGIN_SKIP_KEY));
			// The first-login mark shows the onboarding pages, once.
			Assert.Equal(next == "onboardscreen", app.WaitFor(() => app.Shows("OnboardingPages"), 1));
			// Whichever path is taken, the first-login mark ends at 0.
			Assert.Equal(0, PlayerPrefs.GetInt(ObdemexConsts.IS_FIRST_LOGIN_KEY));
		}
	}

	[Fact]
	public void WithPermissionsDeniedTheDialogOpensTheSettingsAndRestartsOrExits()
	{
		// The "denied" setting makes the first screen raise the permission dialog.
		using (App.Setting("OBDEMEX_PERMISSIONS", "denied"))
		{
			using (App app = AtFirstScreen(new App()))
			{
				StringWriter output = new StringWriter();
				TextWriter console = Console.Out;
				Console.SetOut(output);
				try { Assert.True(app.WaitFor(() => AndroidDialog.Answer(false))); }
				finally { Console.SetOut(console); }
				// Answering no prints a quit and leaves the app on the first screen.
				Assert.Contains("[Application] Quit", output.ToString());
				Assert.True(In("firstscreen"));

				SceneManager.LoadScene("firstscreen");
				// After reloading, answering yes leads to the scene named "Main".
				Assert.True(app.WaitFor(() => AndroidDialog.Answer(true)));
				Assert.True(In("Main"));
			}
		}
	}

	[Fact]
	public void OnboardingUnpacksTheBundledHologramThenSignsInAndSkipsIntoTheMainScene()
	{
		using (App app = AtFirstScreen(new App()))
		{
			Assert.True(app.WaitFor(() => app.Shows("OnboardScreen")));
			EvdeliaRender render = UnityEngine.Object.FindObjectOfType<EvdeliaRender>();
			// Rendering stays off until the bundled files are copied and the copied flag is set.
			Assert.False(render.enabled);
			Assert.True(app.WaitFor(() => PlayerPrefs.GetInt(ObdemexConsts.IS_CACHE_FILE_COPIED_KEY) == 1 && render.enabled));
			Assert.Equal("hvranim_firstscreen", GameObject.Find("Main Camera").GetComponent<Animator>().currentState);
			foreach (string name in new[] { "drmBeat.hvrs", "beat.wav" })
				Assert.Equal(File.ReadAllBytes(Bundled(name)), File.ReadAllBytes(Unpacked(name)));

			bool signedIn = false;
			// The listener is registered before the click so that the success notification cannot
			// be missed.
			NotificationManager.Register(LoginManager.ON_LOGIN_SUCCEEDED, () => signedIn = true);
			Host.Click("ButtonSignin");
			Assert.True(app.WaitFor(() => signedIn));
			Assert.Equal("Welcome, ann!", GameObject.Find("WelcomeText").GetComponent<Text>().text);
			// Skipping moves on to the main scene after the welcome text is shown.
			Host.Click("ButtonSkip");
			Assert.True(app.WaitFor(() => In("mainscene_v2")));
		}
	}

	[Fact]
	public void TheUnpackProgressCountsCopiedFilesAgainstTheManifestTotalAndRunsOnlyUntilItIsDone()
	{
		using (App app = new App())
		{
			MainThreadDispatcher.Initialize();
			SceneManager.LoadScene("onboardscreen");
			Host.Step();
			Slider slider = GameObject.Find("ButtonSignin").GetComponentInChildren<Slider>(true);
			List<float> shown = new List<float>();
			Assert.True(app.WaitFor(() =>
			{
				// Records a value only while the slider is visible and only when it differs from
				// the last one recorded; the wait ends when the slider hides.
				if (slider.gameObject.activeInHierarchy && (shown.Count == 0 || shown[shown.Count - 1] != slider.value)) shown.Add(slider.value);
				return !slider.gameObject.activeInHierarchy;
			}));
			// 0 of the manifest's 2 files shows the 0.1 floor, then 1 of 2 while the last is fetched
			// (frames that the copy thread may outrun).
			Assert.Subset(new HashSet<float> { 0.1f, 0.5f }, new HashSet<float>(shown));
			foreach (string name in new[] { "drmBeat.hvrs", "beat.wav" })
				Assert.True(File.Exists(Unpacked(name)));
			Assert.Equal(1, PlayerPrefs.GetInt(ObdemexConsts.IS_CACHE_FILE_COPIED_KEY));
			// After unpacking, both files exist, the flag is 1 and the sign-in button is enabled.
			Assert.True(GameObject.Find("ButtonSignin").GetComponent<Button>().enabled);

			// With the flag set, a reload does not copy again: the deleted file stays missing and
			// the slider stays hidden.
			File.Delete(Unpacked("beat.wav"));
			SceneManager.LoadScene("onboardscreen");
			Host.Run(1);
			Assert.False(File.Exists(Unpacked("beat.wav")));
			Assert.False(GameObject.Find("ButtonSignin").transform.Find("UnpackSlider").gameObject.activeSelf);
		}
	}

	[Fact]
	public void AFileThatCouldNotBeUnpackedIsUnpackedOnTheNextLaunch()
	{
		using (App app = new App())
		{
			MainThreadDispatcher.Initialize();
			// The bundled file cannot be read while it is held open.
			using (new FileStream(Bundled("beat.wav"), FileMode.Open, FileAccess.Read, FileShare.None))
			{
				SceneManager.LoadScene("onboardscreen");
				Host.Step();
				// The held file makes the copy fail, yet the sign-in button is still enabled.
				Assert.True(app.WaitFor(() => GameObject.Find("ButtonSignin").GetComponent<Button>().enabled));
			}
			Assert.False(File.Exists(Unpacked("beat.wav")));
			// The failure must leave the copied flag unset; otherwise this reload would skip the
			// copy as in the previous test.
			SceneManager.LoadScene("onboardscreen");
			Assert.True(app.WaitFor(() => PlayerPrefs.GetInt(ObdemexConsts.IS_CACHE_FILE_COPIED_KEY) == 1 && File.Exists(Unpacked("beat.wav"))));
			Assert.Equal(File.ReadAllBytes(Bundled("beat.wav")), File.ReadAllBytes(Unpacked("beat.wav")));
		}
	}

	[Fact]
	public void ABundledPackIsReadWithItsSceneComponentsAndWrittenBackTheSameWay()
	{
		using (new App())
		{
			string json = Resources.LoadAll<TextAsset>(ObdemexPaths.PACKAGE_MANIFEST_FOLDER)[0].text;
			ObdemexAssetPack pack = JsonConvert.DeserializeObject<ObdemexAssetPack>(json);
			// The pack is serialized and read back, and both objects must list the same scene
			// files in the same order.
			ObdemexAssetPack again = JsonConvert.DeserializeObject<ObdemexAssetPack>(JsonConvert.SerializeObject(pack));
			foreach (ObdemexAssetPack p in new[] { pack, again })
				Assert.Equal(new[] { "drmBeat.hvrs", "beat.wav" }, p.actionLists[0].scenes[0].GetFiles().ConvertAll(f => f.name));
		}
	}

	[Fact]
	public void TheOnboardingPagesSwipeAPageAtATime()
	{
		using (App app = AtFirstScreen(new App()))
		{
			Assert.True(app.WaitFor(() => app.Shows("OnboardingPages")));
			SwipeScrollController pages = UnityEngine.Object.FindObjectOfType<SwipeScrollController>();
			Assert.False(app.Shows("Page3"));
			// The drags as the EventSystem sends them.
			pages.OnBeginDrag(new PointerEventData());
			// Ten drags of -60 move 600 pixels left; on release the pages snap one page over, to
			// -1080.
			for (int i = 0; i < 10; i++)
			{
				pages.OnDrag(new PointerEventData { delta = new Vector2(-60, 0) });
				Host.Step();
			}
			pages.OnEndDrag(new PointerEventData());
			Assert.True(app.WaitFor(() => !pages.isAnimating));
			Assert.Equal(-1080, pages.GetComponent<RectTransform>().anchoredPosition.x);
			// At page 0 "Page3" is hidden, at page 1 it shows, and at page 2 "Page1" is hidden.
			Assert.True(app.Shows("Page3"));

			// A page hidden when the pages were turned off shows again when snapped to.
			pages.SnapTo(2);
			Assert.True(app.WaitFor(() => !app.Shows("Page1")));
			// Switching the pages off and on must not stop a later snap from showing "Page1"
			// again.
			pages.gameObject.SetActive(false);
			pages.gameObject.SetActive(true);
			pages.SnapTo(0);
			Assert.True(app.WaitFor(() => app.Shows("Page1")));
		}
	}
}
