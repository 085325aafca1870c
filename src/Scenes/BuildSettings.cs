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
		}
	}
}
