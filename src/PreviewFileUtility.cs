using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVDELIA.Android;

/// <summary>
/// The old gallery's list of captured photos and videos, newest first. It lists the public folder
/// that the old capture (EVDELIA.Android.CaptureUtility) saves into. A file hidden while its delete
/// can still be undone stays out of the list, even across reloads.
/// </summary>
public static class PreviewFileUtility
{
	/// <summary>
	/// The default publicStorageFolder of EVDELIA.Android.CaptureUtility.
	/// </summary>
	private const string CAPTURES_FOLDER = "garroto Tango Videos";

	private static readonly string[] MEDIA_EXTENSIONS = new string[] { ".png", ".jpg", ".jpeg", ".mp4" };

	private static List<string> _files = new List<string>();
	private static List<string> _hidden = new List<string>();

	/// <summary>
	/// Lists the folder again. Returns true when it holds a file that the previous list did not.
	/// </summary>
	public static bool ReloadAllMediaFiles()
	{
		List<string> previousFiles = _files;
		string folder = AndroidFileUtils.GetExternalPublicDirectory() + "/" + CAPTURES_FOLDER;

		if (Directory.Exists(folder))
		{
			_files = Directory.GetFiles(folder)
				.Where(file => MEDIA_EXTENSIONS.Any(extension => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
				.Where(file => !_hidden.Contains(file))
				.OrderByDescending(file => File.GetLastWriteTimeUtc(file))
				.ToList();
		}
		else
		{
			_files = new List<string>();
		}

		return _files.Any(file => !previousFiles.Contains(file));
	}

	public static int GetFilesLength()
	{
		return _files.Count;
	}

	/// <summary>
	/// Returns null when the index is outside the list.
	/// </summary>
	public static string GetFile(int index)
	{
		if (index < 0 || index >= _files.Count)
		{
			return null;
		}
		return _files[index];
	}

	public static bool IsFileVideo(string path)
	{
		return path != null && path.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase);
	}

	public static void HideFileInList(string path)
	{
		if (!_hidden.Contains(path))
		{
			_hidden.Add(path);
		}
		_files.Remove(path);
	}

	/// <summary>
	/// Puts a hidden file back at the index it had.
	/// </summary>
	public static void ShowFileInList(int index, string path)
	{
		_hidden.Remove(path);
		if (!_files.Contains(path))
		{
			_files.Insert(Math.Max(0, Math.Min(index, _files.Count)), path);
		}
	}

	/// <summary>
	/// Tells the system gallery that the file was added, changed or deleted.
	/// </summary>
	public static void NotifyGalleryAboutFile(string path)
	{
		Obdemex.Gallery.AndroidGalleryWatcher.NotifyGalleryAboutFile(path);
	}
}
