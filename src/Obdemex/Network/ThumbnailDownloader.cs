/*
 * Downloads thumbnail images for scene descriptors, hologram packs and holograms, saves the bytes
 * to local files, and updates the textures and UI graphics that show them. Public LoadThumbnail
 * overloads pick a target. Typed DownloadThumbnail overloads build success and failure callbacks
 * for it. The URL overload sends the request through a NetworkManager that is fetched once and
 * cached in static state. OnDownloadThumbnail turns the WWW result into one of the two callbacks.
 * For scenes and packs, an isThumbnailDownloaded flag decides whether a download starts at all.
 */
using System;
using Obdemex.Core.Modules;
using Obdemex.Hologram.Evdelia;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Network
{
    public class ThumbnailDownloader
    {
        /// <summary>
        /// Shared by every call; stays null until the first module lookup completes.
        /// </summary>
        private static NetworkManager _network;

        private static void DownloadThumbnail(string thumbnailURL, Action<byte[]> onDownloaded, Action onFailed)
        {
            // With a null URL neither callback runs, so flags set by the caller keep their value.
            if (thumbnailURL == null)
            {
                return;
            }

            // Only spaces are encoded, e.g. "a b.png" becomes "a%20b.png".
            thumbnailURL = thumbnailURL.Replace(" ", "%20");

            // Until the lookup completes, each call made here requests the module again and sends
            // its request from inside that callback.
            if (_network == null)
            {
                ModuleManager.instance.GetModule<NetworkManager>(delegate(NetworkManager networkManager)
                {
                    _network = networkManager;
                    _network.MakeRequest(thumbnailURL, OnDownloadThumbnail(onDownloaded, onFailed));
                });
            }
            else
            {
                _network.MakeRequest(thumbnailURL, OnDownloadThumbnail(onDownloaded, onFailed));
            }
        }

        /// <summary>
        /// A non-empty WWW error routes to onFailed, otherwise the bytes go to onDownloaded; either
        /// callback may be null.
        /// </summary>
        private static Action<WWW> OnDownloadThumbnail(Action<byte[]> onDownloaded, Action onFailed)
        {
            return delegate(WWW www)
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    if (onFailed != null)
                    {
                        onFailed();
                    }
                    return;
                }
                if (onDownloaded != null)
                {
                    onDownloaded(www.bytes);
                }
            };
        }

        /// <summary>
        /// On success the bytes load into the scene's texture, graphics turn white and are marked
        /// dirty, the file is written, and the descriptor is saved as downloaded. On failure the
        /// flag clears and graphics become fully transparent.
        /// </summary>
        private static void DownloadThumbnail(Graphic[] graphics, SceneDescriptor sceneDescriptor)
        {
            Action<byte[]> onDownloaded = delegate (byte[] bytes)
            {
                sceneDescriptor.GetThumbnailTexture().LoadImage(bytes);

                foreach (var graphic in graphics)
                {
                    if (graphic == null) continue;

                    graphic.color = Color.white;
                    graphic.SetAllDirty();
                }

                ObdemexPaths.CreatePath(sceneDescriptor.thumbnailFile);
                System.IO.File.WriteAllBytes(sceneDescriptor.thumbnailFile, bytes);

                sceneDescriptor.isThumbnailDownloaded = true;
                SceneDescriptor.SaveScene(sceneDescriptor);
            };
            Action onFailed = delegate ()
            {
                sceneDescriptor.isThumbnailDownloaded = false;

                foreach (var graphic in graphics)
                {
                    if (graphic != null)
                        graphic.color = new Color(0f, 0f, 0f, 0f);
                }
            };

            // Set before the request, so LoadThumbnail calls made while it is in flight see true
            // and start no second download; failure resets it.
            sceneDescriptor.isThumbnailDownloaded = true;
            DownloadThumbnail(sceneDescriptor.GetThumbnailURL(), onDownloaded, onFailed);
        }

        /// <summary>
        /// Shows the currently held texture at once and downloads only when the flag says the
        /// thumbnail is not yet downloaded.
        /// </summary>
        private static void LoadThumbnail(RawImage rawImage, SceneDescriptor sceneDescriptor)
        {
            if (rawImage != null)
            {
                rawImage.texture = sceneDescriptor.GetThumbnailTexture();
                rawImage.color = Color.white;
            }

            if (!sceneDescriptor.isThumbnailDownloaded)
            {
                // rawImage may be null here; the callbacks skip null graphics.
                ThumbnailDownloader.DownloadThumbnail(new Graphic[] { rawImage }, sceneDescriptor);
            }
        }

        private static void _LoadThumbnail(EvdeliaHologramButton hologramButton)
        {
            // Captured once, so the callbacks update the image that existed when the request was
            // made.
            var hologramGroupRawImage = hologramButton.GetThumbnail(false);

            Action<byte[]> onDownloaded = delegate (byte[] bytes)
            {
                // The file is written before the null check, so it is saved even with no image to
                // update.
                ObdemexPaths.CreatePath(hologramButton.thumbnailPath);
                System.IO.File.WriteAllBytes(hologramButton.thumbnailPath, bytes);

                if (hologramGroupRawImage == null)
                    return;

                // Bytes load only into a Texture2D, but the colour still turns white either way.
                var texture = hologramGroupRawImage.texture as Texture2D;
                if (texture != null)
                    texture.LoadImage(bytes);
                hologramGroupRawImage.color = Color.white;
                hologramGroupRawImage.SetAllDirty();
            };
            Action onFailed = delegate ()
            {
                // Unlike the scene and pack variants, failure leaves the image white instead of
                // hiding it.
                if (hologramGroupRawImage != null)
                    hologramGroupRawImage.color = Color.white;
            };

            DownloadThumbnail(hologramButton.hologram.thumbnail, onDownloaded, onFailed);
        }

        public static void LoadThumbnail(EvdeliaHologramButton hologramButton)
        {
            hologramButton.GetThumbnail(false);

            // Preview
            _LoadThumbnail(hologramButton);

            // Hologram Scenes
            foreach (var sceneKey in hologramButton.hologram.scenes)
            {
                var sceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneKey.key);
                // Scenes whose descriptor id is zero or below are skipped.
                if (sceneDescriptor.id <= 0)
                    continue;

                // No image is passed, so only the texture, file and descriptor are updated.
                LoadThumbnail(null, sceneDescriptor);
            }
        }

        /// <summary>
        /// Same flow as the scene overload, except graphics update only when the pack has a
        /// texture, and the pack saves itself.
        /// </summary>
        private static void DownloadThumbnail(Graphic[] graphics, EvdeliaPack hologramPack)
        {
            Action<byte[]> onDownloaded = delegate (byte[] bytes)
            {
                var texture = hologramPack.GetThumbnailTexture();
                if (texture != null)
                {
                    texture.LoadImage(bytes);

                    foreach (var graphic in graphics)
                    {
                        if (graphic == null) continue;
                        graphic.color = Color.white;
                        graphic.SetAllDirty();
                    }
                }

                ObdemexPaths.CreatePath(hologramPack.thumbnailFile);
                System.IO.File.WriteAllBytes(hologramPack.thumbnailFile, bytes);

                hologramPack.isThumbnailDownloaded = true;
                hologramPack.Save();
            };
            Action onFailed = delegate ()
            {
                hologramPack.isThumbnailDownloaded = false;

                foreach (var graphic in graphics)
                {
                    if (graphic != null)
                        graphic.color = new Color(0f, 0f, 0f, 0f);
                }
            };

            hologramPack.isThumbnailDownloaded = true;
            DownloadThumbnail(hologramPack.thumbnail, onDownloaded, onFailed);
        }

        private static void LoadThumbnail(RawImage rawImage, EvdeliaPack hologramPack)
        {
            if (rawImage != null)
            {
                rawImage.texture = hologramPack.GetThumbnailTexture();
                rawImage.color = Color.white;
            }

            if (!hologramPack.isThumbnailDownloaded)
            {
                ThumbnailDownloader.DownloadThumbnail(new Graphic[] { rawImage }, hologramPack);
            }
        }

        /// <summary>
        /// Loads into the button's own thumbnail image.
        /// </summary>
        public static void LoadThumbnail(EvdeliaPackButton hologramPackButton)
        {
            LoadThumbnail(hologramPackButton.thumbnail, hologramPackButton.hologramPack);
        }
    }
}
