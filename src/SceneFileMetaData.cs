/*
 * Describes one file of a scene as listed by the server (etag, last_modified, name, size, url)
 * plus its local absolute and relative paths. UpdateLocalPath derives both paths from a
 * SceneDescriptor, and VerifyExists compares the downloaded file's length with size. Equality uses
 * only the five server fields, so local paths never affect how Merge compares file lists.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Obdemex.Core;

public class SceneFileMetaData : JsonCustomizedDeserializer<SceneFileMetaData>, JsonCustomizedSerializer {

	public string etag {
		get;
		set;
	}

	public string last_modified {
		get;
		set;
	}

	public string name {
		get;
		set;
	}

	public long size {
		get;
		set;
	}

	public string url {
		get;
		set;
	}

	public string localPath {
		get;
		set;
	}

	public string localRelPath {
		get;
		set;
	}

	/// <summary>
	/// The name is checked before either path is assigned, so a rejected name leaves the old paths
	/// unchanged. For key "abc" and name "clip.wav" the results are ".../abc/clip.wav" and
	/// "SCENE_REL_DIR/abc/clip.wav".
	/// </summary>
	public void UpdateLocalPath(SceneDescriptor scene) {
		EnsureNameWithin(scene.assetDirectory);
		localPath = scene.assetDirectory + "/" + name;
		localRelPath = scene.assetRelDirectory + "/" + name;
	}

	private void EnsureNameWithin(string directory) {
		// Trailing separators are trimmed so the prefix test below matches exactly one separator.
		// A null name is treated as empty, which resolves to the folder itself and passes. A name
		// such as "../x.png" lands in the parent folder and throws.
		string baseDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		string fullPath = Path.GetFullPath(Path.Combine(baseDir, name ?? string.Empty));
		if (fullPath != baseDir && !fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.Ordinal)) {
			throw new ArgumentException("File name '" + name + "' resolves outside the scene directory.");
		}
	}

	public void EnsureURLIsEncoded() {
		// Escapes only when unescaping changes nothing, so "a b" becomes "a%20b" while "a%20b" is
		// left as is, avoiding double encoding.
		if (Uri.UnescapeDataString(url) == url) {
			url = Uri.EscapeUriString(url);
		}
	}

	/// <summary>
	/// Returns true only when the file exists and its length equals size. For example, size 1000
	/// with a 900-byte file gives false.
	/// </summary>
	public bool VerifyExists() {
		FileInfo file = new FileInfo(this.localPath);
		if (file.Exists) {
			file.Refresh();
			long fileSize = this.size;
			long localSize = file.Length;
			long sizeDifference = fileSize - localSize;
			if (sizeDifference == 0) {
				return true;
			} else {
				return false;
			}
		}

		return false;
	}

	public override int GetHashCode() {
		// Built from the same fields as Equals, so equal objects always hash alike.
		return (etag + last_modified + name + size + url).GetHashCode();
	}

	public override bool Equals(object obj) {
		SceneFileMetaData other = obj as SceneFileMetaData;

		if (other == null) {
			return false;
		}
		return other.etag == this.etag && other.last_modified == this.last_modified && other.name == this.name && other.size == this.size && other.url == this.url;
	}


	#region serialization
	protected override bool ParseJsonObject(string name, JsonReader reader) {
		return false;
	}

	protected override bool ParseJsonArray(string name, JsonReader reader) {
		return false;
	}

	protected override bool ParseJsonProperty(string name, JsonReader reader) {
		bool ret = true;
		switch (name) {
		case "etag":
			etag = reader.Value.ToString();
			break;
		case "last_modified":
			last_modified = reader.Value.ToString();
			break;
		case "name":
			this.name = reader.Value.ToString();
			break;
		case "size":
			size = long.Parse(reader.Value.ToString());
			break;
		case "url":
			url = reader.Value.ToString();
			break;
		case "localPath":
			localPath = reader.Value.ToString();
			break;
		case "localRelPath":
			localRelPath = reader.Value.ToString();
			break;

		default:
			reader.Skip();
			ret = false;
			break;
		}
		return ret;
	}

	/// <summary>
	/// Null strings are omitted, and size is always written.
	/// </summary>
	public string ToJson(JsonWriter writer) {
		writer.WriteStartObject();
		if (etag != null) {
			writer.WritePropertyName("etag");
			writer.WriteValue(etag);
		}
		if (last_modified != null) {
			writer.WritePropertyName("last_modified");
			writer.WriteValue(last_modified);
		}
		if (name != null) {
			writer.WritePropertyName("name");
			writer.WriteValue(name);
		}
		writer.WritePropertyName("size");
		writer.WriteValue(size);
		if (url != null) {
			writer.WritePropertyName("url");
			writer.WriteValue(url);
		}
		if (localPath != null) {
			writer.WritePropertyName("localPath");
			writer.WriteValue(localPath);
		}
		if (localRelPath != null) {
			writer.WritePropertyName("localRelPath");
			writer.WriteValue(localRelPath);
		}

		writer.WriteEndObject();
		return writer.ToString();
	}

	#endregion
}
