using Obdemex.General;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The help tips and settings module scenes: each module with its button, which the module shows
	/// at start and hides while recording, and its panel, which the button opens and the panel's
	/// close button or the back button closes.
	/// </summary>
	internal static class Panels
	{
		/// <summary>
		/// HelpTips: the help button logs its click and opens the overlay. The overlay's tips point at
		/// the controls, which lie differently in portrait and landscape, so a RotationListener
		/// switches between the two sets.
		/// </summary>
		public static void HelpTips()
		{
			// Qualified: this method's name hides the type.
			Obdemex.General.HelpTips help = SceneKit.Go<Obdemex.General.HelpTips>("HelpTips", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", help.transform).transform;

			CanvasGroupAnimator button = SceneKit.UI<CanvasGroupAnimator>("HelpButton", canvas);
			button.isActive = false;
			Button click = button.gameObject.AddComponent<Button>();
			click.onClick.AddPersistentListener(help, "OnHelpButtonClicked");
			click.onClick.AddPersistentListener(help, "OpenHelp");
			help.helpTipsButton = button;

			CanvasGroupAnimator ui = SceneKit.UI<CanvasGroupAnimator>("HelpTipsPanel", canvas);
			ui.isActive = false;
			SceneKit.Button("CloseHelpButton", ui.transform, help, "CloseHelp");
			help.helpTipsUI = ui;

			GameObject portrait = SceneKit.UI("PortraitTips", ui.transform);
			GameObject landscape = SceneKit.UI("LandscapeTips", ui.transform);
			RotationListener rotation = ui.gameObject.AddComponent<RotationListener>();
			rotation.onPortrait.AddPersistentListener(portrait, "SetActive", true);
			rotation.onPortrait.AddPersistentListener(landscape, "SetActive", false);
			rotation.onLandscape.AddPersistentListener(portrait, "SetActive", false);
			rotation.onLandscape.AddPersistentListener(landscape, "SetActive", true);
		}

		/// <summary>
		/// Settings: the settings button opens the panel, which shows the version and offers feedback
		/// and logout.
		/// </summary>
		public static void Settings()
		{
			Obdemex.General.Settings settings = SceneKit.Go<Obdemex.General.Settings>("Settings", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", settings.transform).transform;

			CanvasGroupAnimator button = SceneKit.UI<CanvasGroupAnimator>("SettingsButton", canvas);
			button.isActive = false;
			button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(settings, "OpenSettings");
			settings.settingsButton = button;

			CanvasGroupAnimator ui = SceneKit.UI<CanvasGroupAnimator>("SettingsPanel", canvas);
			ui.isActive = false;
			settings.versionInfo = SceneKit.Label("VersionInfo", ui.transform, "");
			SceneKit.Button("SendFeedbackButton", ui.transform, settings, "SendFeedback");
			SceneKit.Button("LogoutButton", ui.transform, settings, "Logout");
			SceneKit.Button("CloseSettingsButton", ui.transform, settings, "CloseSettings");
			settings.settingsUI = ui;
		}
	}
}
