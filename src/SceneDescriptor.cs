/*
 * Holds one scene's metadata, thumbnail entries and object list, and turns it into a Unity
 * GameObject hierarchy. Descriptors are cached in a static map by key and are read from or written
 * to "<key>.scene" JSON files in the scene directory. Each file component names a
 * SceneFileMetaData whose paths are resolved under "<scene dir>/<key>" by UpdateLocalPath before
 * it is loaded or listed. Merge compares the file lists of two versions of the same scene to
 * decide whether the result is flagged isNew. The static constructor must run before any path
 * getter, because the getters format the templates it builds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using Obdemex.Core;
using Obdemex.General;
using Obdemex.Core.Modules;
using UnityEngine;

public class SceneDescriptor : JsonCustomizedDeserializer<SceneDescriptor>, JsonCustomizedSerializer {
	/// <summary>
	/// Key into both thumbnail maps, and the base name of the local thumbnail image, giving
	/// "&lt;key&gt;/default.png".
	/// </summary>
	private static readonly string THUMBNAIL_TYPE = "default";

	public string key = string.Empty;
	public string name = string.Empty;
	public int views;
	public long durationMS;
	public int sceneVersion;
	public long downloadSizeBytes;
	public long id;
	public bool isNew = false;
	/// <summary>
	/// Maps thumbnail type to URL. It is filled only by ParseJsonObject and is not written by
	/// ToJson, so a saved and reloaded scene has no thumbnail entries.
	/// </summary>
	public Dictionary<string, string> thumbnail = new Dictionary<string, string>();
	public Dictionary<string, bool> thumbnailLocal = new Dictionary<string, bool>();
	public string description = string.Empty;
	public List<SceneObject> sceneObjects = new List<SceneObject>();
	public static int count = 0;
	/// <summary>
	/// Cached texture shared by every GetThumbnailTexture call, so callers receive the same
	/// instance that later loads are written into.
	/// </summary>
	private Texture2D thumbnailTexture;

	public SceneDescriptor() {
	}

	#region static members
	/// <summary>
	/// Cache filled by GetSceneDescriptor. Repeated lookups of one key return the same object, and
	/// the shown code never removes entries.
	/// </summary>
	private static Dictionary<string, SceneDescriptor> sceneDescriptors = new Dictionary<string, SceneDescriptor>();

	internal static string sceneDescriptorDirectory = string.Empty;

	/// <summary>
	/// Creates the scene directory if needed and builds templates where {0} is the key. For key
	/// "abc" they give SCENE_DIR/abc, SCENE_DIR/abc/abc.hvrs, SCENE_DIR/abc/default.png and
	/// SCENE_REL_DIR/abc.
	/// </summary>
	static SceneDescriptor() {
		sceneDescriptorDirectory = ObdemexPaths.SCENE_DIR;
		if (!Directory.Exists(sceneDescriptorDirectory)) {
			Directory.CreateDirectory(sceneDescriptorDirectory);
		}

		_assetDirectory = sceneDescriptorDirectory + "/{0}";
		_assetEvdeliaFile = _assetDirectory + "/{0}.hvrs";
		_assetThumbnailFile = _assetDirectory + "/" + THUMBNAIL_TYPE + ".png";
		_assetRelDirectory = ObdemexPaths.SCENE_REL_DIR + "/{0}";
	}

	static readonly string _assetDirectory;
	static readonly string _assetEvdeliaFile;
	static readonly string _assetThumbnailFile;
	static readonly string _assetRelDirectory;

	/// <summary>
	/// Reading this property creates the folder on disk as a side effect, so every path getter and
	/// UpdateLocalPath also create it.
	/// </summary>
	internal string assetDirectory {
		get {
			var assetDir = string.Format(_assetDirectory, key);
			if (!Directory.Exists(assetDir)) {
				Directory.CreateDirectory(assetDir);
			}

			return assetDir;
		}
	}

	internal string assetEvdeliaFile {
		get {
			if (!Directory.Exists(assetDirectory)) {
				Directory.CreateDirectory(assetDirectory);
			}
			return string.Format(_assetEvdeliaFile, key);
		}
	}

	internal string thumbnailFile {
		get {
			if (!Directory.Exists(assetDirectory)) {
				Directory.CreateDirectory(assetDirectory);
			}
			return string.Format(_assetThumbnailFile, key);
		}
	}


	/// <summary>
	/// Relative form used for localRelPath. Unlike the other getters it touches no disk.
	/// </summary>
	internal string assetRelDirectory {
		get {
			return string.Format(_assetRelDirectory, key);
		}
	}

	/// <summary>
	/// Reads false when the map is null or has no "default" entry. The setter recreates a null map
	/// before storing the flag.
	/// </summary>
	public bool isThumbnailDownloaded {
		get {
			bool output = false;

			if (thumbnailLocal != null) {
				thumbnailLocal.TryGetValue(THUMBNAIL_TYPE, out output);
			}

			return output;
		}
		set {
			if (thumbnailLocal == null) {
				thumbnailLocal = new Dictionary<string, bool>();
			}

			thumbnailLocal[THUMBNAIL_TYPE] = value;
		}
	}

	#region instance methods

	/// <summary>
	/// Builds a root named after description, optionally parented to parent, with one active child
	/// per SceneObject. Children take local transforms relative to root. Components are handled by
	/// type string, and unknown types add nothing.
	/// </summary>
	public GameObject BuildScene(GameObject parent = null) {
		GameObject root = new GameObject();
		root.name = description;
		if (parent != null) {
			root.transform.SetParent(parent.transform);
		}


		foreach (SceneObject so in sceneObjects) {
			GameObject sceneObject = new GameObject();
			sceneObject.transform.parent = root.transform;

			// Negating position x and quaternion y and z mirrors the object across the YZ plane.
			// For example, position (1,2,3) becomes (-1,2,3) and rotation (0.1,0.2,0.3,0.9)
			// becomes (0.1,-0.2,-0.3,0.9).
			Vector3 position = new Vector3();
			position.x = (float)so.transform.position.x * -1;
			position.y = (float)so.transform.position.y;
			position.z = (float)so.transform.position.z;

			Quaternion quaternion = new Quaternion();
			quaternion.x = (float)so.transform.quaternion.x;
			quaternion.y = (float)so.transform.quaternion.y * -1;
			quaternion.z = (float)so.transform.quaternion.z * -1;
			quaternion.w = (float)so.transform.quaternion.w;

			Vector3 scale = new Vector3();
			scale.x = (float)so.transform.scale.x;
			scale.y = (float)so.transform.scale.y;
			scale.z = (float)so.transform.scale.z;

			sceneObject.transform.localPosition = position;
			sceneObject.transform.localRotation = quaternion;
			sceneObject.transform.localScale = scale;
			sceneObject.SetActive(true);

			foreach (SceneComponent sc in so.components) {
				switch (sc.type) {
				case "evdelia":
					EvdeliaComponent evdeliaComp = (EvdeliaComponent) sc;
					// localPath is only valid after UpdateLocalPath. It throws ArgumentException
					// if the file name resolves outside this scene's folder.
					evdeliaComp.evdeliaFile.UpdateLocalPath(this);
					EVDELIA.EvdeliaAsset evdeliaAsset = new EVDELIA.EvdeliaAsset(evdeliaComp.evdeliaFile.localPath);
					evdeliaAsset.SetLooping(true);
					// The asset starts playing or paused according to ARSceneManager.playing at
					// build time. Later changes to that flag are not applied here.
					if (ARSceneManager.playing) {
						evdeliaAsset.Play();
					} else {
						evdeliaAsset.Pause();
					}

					// actorComp.gameObject is sceneObject itself, so the scene object is renamed
					// "SceneActor" and also receives the collider below. Each actor gets a fresh
					// random dataGuid.
					EVDELIA.EvdeliaActor actorComp = sceneObject.AddComponent<EVDELIA.EvdeliaActor>();
					actorComp.SetAsset(evdeliaAsset);
					actorComp.dataGuid = System.Guid.NewGuid().ToString();
					actorComp.gameObject.name = "SceneActor";
					actorComp.actorRenderMethod = EVDELIA.EvdeliaActor.eRenderMethod.standard;
					actorComp.assetRenderMethod = EVDELIA.EvdeliaAsset.eRenderMethod.pointSprite;

					EvdeliaActorCollider actorCollider = actorComp.gameObject.AddComponent<EvdeliaActorCollider>();
					actorCollider.boxCollider = actorComp.gameObject.AddComponent<BoxCollider>();
					actorCollider.actor = actorComp;

					SceneFileMetaData audioFile = evdeliaComp.audioFile;
					if (audioFile != null) {
						audioFile.UpdateLocalPath(this);
						AudioSource sceneAudio = sceneObject.AddComponent<AudioSource>();

						EVDELIA.EvdeliaActorAudioSourceSync syncActorToAudio = sceneObject.AddComponent<EVDELIA.EvdeliaActorAudioSourceSync>();
						// Blocks the calling thread until the file load completes, so audioClip is
						// available before the sync component is wired to actor and source.
						WWW www = new WWW("file://" + audioFile.localPath);
						while (!www.isDone) {
						}
						sceneAudio.clip = www.audioClip;
						syncActorToAudio.actor = actorComp;
						syncActorToAudio.audioSource = sceneAudio;
						syncActorToAudio.enabled = true;
						if (ARSceneManager.playing) {
							sceneAudio.Play();
						} else {
							sceneAudio.Pause();
						}

					}

					break;
				case "obj":
					ObjComponent objComp = (ObjComponent) sc;
					// Every file gets its localPath resolved, but only paths ending in ".obj" get
					// a child object at identity local transform to load into.
					SceneFileMetaData[] objFiles = objComp.allFiles;
					if (objFiles != null) {
						foreach (SceneFileMetaData objFile in objFiles) {
							objFile.UpdateLocalPath(this);
							if (objFile.localPath.EndsWith(".obj")) {
								objFile.UpdateLocalPath(this);
								GameObject objObject = new GameObject();
								objObject.transform.SetParent(sceneObject.transform);
								objObject.transform.localPosition = Vector3.zero;
								objObject.transform.localEulerAngles = Vector3.zero;
								objObject.transform.localScale = Vector3.one;
								// The delegate captures this iteration's path and objObject. The
								// mesh is loaded into objObject whenever ModuleManager invokes the
								// callback.
								string filenameClone = objFile.localPath;
								ModuleManager.instance.GetModule<MeshAssetManager>(delegate(MeshAssetManager meshAssetManager) {
									meshAssetManager.LoadObj(filenameClone, objObject);
								});
							}
						}
					}

					break;
				case "audio":
					SceneFileMetaData audioFileMetaData = ((AudioComponent) sc).audioFile;
					if (audioFileMetaData != null) {
						audioFileMetaData.UpdateLocalPath(this);
						AudioSource sceneAudio = sceneObject.AddComponent<AudioSource>();
						WWW www = new WWW("file://" + audioFileMetaData.localPath);
						while (!www.isDone) {
						}
						sceneAudio.clip = www.audioClip;
						// A standalone audio component loops. The audio attached to an actor is
						// not set to loop here; it is handed to EvdeliaActorAudioSourceSync.
						sceneAudio.loop = true;
						if (ARSceneManager.playing) {
							sceneAudio.Play();
						} else {
							sceneAudio.Pause();
						}
					}

					break;
				default:
					break;
				}
			}
		}

		return root;
	}

	public Texture2D GetThumbnailTexture() {
		return GetThumbnailTexture(false);
	}

	/// <summary>
	/// With no file and no cached texture, a 2x2 placeholder is cached. A cached texture is
	/// returned unless forceNew is set and the file exists. Otherwise the PNG bytes are loaded into
	/// the cached texture, replacing its contents in place.
	/// </summary>
	public Texture2D GetThumbnailTexture(bool forceNew) {
		bool fileExists = File.Exists(thumbnailFile);
		if (!fileExists && thumbnailTexture == null) {
			thumbnailTexture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
		}
		if (thumbnailTexture != null && (!forceNew || !fileExists)) {
			return thumbnailTexture;
		}
		byte[] data = File.ReadAllBytes(thumbnailFile);
		if (thumbnailTexture == null) {
			thumbnailTexture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
		}
		thumbnailTexture.LoadImage(data);
		return thumbnailTexture;
	}

	/// <summary>
	/// Flattens components across all scene objects in order and resolves each file's local paths.
	/// The list can therefore throw ArgumentException, and it creates the asset folder.
	/// </summary>
	public List<SceneFileMetaData> GetFiles() {
		List<SceneFileMetaData> output = new List<SceneFileMetaData>();

		List<SceneComponent> comps = sceneObjects.SelectMany(x => x.components).ToList();

		foreach (SceneComponent comp in comps) {
			switch (comp.type) {
			case "evdelia":
				SceneFileMetaData evdeliaFile = ((EvdeliaComponent) comp).evdeliaFile;
				evdeliaFile.UpdateLocalPath(this);
				output.Add(evdeliaFile);
				SceneFileMetaData audioFile = ((EvdeliaComponent) comp).audioFile;
				if (audioFile != null) {
					audioFile.UpdateLocalPath(this);
					output.Add(audioFile);
				}
				break;
			case "obj":
				SceneFileMetaData[] objFiles = ((ObjComponent) comp).allFiles;
				if (objFiles != null) {
					foreach (SceneFileMetaData objFile in objFiles) {
						objFile.UpdateLocalPath(this);
						output.Add(objFile);
					}
				}
				break;
			case "audio":
				SceneFileMetaData audioFileMetaData = ((AudioComponent) comp).audioFile;
				if (audioFileMetaData != null) {
					audioFileMetaData.UpdateLocalPath(this);
					output.Add(audioFileMetaData);
				}
				break;
			default:
				break;
			}
		}

		return output;
	}

	public static String GetThumbnailType() {
		return THUMBNAIL_TYPE;
	}

	/// <summary>
	/// Returns null when the scene has no "default" thumbnail URL.
	/// </summary>
	public String GetThumbnailURL() {
		if (thumbnail.ContainsKey(THUMBNAIL_TYPE)) {
			return thumbnail[THUMBNAIL_TYPE];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Merges only when newObject has the same key and a strictly higher sceneVersion. Otherwise
	/// isNew is cleared and nothing is copied. The original instance is returned, so cached
	/// references stay valid.
	/// </summary>
	public static SceneDescriptor Merge(SceneDescriptor originalObject, SceneDescriptor newObject) {
		if (newObject.sceneVersion > originalObject.sceneVersion && newObject.key == originalObject.key) {
			bool filesChanged = false;
			// File lists are taken before GeneralUtilities.Merge runs, so the comparison sees the
			// original's files.
			List<SceneFileMetaData> originalfiles = originalObject.GetFiles();
			List<SceneFileMetaData> newFiles = newObject.GetFiles();

			// Files match by etag, last_modified, name, size and url. For example, version 3 with
			// files A and B merged with version 4 holding A and a changed B sets isNew to true,
			// while identical lists set it to false.
			if (originalfiles.Count != newFiles.Count) {
				filesChanged = true;
			} else {
				foreach (SceneFileMetaData file in originalfiles) {
					if (!newFiles.Contains(file)) {
						filesChanged = true;
						break;
					}
				}
			}

			GeneralUtilities.Merge(originalObject, newObject);
			originalObject.isNew = filesChanged;
		} else {
			originalObject.isNew = false;
		}
		return originalObject;
	}

	/// <summary>
	/// On a cache miss the saved file is tried first. If none exists, an empty descriptor with this
	/// key is cached and flagged isNew; it is not written to disk here.
	/// </summary>
	public static SceneDescriptor GetSceneDescriptor(string key) {
		if (!sceneDescriptors.ContainsKey(key)) {
			SceneDescriptor savedDescriptor = LoadScene(key);
			if (savedDescriptor == null) {
				var sceneDescriptor = new SceneDescriptor();
				sceneDescriptor.key = key;
				sceneDescriptor.isNew = true;
				sceneDescriptors.Add(key, sceneDescriptor);
			} else {
				savedDescriptor.isNew = false;
				sceneDescriptors.Add(key, savedDescriptor);
			}
		}

		return sceneDescriptors[key];
	}

	#region private methods
	/// <summary>
	/// Returns null when the directory was never set. Directory.GetFiles uses the key as a search
	/// pattern, and the EndsWith test keeps only names ending exactly in "&lt;key&gt;.scene". The
	/// isNew value read from JSON is always overwritten with false.
	/// </summary>
	public static SceneDescriptor LoadScene(string sceneKey) {
		if (sceneDescriptorDirectory == string.Empty) {
			return null;
		}

		string[] sceneFiles = Directory.GetFiles(
											sceneDescriptorDirectory,
											sceneKey + ".scene");

		foreach (var sceneFile in sceneFiles) {

			if (File.Exists(sceneFile) && sceneFile.EndsWith(sceneKey + ".scene")) {

				string sceneData = File.ReadAllText(sceneFile);

				SceneDescriptor retVal = new SceneDescriptor().FromJson(new JsonTextReader(new StringReader(sceneData)));
				retVal.isNew = false;

				return retVal;
			}
		}

		return null;
	}

	/// <summary>
	/// The file is written with isNew false, and the in-memory flag is restored afterwards. An
	/// existing "&lt;key&gt;.scene" file is overwritten.
	/// </summary>
	public static void SaveScene(SceneDescriptor sceneDescriptor) {
		bool isNew = sceneDescriptor.isNew;
		sceneDescriptor.isNew = false;

		string toJsonFile = sceneDescriptorDirectory + "/" + sceneDescriptor.key + ".scene";
		System.IO.StringWriter sw = new System.IO.StringWriter();
		sceneDescriptor.ToJson(new JsonTextWriter(sw));
		string jsonString = sw.ToString();
		File.WriteAllText(toJsonFile, jsonString);
		sceneDescriptor.isNew = isNew;
	}
	#endregion
	#endregion
	#endregion
	#region serialization

	/// <summary>
	/// Null strings are omitted, while the numbers and isNew are always written. Callers take the
	/// JSON text from the underlying TextWriter, as SaveScene does.
	/// </summary>
	public string ToJson(JsonWriter writer) {
		writer.WriteStartObject();
		if (name != null) {
			writer.WritePropertyName("name");
			writer.WriteValue(name);
		}
		if (key != null) {
			writer.WritePropertyName("key");
			writer.WriteValue(key);
		}
		writer.WritePropertyName("views");
		writer.WriteValue(views);
		writer.WritePropertyName("durationMS");
		writer.WriteValue(durationMS);
		writer.WritePropertyName("sceneVersion");
		writer.WriteValue(sceneVersion);
		writer.WritePropertyName("downloadSizeBytes");
		writer.WriteValue(downloadSizeBytes);
		writer.WritePropertyName("id");
		writer.WriteValue(id);
		writer.WritePropertyName("isNew");
		writer.WriteValue(isNew);
		if (description != null) {
			writer.WritePropertyName("description");
			writer.WriteValue(description);
		}

		if (sceneObjects != null) {
			writer.WritePropertyName("sceneObjects");
			writer.WriteStartArray();
			foreach (SceneObject item in sceneObjects) {
				item.ToJson(writer);
			}
			writer.WriteEndArray();
		}
		writer.WriteEndObject();
		return writer.ToString();
	}

	/// <summary>
	/// Replaces any existing list and relies on each SceneObject.FromJson call to advance the
	/// reader until the array's EndArray. Other arrays are skipped and reported as not handled.
	/// </summary>
	protected override bool ParseJsonArray(string name, JsonReader reader) {
		bool ret = true;
		switch (name) {
		case "sceneObjects":
			sceneObjects = new List<SceneObject>();
			while (reader.TokenType != JsonToken.EndArray) {
				SceneObject item = new SceneObject().FromJson(reader);
				if (item != null) {
					this.sceneObjects.Add(item);
				}
			}
			break;
		default:
			reader.Skip();
			ret = false;
			break;
		}
		return ret;
	}

	/// <summary>
	/// Within "thumbnail", each property name is remembered and the following string value is
	/// stored under it. Values that are not strings are ignored, and existing keys are overwritten.
	/// Other object names return false without moving the reader.
	/// </summary>
	protected override bool ParseJsonObject(string name, JsonReader reader) {
		bool ret = false;

		switch (name) {
		case "thumbnail":
			reader.Read();
			if (reader.TokenType == JsonToken.StartObject) {
				string lastKey = null;
				while (reader.Read()) {
					if (reader.TokenType == JsonToken.PropertyName) {
						lastKey = reader.Value.ToString();
					} else if (reader.TokenType == JsonToken.EndObject) {
						break;
					}
					if (reader.TokenType == JsonToken.String && lastKey != null) {
						this.thumbnail[lastKey] = reader.Value.ToString();
					}
				}
			}
			ret = true;
			break;
		}
		return ret;
	}

	/// <summary>
	/// Numbers are parsed from the token's text, so a non-integer value such as "1.5" for views
	/// makes int.Parse throw. Unknown properties are skipped and report false.
	/// </summary>
	protected override bool ParseJsonProperty(string name, JsonReader reader) {
		bool ret = true;
		switch (name) {
		case "name":
			this.name = reader.Value.ToString();
			break;
		case "key":
			key = reader.Value.ToString();
			break;
		case "views":
			views = int.Parse(reader.Value.ToString());
			break;
		case "durationMS":
			durationMS = long.Parse(reader.Value.ToString());
			break;
		case "sceneVersion":
			sceneVersion = int.Parse(reader.Value.ToString());
			break;
		case "downloadSizeBytes":
			downloadSizeBytes = long.Parse(reader.Value.ToString());
			break;
		case "id":
			id = long.Parse(reader.Value.ToString());
			break;
		case "isNew":
			isNew = bool.Parse(reader.Value.ToString());
			break;
		case "description":
			description = reader.Value.ToString();
			break;
		default:
			reader.Skip();
			ret = false;
			break;
		}
		return ret;
	}
	#endregion
}
