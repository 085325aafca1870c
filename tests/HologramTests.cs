using System.IO;
using System.Linq;
using Obdemex.Network;
using UnityEngine;
using Xunit;

public class HologramFileTests
{
	static string Scenes { get { return ObdemexPaths.SCENE_DIR; } }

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
}
