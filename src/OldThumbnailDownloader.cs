/*
 * Downloads thumbnail images for scenes, asset buttons and asset packs, shows them in UI graphics
 * and saves the bytes to each item's thumbnail file. The public LoadThumbnail overloads point a
 * RawImage at the item's texture and request the image through ConnectivityManager; for scenes and
 * packs this happens only while the item is not marked downloaded. A shared callback builder turns
 * the request result into a success or a failure call. On success the existing texture is refilled
 * in place and the graphics are redrawn. On failure, scene and pack graphics become fully
 * transparent and their flag is cleared.
 */
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;

public class OldThumbnailDownloader {

    #region Old Download methods
    static void DownloadThumbnail(string thumbnailURL, Action<byte[]> onDownloaded, Action onFailed ) {
        // Only spaces are escaped before the request; other characters in the address pass through
        // unchanged.
        thumbnailURL = thumbnailURL.Replace(" ", "%20");
        ConnectivityManager.Request(thumbnailURL, OnDownloadThumbnail(onDownloaded,onFailed));
    }

    private static Action<WWW> OnDownloadThumbnail(Action<byte[]> onDownloaded, Action onFailed) {
        return (www) => {
            // A non-empty error string counts as failure; either callback may be null and is then
            // skipped.
            if (!string.IsNullOrEmpty(www.error)) {
                if (onFailed!=null) onFailed();
            } else {
                if (onDownloaded != null) onDownloaded(www.bytes);
            }
        };
    }

    static void DownloadThumbnail(Graphic[] graphics, SceneDescriptor sceneDescriptor) {

        Action<byte[]> onDownloaded = (bytes) => {
            // Refilling the descriptor's own texture means any RawImage already pointed at it, as
            // LoadThumbnail does, shows the new image once marked dirty.
            sceneDescriptor.GetThumbnailTexture().LoadImage(bytes);
            
            // Update and refresh any graphic associated with SceneDescriptor
            foreach (var g in graphics) {
                if (g == null) continue;
                g.color = Color.white;
                g.SetAllDirty();
            }

            // Save the thumbnail image for future use
            ObdemexPaths.CreatePath(sceneDescriptor.thumbnailFile);
            // File.Delete does nothing when the file is missing, so the first save works. The flag
            // is set and the descriptor saved only after the write succeeds.
            File.Delete(sceneDescriptor.thumbnailFile);
            File.WriteAllBytes(sceneDescriptor.thumbnailFile, bytes);
            sceneDescriptor.isThumbnailDownloaded = true;
            SceneDescriptor.SaveScene(sceneDescriptor);
        };

        Action onFailed = () => {
            sceneDescriptor.isThumbnailDownloaded = false;
            foreach (var g in graphics) {
                if (g != null) g.color = new Color(0, 0, 0, 0);
            }
        };
        // Marking it downloaded before the request stops a repeated LoadThumbnail from starting a
        // second download; the failure callback clears it again so a later call retries.
        sceneDescriptor.isThumbnailDownloaded = true;
        DownloadThumbnail(sceneDescriptor.GetThumbnailURL(), onDownloaded, onFailed);
    }

    static void LoadThumbnail(RawImage rawImage, SceneDescriptor sceneDescriptor) {
        if (rawImage != null) {
            rawImage.texture = sceneDescriptor.GetThumbnailTexture();
            rawImage.color = Color.white;
        }
        if (!sceneDescriptor.isThumbnailDownloaded) {
            DownloadThumbnail(new Graphic[] { rawImage }, sceneDescriptor);
        }
    }

