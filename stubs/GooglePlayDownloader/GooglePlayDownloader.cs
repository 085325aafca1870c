// Stands in for the Google Play OBB downloader plugin's GooglePlayDownloader (expansion files).
using System.IO;
using UnityEngine;

/// <summary>
/// Expansion files live in "obb" under the device's data folder. FetchOBB stands for the Play
/// store download: it writes an empty main expansion file there at once.
/// </summary>
public static class GooglePlayDownloader
{
	private const string MAIN_OBB_NAME = "main.1.com.obdemex.obb";

	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// The expansion file folder, or null without storage.
	/// </summary>
	public static string GetExpansionFilePath()
	{
		if (string.IsNullOrEmpty(Application.persistentDataPath))
		{
			return null;
		}
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	/// <summary>
	/// The main expansion file's path, or null while it is not there.
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return FindOBB(expansionFilePath, "main.");
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return FindOBB(expansionFilePath, "patch.");
	}

	public static void FetchOBB()
	{
		string folder = GetExpansionFilePath();
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, MAIN_OBB_NAME), new byte[0]);
	}

	private static string FindOBB(string expansionFilePath, string prefix)
	{
		if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
		{
			return null;
		}
		foreach (string file in Directory.GetFiles(expansionFilePath, prefix + "*.obb"))
		{
			return file;
		}
		return null;
	}
}
