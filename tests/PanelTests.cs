/*
 * Drives the app headlessly to check the panel stack, back-button handling, panel and slide
 * animations, toast placement, orientation, logout and offline request handling. Each test holds
 * an App in a using block so its teardown runs even when an assertion throws, advances frames and
 * input through Host, and reads results from the scene hierarchy or from captured console output.
 * Open judges a panel by its CanvasGroupAnimator flag, not by its GameObject's active state.
 * Printed swaps Console.Out for the length of one action and always puts the previous writer back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using AndroidDevice;
using Obdemex.Android;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.General;
using Obdemex.Network;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PanelTests
{
	static bool Open(string panel) { return Host.Find(panel).GetComponent<CanvasGroupAnimator>().isActive; }

	/// <summary>
	/// Returns only what the action wrote; the finally block restores the earlier writer even when
	/// the action throws, so later output still reaches the real console.
	/// </summary>
	static string Printed(Action action)
	{
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	[Fact]
	public void PanelsOpenByTheirButtonsAndEachBackClosesTheTopOneUntilTheAppGoesToTheBackground()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			// The settings button is only clicked once the signed-in UI shows it, since WaitFor
			// polls frames until the condition holds.
			Assert.True(app.WaitFor(() => app.Shows("SettingsButton")));
			Host.Click("SettingsButton");
			Assert.Equal("1.0", Host.Find("VersionInfo").GetComponent<Text>().text);
			// The expected text is only a prefix ending inside the JSON versionInfo value, so the
			// fields that follow it may change without failing the test; the email's @ must arrive
			// escaped as %40.
			Assert.Contains("[OpenURL] http://feedback.example/obdemex/feedback?version=1.0&name=ann&email=ann%40example.com&versionInfo=%7B%22obdemex_versionNumber%22:1,", Printed(() => Host.Click("SendFeedbackButton")));
			Host.Click("CloseSettingsButton");
			Assert.False(Open("SettingsPanel"));

			// Opening drawer, help and settings in that order leaves settings on top, so the loop
			// below expects them back in reverse.
			Host.Click("DrawerButton");
			Host.Click("HelpButton");
			Host.Click("SettingsButton");
			foreach (string panel in new[] { "SettingsPanel", "HelpTipsPanel", "Drawer" })
			{
				Assert.True(Open(panel));
				// Each Escape must close exactly the panel just checked and nothing beneath it.
				Host.Key(KeyCode.Escape);
				Assert.False(Open(panel));
			}
			Assert.False(Host.Paused);
			// With no panel left on the stack, Escape stops closing things and sends the app to
			// the background instead.
			Host.Key(KeyCode.Escape);
			Assert.True(Host.Paused);
		}
	}

	[Fact]
	public void ClearingTakesMatchingTagsFromTheTopOnlyAndBackClearsTheTopTagWholly()
	{
		using (new App())
		{
			// This App is not booted, so a BackButtonManager is placed on a bare GameObject to
			// give Escape presses a component to reach.
			new GameObject().AddComponent<BackButtonManager>();
			List<string> ran = new List<string>();
			BackButtonManager.AddToBackStack("Gallery.Open", () => ran.Add("gallery"));
			BackButtonManager.AddToBackStack("Drawer.Open", () => ran.Add("drawer 1"));
			BackButtonManager.AddToBackStack("Drawer.Open", () => ran.Add("drawer 2"));
			BackButtonManager.AddToBackStack("Gallery.Select", () => ran.Add("selection"));
			// Stack from bottom: Gallery.Open, Drawer.Open, Drawer.Open, Gallery.Select; clearing
			// "Gallery" removes only Gallery.Select from the top and stops at the first Drawer
			// entry, without running its callback.
			BackButtonManager.ClearFromBackStack("Gallery");
			Host.Key(KeyCode.Escape);
			Host.Key(KeyCode.Escape);
			// The first Escape runs "drawer 2" and drops both Drawer.Open entries, so "drawer 1"
			// never runs; the second runs "gallery".
			Assert.Equal(new[] { "drawer 2", "gallery" }, ran);
			Assert.False(Host.Paused);
			Host.Key(KeyCode.Escape);
			Assert.True(Host.Paused);
		}
	}

	[Fact]
	public void TheShrinkingEntriesEndAndASlideCutShortByDeactivatingGoesOnWithTheNext()
	{
		using (App app = new App())
		{
			foreach (CanvasGroupAnimator.AnimationEnter enter in new[] { CanvasGroupAnimator.AnimationEnter.SHRINK_FADE_IN, CanvasGroupAnimator.AnimationEnter.SHRINK_FADE_IN_2X })
			{
				CanvasGroupAnimator panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<CanvasGroupAnimator>();
				panel.enterAnimation = enter;
				// Hiding at once, then showing with animation, makes the panel play its whole
				// shrink-fade entry from the hidden state.
				panel.SetActiveNow(false);
				panel.SetActive(true);
				// Both entry styles must stop animating within the limit and end fully opaque at
				// unit scale.
				Assert.True(app.WaitFor(() => !panel.isAnimating, 3));
				Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);
				Assert.Equal(Vector3.one, panel.transform.localScale);
			}

			RectTransformSlideAnimator slide = new GameObject("Slide", typeof(RectTransform)).AddComponent<RectTransformSlideAnimator>();
			slide.positions = new List<Vector2> { Vector2.zero, new Vector2(0, 300) };
			// One step lets the slide animator start before it is asked to move.
			Host.Step();
			slide.SlideToPosition(1);
			Host.Step();
			// Deactivating mid-slide cuts the running slide short; the second SlideToPosition must
			// still carry the rect to (0, 300).
			slide.gameObject.SetActive(false);
			slide.gameObject.SetActive(true);
			slide.SlideToPosition(1);
			Assert.True(app.WaitFor(() => ((RectTransform)slide.transform).anchoredPosition == new Vector2(0, 300), 3));
		}
	}

	[Fact]
	public void ToastsStackUpFromABaseThatFollowsOrientationDrawerAndGallery()
	{
		using (new App())
		{
			// RotationObserver and NotificationManager let orientation changes and drawer or
			// gallery notifications reach the toast layout.
			new GameObject().AddComponent<NotificationManager>().gameObject.AddComponent<RotationObserver>();
			SceneManager.LoadScene("Toast", LoadSceneMode.Additive);
			ToastManager manager = UnityEngine.Object.FindObjectOfType<ToastManager>();
			Host.Step();
			int clicked = 0;
			foreach (string title in new[] { "1", "2", "3" })
				manager.DisplayToast(title, "UNDO", () => { }, () => clicked++);
			// Runs 0.8 seconds so the toasts settle, then returns their y offsets ordered by title
			// text, so index 0 is toast "1".
			Func<float[]> offsets = () =>
			{
				Host.Run(0.8f);
				return UnityEngine.Object.FindObjectsOfType<Toast>().OrderBy(t => t.GetComponentInChildren<Text>().text).Select(t => ((RectTransform)t.transform).anchoredPosition.y).ToArray();
			};
			// Portrait base is 160 and each later toast sits 50 above the one before: 160, 210,
			// 260.
			Assert.Equal(new[] { 160f, 210f, 260f }, offsets());
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			// Landscape lowers the base to 40; an open drawer adds 100 (140); an open gallery
			// brings it back to 160.
			Assert.Equal(new[] { 40f, 90f, 140f }, offsets());
			NotificationManager.Invoke(Obdemex.Hologram.HologramMenuManager.DRAWER_OPENED);
			Assert.Equal(new[] { 140f, 190f, 240f }, offsets());
			NotificationManager.Invoke(Obdemex.Gallery.GalleryManager.GALLERY_OPENED);
			Assert.Equal(new[] { 160f, 210f, 260f }, offsets());

			// Committing calls the fourth DisplayToast argument once per pending toast, so three
			// toasts give 3.
			manager.CommitAllToasts();
			Assert.Equal(3, clicked);
		}
	}
}

public class OrientationTests
{
	[Fact]
	public void AfterSignInTheScreenFollowsTheDeviceWithCameraAndLayoutExceptWhileRecording()
	{
		using (App app = new App().Boot())
		{
			Host.Rotate(DeviceOrientation.LandscapeRight);
			Assert.True(app.WaitFor(() => app.Shows("SignInButton")));
			// Before sign-in the screen stays portrait even though the device is turned to
			// landscape.
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Shows("LandscapeTips") && app.Shows("SettingsButton")));
			// Landscape after sign-in: field of view 37.5 and a camera texture 1920 wide; portrait
			// later gives 65 and 1080.
			Assert.Equal(37.5f, UnityEngine.Camera.main.fieldOfView);
			Assert.Equal(1920, Host.Find("CameraView").GetComponent<RawImage>().texture.width);

			Host.Click("StartRecordingButton");
			// While recording, turning the device back does not change the layout, and the help
			// and settings buttons stay hidden.
			Host.Rotate(DeviceOrientation.Portrait);
			Host.Run(0.5f);
			Assert.True(app.Shows("LandscapeTips"));
			Assert.False(app.Shows("HelpButton") || app.Shows("SettingsButton"));
			Host.Click("PauseRecordingButton");
			// Pausing the recording applies the orientation that was held back.
			Assert.True(app.WaitFor(() => app.Shows("PortraitTips") && app.Shows("HelpButton")));
			Assert.Equal(65f, UnityEngine.Camera.main.fieldOfView);
			Assert.Equal(1080, Host.Find("CameraView").GetComponent<RawImage>().texture.width);
		}
	}
}

public class SignOutTests
{
	[Fact]
	public void LogoutStartsTheAppAgainAtTheLoginScreenWithNoModuleOfTheOldRun()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Shows("SettingsButton")));
			Host.Click("SettingsButton");
			Host.Click("LogoutButton");
			// Logout must remove Settings and land on the sign-in button with no splash showing.
			Assert.True(app.WaitFor(() => UnityEngine.Object.FindObjectOfType<Settings>() == null && app.Shows("SignInButton") && !app.Shows("Splash")));
			Host.Run(2);
			Assert.Equal("", Preferences.GetString(Preferences.USER_LOGGED_IN));
			// Two seconds later the stored login is empty and only these four modules remain,
			// compared in ordinal name order.
			Assert.Equal(new[] { "AndroidCamera", "AndroidLoginManager", "AndroidNetworkManager", "BackButtonManager" }, UnityEngine.Object.FindObjectsOfType<IModule>().Select(m => m.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
		}
	}
}

public class OfflineTests
{
	[Fact]
	public void OfflineTheRequestWaitsWithOneToastAndOnlineTheSignInAndPackListComeBack()
	{
		using (App app = new App().Boot())
		{
			app.SignIn();
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			// Deleting the cached packs makes the next boot depend on the network for its pack
			// list.
			foreach (string pack in Directory.GetFiles(ObdemexPaths.ASSET_PACK_DIR, "*.pack")) File.Delete(pack);
			Host.Online = false;
			app.Boot();
			Assert.True(app.WaitFor(() => app.Shows("Toast(Clone)")));
			Assert.Equal("No connection", Host.Find("Toast(Clone)/Title").GetComponent<Text>().text);
			// Dismissing the "No connection" toast must not bring it back while still offline,
			// checked one second later.
			Host.Click("ActionButton");
			Assert.True(app.WaitFor(() => !app.Shows("Toast(Clone)")));
			Host.Run(1);
			Assert.False(app.Shows("Toast(Clone)"));
			Assert.Empty(app.Packs());

			// Going online makes the waiting request replay, restoring both packs and the
			// signed-in email.
			MiscUtilities.SetOnline(true);
			Assert.True(app.WaitFor(() => app.Packs().Length == 2));
			Assert.Equal("ann@example.com", EVDELIA.Android.GoogleSignin.GetEmail());
		}
	}

	[Fact]
	public void FailedRequestsQueueByUrlAndReplayOnceOnlineButA404IsAnsweredAndNeverQueued()
	{
		using (App app = new App().Boot())
		{
			Assert.True(app.WaitFor(() => app.Shows("SignInButton")));
			NetworkManager network = UnityEngine.Object.FindObjectOfType<NetworkManager>();
			List<string> answers = new List<string>();
			// A 404 reaches the callback with its error at once and is not kept for replay.
			network.MakeRequest(ObdemexPaths.SINGLE_SCENE_API + "none", w => answers.Add("none " + w.error));
			Assert.True(app.WaitFor(() => answers.Count == 1));

			Host.Online = false;
			// Offline requests are kept by URL, so the second "balSpin" replaces the first: only
			// "spin again" and "bow" arrive after going online.
			Action<string, string> request = (key, name) => network.MakeRequest(ObdemexPaths.SINGLE_SCENE_API + key, w => { if (string.IsNullOrEmpty(w.error)) answers.Add(name); });
			request("balSpin", "spin first");
			request("balSpin", "spin again");
			request("balBow", "bow");
			MiscUtilities.SetOnline(true);
			Assert.True(app.WaitFor(() => answers.Count == 3));
			// The two extra seconds check that nothing replays a second time.
			Host.Run(2);
			Assert.Equal(new[] { "bow", "none 404 Not Found", "spin again" }, answers.OrderBy(a => a, StringComparer.Ordinal));
		}
	}

	[Fact]
	public void TheQueryStringIsSplitAfterTheFirstQuestionMarkWithoutDecoding()
	{
		// Only text after the first '?' is parsed; the repeated id_token joins as "a%2Bb,c" with
		// the escape left as is.
		NameValueCollection query = NetworkManager.ParseQueryString("http://obdemex.example/p?id_token=a%2Bb&flag&x=1=2&id_token=c");
		Assert.Equal("a%2Bb,c", query.Get("id_token"));
		// A key with no '=' and a pair with more than one '=' both give an empty value; a string
		// with no '?' is parsed whole.
		Assert.Equal("", query.Get("flag"));
		Assert.Equal("", query.Get("x"));
		Assert.Equal("v", NetworkManager.ParseQueryString("k=v").Get("k"));
	}
}