    static void LoadThumbnail(AssetButton assetButton) {
        RawImage rawImage = assetButton.GetThumbnail();
        string localAssetName = assetButton.assetName;
        Action<byte[]> onDownloaded = (bytes) => {
            ObdemexPaths.CreatePath(assetButton.thumbnailPath);
            File.Delete(assetButton.thumbnailPath);
            File.WriteAllBytes(assetButton.thumbnailPath, bytes);
            // The file is saved even without a target image, and the texture is reloaded only when
            // it is a Texture2D.
            if (rawImage == null) return;
            Texture2D texture = (rawImage.texture) as Texture2D;
            if (texture != null) texture.LoadImage(bytes);
            rawImage.color = Color.white;
            rawImage.SetAllDirty();
        };
        Action onFailed = () => {
            // Unlike the scene and pack paths, failure leaves the image visible with its current
            // texture.
            if (rawImage != null) rawImage.color = Color.white;
        };
        DownloadThumbnail(assetButton.obdemexAsset.thumbnail, onDownloaded, onFailed);
    }

    static void DownloadThumbnail(Graphic[] graphics, ObdemexAssetPack obdemexAssetPack) {

        Action<byte[]> onDownloaded = (bytes) => {
            obdemexAssetPack.GetThumbnailTexture().LoadImage(bytes);

            // Update and refresh any graphic associated with ObdemexAssetPack
            float width = obdemexAssetPack.GetThumbnailTexture().width;
            float height = obdemexAssetPack.GetThumbnailTexture().height;
            float aspectToWidth = width / height;
            float aspectToHeight = height / width;

            foreach (var g in graphics) {
                if (g == null) continue;
                g.color = Color.white;
                g.SetAllDirty();
            }

            // Save the thumbnail image for future use
            ObdemexPaths.CreatePath(obdemexAssetPack.thumbnailFile);
            File.Delete(obdemexAssetPack.thumbnailFile);
            File.WriteAllBytes(obdemexAssetPack.thumbnailFile, bytes);
            obdemexAssetPack.isThumbnailDownloaded = true;
            obdemexAssetPack.Save();
        };

        Action onFailed = () => {
            obdemexAssetPack.isThumbnailDownloaded = false;
            foreach (var g in graphics) {
                if (g != null) g.color = new Color(0, 0, 0, 0);
            }
        };
        // The same early marking as for scenes blocks duplicate downloads while one is pending.
        obdemexAssetPack.isThumbnailDownloaded = true;
        DownloadThumbnail(obdemexAssetPack.thumbnail, onDownloaded, onFailed);
    }

    static void LoadThumbnail(MonoBehaviour monoBehaviour, RawImage rawImage, ObdemexAssetPack obdemexAssetPack) {
        if (rawImage != null) {
            rawImage.texture = obdemexAssetPack.GetThumbnailTexture();
            rawImage.color = Color.white;
        }
        if (!obdemexAssetPack.isThumbnailDownloaded) {
            DownloadThumbnail(new UnityEngine.UI.Graphic[] { rawImage }, obdemexAssetPack);
        }
    }

    #endregion

    public static void LoadThumbnail(AssetButton assetButton, string assetPackName) {
        int i = 0;
        // With its own thumbnail address the button downloads that. Otherwise the first scene
        // descriptor supplies the button image, so the list then needs at least one entry.
        if (assetButton.obdemexAsset.thumbnail !=null) {
            assetButton.GetThumbnail();
            LoadThumbnail(assetButton);
        }
        else {
            i = 1; // Skip first one.
            LoadThumbnail(assetButton.thumbnail, assetButton.sceneDescriptors[0]);
        }

        // Remaining descriptors are loaded with no image, so only their textures and files are
        // filled, and only for those not yet marked downloaded.
        for (; i < assetButton.sceneDescriptors.Count; i++) {
            SceneDescriptor scene = assetButton.sceneDescriptors[i];
            LoadThumbnail(null, scene);
        }
    }
    
    public static void LoadThumbnail(AssetPackButton assetPackButton) {
        // The button itself is passed as the MonoBehaviour argument.
        LoadThumbnail(assetPackButton, assetPackButton.thumbnail, assetPackButton.obdemexAssetPack);
    }

}
