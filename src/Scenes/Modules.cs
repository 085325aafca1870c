/*
 * Builds the small module scenes, each a root object carrying one module component and the objects
 * its fields point at. Network makes the file-group downloader, Camera and CameraTango share
 * CameraView for the camera and its on-screen render target, and Login builds the sign-in screen.
 * Buttons and progress events are wired with persistent listeners.
 */
using Obdemex.Camera;
using Obdemex.Login;
using Obdemex.Network;
using Tango;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The small module scenes: each holds its module and what the module's fields name.
	/// </summary>
	internal static class Modules
	{
		public static void BackButton()
		{
			SceneKit.Go<Obdemex.Android.BackButtonManager>("BackButtonManager", null);
		}

		public static void Network()
		{
			AndroidNetworkManager network = SceneKit.Go<AndroidNetworkManager>("NetworkManager", null);
			AndroidFileGroupDownloader downloader = SceneKit.Prefab(SceneKit.UI<AndroidFileGroupDownloader>("FileGroupDownloader", null));
			// A click on the downloader itself calls its ToggleDownloadState.
			downloader.gameObject.AddComponent<Button>().onClick.AddPersistentListener(downloader, "ToggleDownloadState");
			downloader.progressBar = SceneKit.UI<Image>("ProgressBar", downloader.transform);
			// Progress events write straight into the bar's fillAmount and the Progress label's
			// text.
			downloader.onProgressUpdate.AddPersistentListener(downloader.progressBar, "fillAmount");
			downloader.onProgressStringUpdate.AddPersistentListener(SceneKit.Label("Progress", downloader.transform, ""), "text");
			// Saved inactive: a hologram button shows it once its files are added and one is missing.
			downloader.gameObject.SetActive(false);
			network.fileGroupDownloader = downloader;
		}

		static void CameraView(CameraManager manager)
		{
			UnityEngine.Camera camera = SceneKit.Go<UnityEngine.Camera>("MainCamera", manager.transform);
			// The MainCamera tag lets Camera.main find this camera.
			camera.tag = "MainCamera";
			camera.gameObject.AddComponent<AudioListener>();
			// The portrait value of CameraManager.UpdateFOV, as the start-up portrait notice comes first.
			camera.fieldOfView = 65;
			manager.camera = camera;
			manager.renderTextureTarget = SceneKit.UI<RawImage>("CameraView", SceneKit.Go<Canvas>("CameraCanvas", manager.transform).transform);
		}

		public static void Camera()
		{
			CameraView(SceneKit.Go<AndroidCamera>("Camera", null));
		}

		public static void CameraTango()
		{
			TangoCameraManager manager = SceneKit.Go<TangoCameraManager>("Camera", null);
			// TangoApplication sits on the same object as the Tango camera manager and is added
			// before CameraView builds the camera beneath it.
			manager.gameObject.AddComponent<TangoApplication>();
			CameraView(manager);
		}

		public static void Login()
		{
			AndroidLoginManager login = SceneKit.Go<AndroidLoginManager>("Login", null);
			GameObject screen = SceneKit.UI("LoginScreen", SceneKit.Go<Canvas>("LoginCanvas", login.transform).transform);
			SceneKit.Label("Title", screen.transform, "Sign in to see your holograms");
			// The sign-in button calls login.Login; its text is a child label.
			SceneKit.Label("Label", SceneKit.Button("SignInButton", screen.transform, login, "Login").transform, "Sign in with Google");
			login.loginScreen = screen;
		}
	}
}
