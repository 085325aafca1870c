/*
 * Declares the contract of a downloader component: the events a concrete downloader raises for
 * start, progress as a fraction and as text, stop, finish and failure. It also defines the
 * per-file and group state enums and the operations to add files and to start or toggle a
 * download.
 */
using Obdemex.Core;
using Obdemex.Core.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Network
{
    public abstract class FileGroupDownloader : MonoBehaviour
    {
        /// <summary>
        /// Key posted through NotificationManager when a group finishes.
        /// </summary>
        public static readonly Notification DOWNLOAD_COMPLETED = NotificationManager.Key();

        public UnityEngine.Events.UnityEvent onStartDownloading;
        public FloatEvent onProgressUpdate;
        public StringEvent onProgressStringUpdate;
        public UnityEngine.Events.UnityEvent onStopDownloading;
        public UnityEngine.Events.UnityEvent onFinishDownloading;
        public UnityEngine.Events.UnityEvent onDownloadFail;

        protected enum DownloadState
        {
            NONE, STARTED, CANCELLED, FINISHED
        }

        protected enum OverallDownloadState
        {
            NONE, STARTING, STARTED, CANCELLING, CANCELLED, FINISHED
        }

        public abstract void SetMaterial(Material material);

        public abstract void AddFile(SceneFileMetaData file);

        public abstract void ToggleDownloadState();

        public abstract void StartDownloads();

        public abstract bool CheckDownloadRequired();

        public abstract void SetAssetName(string assetName);
    }
}
