/*
 * Defines the JSON shapes of an asset pack and its assets, using Newtonsoft.Json, plus pack
 * helpers for colours, the thumbnail and saving. Save writes the whole pack as JSON to
 * ASSET_PACK_DIR/<id>.pack. The thumbnail is read from ASSET_PACK_DIR/<id>/thumbnail.png and
 * cached in a texture field that is not serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System;
using UnityEngine;

public class ObdemexAsset {
	[JsonProperty]
	public int id;
	[JsonProperty]
	public string name;
	[JsonProperty]
	public string thumbnail;
	[JsonProperty]
	public List<SceneDescriptor> scenes;
}

public class ObdemexAssetPack {
	[JsonProperty]
	public int id;
	[JsonProperty]
	public string name;
	[JsonProperty]
	public string thumbnail = string.Empty;
	[JsonProperty]
	public int topColor;
	[JsonProperty]
	public int bottomColor;
	[JsonProperty]
	public bool isNew = true;
    [JsonProperty]
    public bool isThumbnailDownloaded;
	[JsonProperty]
	public List<ObdemexAsset> actionLists;

	internal Color topColorColor {
		get {
			// Treats the int as 0xRRGGBB. On a little-endian machine, 0xFF8000 gives bytes [0x00,
			// 0x80, 0xFF, 0x00], so red is 1, green about 0.502 and blue 0. Alpha defaults to 1.
			byte[] bytes = BitConverter.GetBytes(topColor);
			Color color = new Color(bytes[2] / 255.0f, bytes[1] / 255.0f, bytes[0] / 255.0f);
			return color;
		}
	}

	internal Color bottomColorColor {
		get {
			byte[] bytes = BitConverter.GetBytes(bottomColor);
			Color color = new Color(bytes[2] / 255.0f, bytes[1] / 255.0f, bytes[0] / 255.0f);
			return color;
		}
	}

	public string thumbnailFile {
		get {
			return ObdemexPaths.ASSET_PACK_DIR + "/" + this.id + "/thumbnail.png";
		}
	}

    /// <summary>
    /// Not marked JsonProperty, so it is neither saved nor loaded.
    /// </summary>
    private Texture2D thumbnailTexture;

    public Texture2D GetThumbnailTexture() {
        return GetThumbnailTexture(false);
    }

	private Texture2D GetThumbnailTexture(bool forceNew) {
        // If the file is missing, a blank 2×2 texture is cached and returned by the branch below.
        // With forceNew set and no file, ReadAllBytes throws.
        if (!File.Exists(this.thumbnailFile) && this.thumbnailTexture == null){
            this.thumbnailTexture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
        }

		if (this.thumbnailTexture != null && forceNew == false) {
			return this.thumbnailTexture;
		}

		byte[] bytes = File.ReadAllBytes(this.thumbnailFile);

        if (this.thumbnailTexture == null) {
			this.thumbnailTexture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
        }

        this.thumbnailTexture.LoadImage(bytes);

		return this.thumbnailTexture;
	}

	/// <summary>
	/// The path is built from the id, so saving overwrites that pack's earlier file.
	/// </summary>
	public void Save() {
		string path = ObdemexPaths.ASSET_PACK_DIR;
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
		File.WriteAllText(path + "/" + this.id + ".pack", json);
	}
}
