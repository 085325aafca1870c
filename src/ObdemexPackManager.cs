/*
 * Keeps the asset pack menu in step with locally stored pack files and the server's pack list.
 * Start loads every .pack JSON from the pack directory, then requests the full list with the
 * sign-in ID token through ConnectivityManager. Each loaded pack, local or from the server, gets a
 * rebuilt menu button. It also gets a per-scene request that replaces the stored scene only when
 * the server version is higher. After a successful list download, packs missing from the server
 * have their files removed and their buttons destroyed. A failed download shows the retry toast
 * only if no list was ever fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using EVDELIA.Android;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

public class ObdemexPackManager : MonoBehaviour {

	/// <summary>
	/// Stored as 0 until the first successful pack list download sets it to 1.
	/// </summary>
	private static string FIRST_PACK_DOWNLOADED_KEY = "IS_FIRST_PACK_DOWNLOADED";


	/// <summary>
	/// Packs by id, filled from local files first and then from the server.
	/// </summary>
	private Dictionary<int, ObdemexAssetPack> assetPacks = new Dictionary<int, ObdemexAssetPack>();

	public AssetPackButton genericAssetPackButton;
	private string dataDirectory;

	public RectTransform assetPackMenu;

	private void Start () {
		if(!PlayerPrefs.HasKey(FIRST_PACK_DOWNLOADED_KEY)){
			PlayerPrefs.SetInt(FIRST_PACK_DOWNLOADED_KEY, 0);
		}

		print ("START");
		LoadAllAssetPacks();
		DownloadAllAssetPacks();
	}

	public void LoadAllAssetPacks(){
		print ("LoadAllAssetPacks");
		string assetPackDir = ObdemexPaths.ASSET_PACK_DIR;
		
		if (!Directory.Exists (assetPackDir)) {
			Directory.CreateDirectory (assetPackDir);
		}
		
		string[] packFiles = Directory.GetFiles (assetPackDir, "*.pack");
		
		foreach(string pack in packFiles){
			string packContents = File.ReadAllText(pack);
			
			ObdemexAssetPack obdemexAssetPack = JsonConvert.DeserializeObject<ObdemexAssetPack>(packContents);
			
			// A later file with the same id replaces the earlier entry, and a new button is built
			// either way.
			assetPacks[obdemexAssetPack.id] = obdemexAssetPack;
			LoadAssetPack(obdemexAssetPack);
		}
		print ("LoadAllAssetPacks 2");
	}

	public void DownloadAllAssetPacks(){
		print ("DownloadAllAssetPacks");

		string url = ObdemexPaths.ALL_PACKS_API;

		// Any "?name=value" or "&name=value" pair means the URL already has a query, so the token
		// is joined with "&" instead of "?". For example, ".../packs" gets "?id_token=" and
		// ".../packs?lang=en" gets "&id_token=".
		Regex UrlParameterRegex = new Regex("(\\?|\\&)([^=]+)\\=([^&]+)");
		MatchCollection matches = UrlParameterRegex.Matches(url);

		string token = GoogleSignin.GetIdToken ();
		
		if(matches.Count == 0)
		{
			url = url + "?id_token=" + token;
		}
		else
		{
			url = url + "&id_token=" + token;
		}

		ConnectivityManager.Request (url, _OnDownloadAllAssetPacks ());
		print ("DownloadAllAssetPacks 2");
	}
	
	private System.Action<WWW> _OnDownloadAllAssetPacks(){
		return delegate(WWW www) {
			if (string.IsNullOrEmpty (www.error)) {
				List<ObdemexAssetPack> serverAssetPacks = JsonConvert.DeserializeObject<List<ObdemexAssetPack>> (www.text);
				PlayerPrefs.SetInt (FIRST_PACK_DOWNLOADED_KEY, 1);
								
				www.Dispose ();
								
				List<int> ids = new List<int> ();

				foreach (ObdemexAssetPack obdemexAssetPack in serverAssetPacks) {
					if (!assetPacks.ContainsKey (obdemexAssetPack.id)) {
						LoadAssetPack (obdemexAssetPack);
						assetPacks.Add (obdemexAssetPack.id, obdemexAssetPack);
						obdemexAssetPack.Save ();
					} else {
						bool isThumbnailDownloaded = false;
						// For a known id the local isNew is kept, and isThumbnailDownloaded stays
						// true if either copy has it.
						bool isNew = assetPacks [obdemexAssetPack.id].isNew;

						isThumbnailDownloaded = assetPacks [obdemexAssetPack.id].isThumbnailDownloaded || obdemexAssetPack.isThumbnailDownloaded;
						
						// Merge gets the stored pack first and the server pack second. The flags
						// are then set on the server object, the button is rebuilt from the stored
						// entry, and the server object is saved.
						GeneralUtilities.Merge<ObdemexAssetPack> (assetPacks [obdemexAssetPack.id], obdemexAssetPack);
						obdemexAssetPack.isThumbnailDownloaded = isThumbnailDownloaded;
						obdemexAssetPack.isNew = isNew;
						
						LoadAssetPack (assetPacks [obdemexAssetPack.id]);
						obdemexAssetPack.Save ();
					}

					ids.Add (obdemexAssetPack.id);
				}
				
				// Any stored id absent from this response is treated as removed on the server.
				foreach (int id in assetPacks.Keys) {
					if (!ids.Contains (id)) {
						//remove pack
						try {
							// The file and directory deletes each swallow their own errors, so a
							// missing file does not stop the button being destroyed.
							string filePath = ObdemexPaths.ASSET_PACK_DIR + "/" + id + ".pack";
							File.Delete (filePath);
						} catch {
						}
						
						try {
							string dirPath = ObdemexPaths.ASSET_PACK_DIR + "/" + id;
							Directory.Delete (dirPath, true);
						} catch {
						}
						
						AssetPackButton oldAssetPackButton = AssetPackButton.GetAssetPackButton (id);
						if (oldAssetPackButton != null) {
							Destroy (oldAssetPackButton.gameObject);
						}
					}
				}
			} else if (PlayerPrefs.GetInt (FIRST_PACK_DOWNLOADED_KEY) == 0){
				ConnectivityManager.ShowRetryToast();
			}
		};
	}

	public void LoadAssetPack(ObdemexAssetPack obdemexAssetPack){
		foreach (ObdemexAsset asset in obdemexAssetPack.actionLists) {
			List<SceneDescriptor> descriptors = new List<SceneDescriptor> ();
			foreach (SceneDescriptor descriptor in asset.scenes) {
				// Each descriptor read from JSON is swapped for the one
				// SceneDescriptor.GetSceneDescriptor returns for its key.
				descriptors.Add (SceneDescriptor.GetSceneDescriptor (descriptor.key));
			}
			asset.scenes.Clear ();
			asset.scenes = descriptors;							
		}
		
		// A button already made for this id is destroyed, so reloading a pack replaces it.
		AssetPackButton assetPackButton = AssetPackButton.GetAssetPackButton (obdemexAssetPack.id);
		if (assetPackButton != null) {
			Destroy (assetPackButton.gameObject);
		}
		assetPackButton = Instantiate (genericAssetPackButton);
		assetPackButton.gameObject.SetActive (true);
		assetPackButton.transform.SetParent (assetPackMenu);
		// Index 1 places each new button second in the menu, ahead of those added before it.
		assetPackButton.transform.SetSiblingIndex (1);
		assetPackButton.transform.localScale = Vector3.one;
		assetPackButton.SetAssetPack (obdemexAssetPack);
		assetPackButton.gameObject.name = obdemexAssetPack.id.ToString ();
		// BroadcastMessage calls InitRotation on the button and on any of its children whose
		// components define it.
		assetPackButton.BroadcastMessage ("InitRotation");
							
		foreach (ObdemexAsset obdemexAsset in obdemexAssetPack.actionLists) {
			DownloadAsset (obdemexAsset, assetPackButton);
		}
	}

	private void DownloadAsset(ObdemexAsset asset, AssetPackButton assetPackButton){
		foreach (SceneDescriptor sceneDescriptor in asset.scenes) {
			// The button first shows the local descriptor, then again if the server has a newer
			// one.
			assetPackButton.SceneLoaded(sceneDescriptor);

			DownloadScene(sceneDescriptor, assetPackButton);
		}
	}

	public void DownloadScene(SceneDescriptor sceneDescriptor, AssetPackButton assetPackButton){
		
		string url = ObdemexPaths.SINGLE_SCENE_API + sceneDescriptor.key;

		ConnectivityManager.Request (url, _OnDownloadScene(sceneDescriptor, assetPackButton));
	}
	
	private System.Action<WWW> _OnDownloadScene(SceneDescriptor sceneDescriptor, AssetPackButton assetPackButton){
		return delegate(WWW sceneRequest) {
			if(!string.IsNullOrEmpty(sceneRequest.error)){
				return;
			}
			
			SceneDescriptor serverDescriptor = JsonConvert.DeserializeObject<SceneDescriptor>(sceneRequest.text);
			if(serverDescriptor == null){
				return;
			}
			
			// Only a strictly higher version is taken: with local version 3, a server version 3 is
			// ignored and a server version 4 is merged, saved and shown.
			if(serverDescriptor.sceneVersion <= sceneDescriptor.sceneVersion){
				return;
			}
			
			SceneDescriptor.Merge(sceneDescriptor, serverDescriptor);
			SceneDescriptor.SaveScene(sceneDescriptor);
			assetPackButton.SceneLoaded(sceneDescriptor);							
		};
	}

	private void SaveAssetPacks(){
		// Writes every pack in assetPacks through its own Save.
		foreach (ObdemexAssetPack obdemexAssetPack in assetPacks.Values) {
			obdemexAssetPack.Save ();
		}
	}

}
