/*
 * Builds scene 0 around one Bootstrapper object that carries notifications, analytics, the module
 * manager, rotation and LOD components, plus a separate splash canvas. The module table becomes
 * one ModuleDescription instance per row, added to the manager in table order. The Bootstrapper
 * component is added last, and its show and hide events drive the splash through persistent
 * listeners.
 */
using System;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.General;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// Scene 0: the bootstrapper with its splash, the module list, notifications and rotation.
	/// </summary>
	internal static class Main
	{
		/// <summary>
		/// Module scenes, first fit wins: Tango variants come before the plain Android ones.
		/// </summary>
		static readonly object[][] modules =
		{
			new object[] { "BackButton", typeof(Obdemex.Android.BackButtonManager), Platform.Android, (Platform)0 },
			new object[] { "Network", typeof(Obdemex.Network.AndroidNetworkManager), Platform.Android, (Platform)0 },
			new object[] { "CameraTango", typeof(Obdemex.Camera.TangoCameraManager), Platform.Android | Platform.Tango, (Platform)0 },
			new object[] { "Camera", typeof(Obdemex.Camera.AndroidCamera), Platform.Android, Platform.Tango },
			new object[] { "Login", typeof(Obdemex.Login.AndroidLoginManager), Platform.Android, (Platform)0 },
			new object[] { "HologramMenu", typeof(Obdemex.Hologram.HologramMenuManager), Platform.Android, (Platform)0 },
			new object[] { "HologramScene", typeof(Obdemex.Hologram.HologramSceneManager), Platform.Android, (Platform)0 },
			new object[] { "DepthTango", typeof(Obdemex.AR.TangoDepthSensor), Platform.Android | Platform.Tango, (Platform)0 },
			new object[] { "Depth", typeof(Obdemex.AR.AndroidDepthSensor), Platform.Android, Platform.Tango },
			new object[] { "MeshAsset", typeof(Obdemex.General.MeshAssetManager), Platform.Android, (Platform)0 },
			new object[] { "Toast", typeof(Obdemex.General.ToastManager), Platform.Android, (Platform)0 },
			new object[] { "Capture", typeof(Obdemex.Capture.CaptureManager), Platform.Android, (Platform)0 },
			new object[] { "CaptureUtility", typeof(Obdemex.Capture.AndroidCaptureUtility), Platform.Android, (Platform)0 },
			new object[] { "Gallery", typeof(Obdemex.Gallery.GalleryManager), Platform.Android, (Platform)0 },
			new object[] { "GalleryProvider", typeof(Obdemex.Gallery.AndroidGalleryProvider), Platform.Android, (Platform)0 },
			new object[] { "HelpTips", typeof(Obdemex.General.HelpTips), Platform.Android, (Platform)0 },
			new object[] { "Settings", typeof(Obdemex.General.Settings), Platform.Android, (Platform)0 },
		};

		public static void Build()
		{
			GameObject root = SceneKit.Go("Bootstrapper", null);
			root.AddComponent<NotificationManager>();
			root.AddComponent<GoogleAnalyticsV3>();
			ModuleManager moduleManager = root.AddComponent<ModuleManager>();
			moduleManager.availableModules = new System.Collections.Generic.List<ModuleDescription>();
			// Each row holds the scene name, the module type, the platform bits the device must
			// have and the bits it must not have; the scene names match those registered in
			// BuildSettings.
			foreach (object[] m in modules)
			{
				ModuleDescription d = ScriptableObject.CreateInstance<ModuleDescription>();
				d.scene = new SceneField();
				// The scene is named by setting the SceneField's m_SceneName field through
				// SceneKit.Set.
				SceneKit.Set(d.scene, "m_SceneName", m[0]);
				d.moduleType = new TypeReferences.ClassTypeReference((Type)m[1]);
				// On a Tango device CameraTango (needs Android and Tango) fits while Camera
				// (forbids Tango) does not; on plain Android only Camera fits, so exactly one of
				// the pair matches any device, and the same holds for DepthTango and Depth.
				d.platformBitsMustHave = (Platform)m[2];
				d.platformBitsMustNotHave = (Platform)m[3];
				moduleManager.availableModules.Add(d);
			}
			root.AddComponent<RotationObserver>();
			root.AddComponent<LODManager>();

			// The splash lives on its own root canvas, outside the Bootstrapper hierarchy.
			GameObject splash = SceneKit.UI("Splash", SceneKit.Go<Canvas>("SplashCanvas", null).transform);
			SceneKit.Label("Logo", splash.transform, "Obdemex");
			Bootstrapper bootstrapper = root.AddComponent<Bootstrapper>();
			// The bootstrapper's showSplashScreen and hideSplashScreen events call SetActive(true)
			// and SetActive(false) on the splash object, as persistent listeners like those set in
			// the Inspector.
			bootstrapper.showSplashScreen.AddPersistentListener(splash, "SetActive", true);
			bootstrapper.hideSplashScreen.AddPersistentListener(splash, "SetActive", false);
		}
	}
}
