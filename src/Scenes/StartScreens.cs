using EVDELIA;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The older start screens: "firstscreen" (permissions, expansion file, automatic sign-in) and
	/// "onboardscreen" (unpacking, the onboarding pages, sign-in or skip).
	/// </summary>
	internal static class StartScreens
	{
		public static void FirstScreen()
		{
			global::FirstScreen screen = SceneKit.Go<global::FirstScreen>("FirstScreen", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", null).transform;
			screen.logo = SceneKit.Label("Logo", canvas, "Obdemex").gameObject;
			// Shown instead of the logo while the expansion file is awaited.
			screen.progress = SceneKit.Label("Progress", canvas, "Getting the holograms ready").gameObject;
			screen.progress.SetActive(false);
		}

		/// <summary>
		/// Start finds the objects below by name. The onboarding pages show on a first login:
		/// UIManager's start runs OnboardingManager.PrepareOnboarding.
		/// </summary>
		public static void OnboardScreen()
		{
			global::OnboardScreen screen = SceneKit.Go<global::OnboardScreen>("OnboardScreen", null);
			// Its own notifications, so that ON_LOGIN_SUCCEEDED reaches no listener of the unloaded
			// scene 0 (its splash, its modules).
			screen.gameObject.AddComponent<Obdemex.Core.NotificationManager>();

			// The intro's animators, and the renderer that Start holds back until they play.
			GameObject camera = SceneKit.Go("Main Camera", null);
			camera.AddComponent<UnityEngine.Camera>().tag = "MainCamera";
			camera.AddComponent<Animator>();
			camera.AddComponent<EvdeliaRender>();
			SceneKit.Go<Animator>("WrestlerActor", null);

			Transform canvas = SceneKit.Go<Canvas>("UICanvas", null).transform;
			canvas.gameObject.AddComponent<Animator>();
			SceneKit.UI<Animator>("Logo", canvas);
			SceneKit.Label("WelcomeText", canvas, "");

			// The unpack slider is a child of the sign-in button, which is off until unpacking ends.
			Button signIn = SceneKit.Button("ButtonSignin", canvas, screen, "OnClickGoogleSingin");
			signIn.gameObject.AddComponent<Image>();
			SceneKit.Label("UnpackMessage", SceneKit.UI<Slider>("UnpackSlider", signIn.transform).transform, "Unpacking holograms");
			SceneKit.Button("ButtonSignout", canvas, screen, "OnClickGoogleSignout");
			SceneKit.Button("ButtonSkip", canvas, screen, "OnSkipLogin");

			// Pages one portrait screen width apart.
			SwipeScrollController pages = SceneKit.UI<SwipeScrollController>("OnboardingPages", canvas);
			pages.itemWidth = 1080;
			for (int i = 0; i < 3; i++)
			{
				SwipeScrollItem page = SceneKit.UI<SwipeScrollItem>("Page" + (i + 1), pages.transform);
				page.position = i;
				page.rectTransform.anchoredPosition = new Vector2(i * pages.itemWidth, 0);
				page.gameObject.AddComponent<CanvasGroup>();
			}
			pages.gameObject.SetActive(false);

			OnboardingManager onboarding = screen.gameObject.AddComponent<OnboardingManager>();
			onboarding.OnFirstLogin.AddPersistentListener(pages.gameObject, "SetActive", true);
			screen.gameObject.AddComponent<UIManager>().onStart.AddPersistentListener(onboarding, "PrepareOnboarding");
		}
	}
}
