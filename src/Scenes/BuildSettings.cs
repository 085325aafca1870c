/*
 * Pairs each scene name with the static method that builds its contents and hands the pairs to
 * SceneManager in build order. Scene 0 is therefore Main, the bootstrapper the host starts with.
 * The module scenes named in Main's module table follow, then the start screens and mainscene_v2.
 * Register has to run before any scene is loaded by name or index.
 */
using UnityEngine.SceneManagement;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The build settings: every scene the code loads, in build order (scene 0 first).
	/// </summary>
	public static class BuildSettings
	{
		public static void Register()
		{
			// Main must stay first, since the host boots scene 0.
			SceneManager.AddToBuild("Main", Main.Build);
			SceneManager.AddToBuild("BackButton", Modules.BackButton);
			SceneManager.AddToBuild("Network", Modules.Network);
			SceneManager.AddToBuild("Camera", Modules.Camera);
			SceneManager.AddToBuild("CameraTango", Modules.CameraTango);
			SceneManager.AddToBuild("Login", Modules.Login);
			SceneManager.AddToBuild("HologramMenu", HologramMenu.Build);
			SceneManager.AddToBuild("HologramScene", Holograms.HologramScene);
			SceneManager.AddToBuild("Depth", Holograms.Depth);
			SceneManager.AddToBuild("DepthTango", Holograms.DepthTango);
			SceneManager.AddToBuild("MeshAsset", Holograms.MeshAsset);
			SceneManager.AddToBuild("Toast", Holograms.Toast);
			SceneManager.AddToBuild("Capture", CaptureGallery.Capture);
			SceneManager.AddToBuild("CaptureUtility", CaptureGallery.CaptureUtility);
			SceneManager.AddToBuild("Gallery", CaptureGallery.Gallery);
			SceneManager.AddToBuild("GalleryProvider", CaptureGallery.GalleryProvider);
			SceneManager.AddToBuild("HelpTips", Panels.HelpTips);
			SceneManager.AddToBuild("Settings", Panels.Settings);
			SceneManager.AddToBuild("firstscreen", StartScreens.FirstScreen);
			SceneManager.AddToBuild("onboardscreen", StartScreens.OnboardScreen);
			SceneManager.AddToBuild("mainscene_v2", MainSceneV2.Build);
		}
	}
}
