/*
 * Drives one list button for a hologram. It tracks the new badge through onIsNew and onIsOld,
 * loads the thumbnail, and owns a FileGroupDownloader child that is shown while scene files still
 * need fetching. SetHologramGroup binds the hologram and hooks Refresh to sceneUpdated, so each
 * merged scene update rebuilds the downloader. Refresh keeps the button hidden until
 * NetworkManager is available, and keeps it hidden if any scene descriptor has id 0.
 * DeleteLocalFiles goes through a toast with undo, and PlaceHologram hands the hologram to
 * HologramSceneManager.
 */
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.General;
using Obdemex.Network;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Hologram.Evdelia
{
    /// <summary>
    /// List entry for one EvdeliaHologram: thumbnail, new badge, file download progress, and deleting
    /// local files.
    /// </summary>
    public class EvdeliaHologramButton : MonoBehaviour
    {
        /// <summary>
        /// Raised each time PlaceHologram runs.
        /// </summary>
        public static readonly Notification BUTTON_CLICKED = NotificationManager.Key();

        public Graphic background;
        public RawImage thumbnail;

        [HideInInspector]
        public string assetName
        {
            get
            {
                // With no hologram, thumbnailPath points under a folder named MISSING.
                return (hologram == null) ? "MISSING" : hologram.name;
            }
        }
        public string thumbnailPath
        {
            get
            {
                // Built from the hologram name, while EvdeliaPack.thumbnailFile is built from the pack
                // id.
                return ObdemexPaths.ASSET_PACK_DIR + "/" + assetName + "/thumbnail.png";
            }
        }

        public EvdeliaHologram hologram;

        public ColorEvent onIsNew;
        public UnityEvent onIsOld;
        public UnityEvent onFilesDeleted;

        /// <summary>
        /// Replaced on every Refresh; whether it is active tells IsDownloadRequired whether files
        /// are still needed.
        /// </summary>
        private FileGroupDownloader fileDownloader;
        private EvdeliaPackButton _parentButton;

        public Material material
        {
            get
            {
                // Null-safe both ways: with no background the getter returns null and the setter
                // does nothing.
                return background == null ? null : background.material;
            }
            set
            {
                if (background != null)
                {
                    background.material = value;
                }
            }

        }


        public void SetHologramGroup(EvdeliaPackButton parent, EvdeliaHologram evdeliaHologram)
        {
            this.hologram = evdeliaHologram;
            _parentButton = parent;

            // Clears the badge first, then raises onIsNew once for each new scene, so several new
            // scenes raise it several times.
            onIsOld.Invoke();

            foreach (var sceneDescriptorPointer in hologram.scenes)
            {
                SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                if (currentSceneDescriptor.isNew)
                {
                    onIsNew.Invoke(parent.hologramPack.topColorColor);
                }
            }

            // Each merged scene update calls Refresh, which replaces the downloader.
            evdeliaHologram.sceneUpdated += Refresh;
            this.Refresh();
        }

        public bool IsDownloadRequired()
        {
            // True before any downloader exists and while it is active; finishing a download hides
            // it.
            return (fileDownloader == null || fileDownloader.gameObject.activeSelf);
        }

        protected void Refresh()
        {
            if (hologram == null)
            {
                Debug.LogError("Tried to Refresh() on HologramGroupButton with no HologramGroup set.");
                return;
            }

            // The thumbnail loads before the early return below, so even a button that stays
            // hidden gets it.
            ThumbnailDownloader.LoadThumbnail(this);

            if (fileDownloader != null)
            {
                // The old downloader is destroyed, so only one remains under the button.
                Object.Destroy(fileDownloader.gameObject);
            }

            // The button stays hidden until the NetworkManager callback shows it again.
            gameObject.SetActive(false);

            foreach (var sceneDescriptorPointer in hologram.scenes)
            {
                SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                // A descriptor with id 0 leaves the button hidden and skips the badge and the
                // downloader.
                if (currentSceneDescriptor.id == 0)
                {
                    return;
                }
            }

            foreach (var sceneDescriptorPointer in hologram.scenes)
            {
                SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                if (currentSceneDescriptor.isNew)
                {
                    onIsNew.Invoke(_parentButton.hologramPack.topColorColor);
                    // The parent pack button rechecks its own new state when one of its holograms
                    // has a new scene.
                    _parentButton.CheckForNewState();
                    break;
                }
            }

            ModuleManager.instance.GetModule<NetworkManager>(delegate (NetworkManager x)
            {
                gameObject.SetActive(true);
                // The downloader is a copy of the prefab held by NetworkManager.
                fileDownloader = Object.Instantiate<FileGroupDownloader>(x.fileGroupDownloader);

                fileDownloader.transform.SetParent(transform);
                fileDownloader.transform.localScale = Vector3.one;

                RectTransform rectTransform = fileDownloader.GetComponent<RectTransform>();
                // Anchors at 0 and 1 with zero size and position stretch the downloader over the
                // whole button.
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.anchoredPosition = Vector2.zero;
                rectTransform.sizeDelta = Vector2.zero;
                rectTransform.localEulerAngles = Vector2.zero;

                fileDownloader.SetMaterial(material);

                foreach (var sceneDescriptorPointer in hologram.scenes)
                {
                    SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                    List<SceneFileMetaData> fileList = currentSceneDescriptor.GetFiles();

                    foreach (var file in fileList)
                    {
                        fileDownloader.AddFile(file);
                    }
                }

                // Finishing hides the downloader, which makes IsDownloadRequired false.
                fileDownloader.onFinishDownloading.AddListener(delegate ()
                {
                    fileDownloader.gameObject.SetActive(false);
                });

                // Shown when CheckDownloadRequired reports files to fetch.
                if (fileDownloader.CheckDownloadRequired())
                {
                    fileDownloader.gameObject.SetActive(true);
                }

                fileDownloader.onStartDownloading.AddListener(delegate ()
                {
                    // Starting a download clears the new badge.
                    onIsOld.Invoke();
                });
                fileDownloader.SetAssetName(assetName);
            });
        }

        public RawImage GetThumbnail(bool forceNew)
        {
            // An existing texture is reused unless forceNew is set; otherwise the texture is
            // reloaded from thumbnailPath.
            if (thumbnail.texture != null & forceNew == false)
                return thumbnail;

            if (thumbnail.texture == null)
            {
                // A 2x2 placeholder; LoadImage resizes it to the image when a file exists, and
                // with no file the placeholder is returned.
                thumbnail.texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            }

            if (File.Exists(thumbnailPath))
            {
                byte[] bytes = File.ReadAllBytes(thumbnailPath);
                (thumbnail.texture as Texture2D).LoadImage(bytes);
                // A white tint shows the image in its own colours.
                thumbnail.color = Color.white;
                thumbnail.SetAllDirty();
            }

            return thumbnail;
        }

        public void DeleteLocalFiles()
        {
            ModuleManager.instance.GetModule<ToastManager>(delegate (ToastManager toastManager)
            {
                // The downloader is shown at once, before the toast offers its choice.
                fileDownloader.gameObject.SetActive(true);

                // Deletes every file of each scene, skipping scene descriptors that come back
                // null, and raises onFilesDeleted once per scene. Refresh then builds a new
                // downloader that finds the files gone.
                System.Action deleteFiles = delegate ()
                {
                    foreach (var sceneDescriptorPointer in hologram.scenes)
                    {
                        SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                        if (currentSceneDescriptor == null)
                            continue;

                        List<SceneFileMetaData> fileList = currentSceneDescriptor.GetFiles();

                        foreach (var file in fileList)
                        {
                            File.Delete(file.localPath);
                        }

                        onFilesDeleted.Invoke();
                    }

                    Refresh();
                    GAUtility.LogEvent(new EventHitBuilder()
                        .SetEventCategory("Character")
                        .SetEventAction("Deleted")
                        .SetEventLabel(hologram.name)
                        .SetEventValue(0));
                };

                // Undo only hides the downloader again and touches no files.
                System.Action undoDelete = delegate ()
                {
                    fileDownloader.gameObject.SetActive(false);
                };

                // DisplayToast receives the delete action and the undo action; files are removed
                // only when deleteFiles runs.
                toastManager.DisplayToast("Deleted local files for " + hologram.name, "UNDO", deleteFiles, undoDelete);
            });
        }

        public void PlaceHologram()
        {
            // Placing clears the badge before the notification and the hand-off.
            onIsOld.Invoke();
            NotificationManager.Invoke(BUTTON_CLICKED);
            ModuleManager.instance.GetModule<HologramSceneManager>(delegate (HologramSceneManager x)
            {
                x.AddHologram(hologram);
            });
        }
    }
}
