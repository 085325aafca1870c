/*
 * Downloads a group of files through native iOS calls, tracking a per-file state in files and an
 * overall state. It reports progress through the base class events, checks each finished file by
 * size, and logs start, finish, fail and cancel to analytics. AddFile registers files.
 * ToggleDownloadState starts or cancels them. StartDownloads runs a polling DownloadFile coroutine
 * per file, each ending in a size check. ValidateAll calls Finish once every file is FINISHED, and
 * any failed check calls CancelAll. Update moves STARTING to STARTED and CANCELLING to CANCELLED.
 * OnEnable resyncs with what the native side reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdemex.Core;
using EVDELIA.iOS;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Obdemex.Network
{
    public class iOSFileGroupDownloader : FileGroupDownloader
    {
        /// <summary>
        /// Per-file state; loops that change values iterate over a copied key list.
        /// </summary>
        Dictionary<SceneFileMetaData, DownloadState> files = new Dictionary<SceneFileMetaData, DownloadState>();

        const int UPDATE_FRAME_INTERVAL = 5;

        public Image progressBar;

        /// <summary>
        /// Sum of file.size in bytes for the current run; it is the divisor in GetTotalProgress.
        /// </summary>
        long totalExpectedSize;

        OverallDownloadState _currentOverallState;

        OverallDownloadState currentOverallState
        {
            get { return _currentOverallState; }
            set
            {
                _currentOverallState = value;
            }
        }

        protected void Awake()
        {
            // Checks that it runs in an iPhone player or in the editor.
            this.Assert((Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor));
        }

        string assetName;
        /// <summary>
        /// Set by StartDownloads; each timing log measures from it.
        /// </summary>
        float downloadStartedTime;

        void LogDownloadStarted()
        {
            GAUtility.LogEvent(new EventHitBuilder()
                .SetEventCategory("Download")
                .SetEventAction("Started")
                .SetEventLabel(assetName)
                .SetEventValue(0));
        }

        void LogDownloadSucceeded()
        {
            // Seconds become milliseconds, e.g. 2.5 s logs 2500.
            GAUtility.LogTiming(new TimingHitBuilder()
                .SetTimingCategory("Download")
                .SetTimingName("Finished")
                .SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000f))
                .SetTimingLabel(assetName));

            GAUtility.LogEvent(new EventHitBuilder()
                .SetEventCategory("Download")
                .SetEventAction("Finished")
                .SetEventLabel(assetName)
                .SetEventValue((long)(GetTimingFromDownloadStart() * 1000f)));
        }

        void LogDownloadFailed()
        {
            GAUtility.LogTiming(new TimingHitBuilder()
                .SetTimingCategory("Download")
                .SetTimingName("Failed")
                .SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000f))
                .SetTimingLabel(assetName));

            GAUtility.LogEvent(new EventHitBuilder()
                .SetEventCategory("Download")
                .SetEventAction("Failed")
                .SetEventLabel(assetName)
                .SetEventValue((long)(GetTimingFromDownloadStart() * 1000f)));
        }

        void LogDownloadCanceled()
        {
            GAUtility.LogTiming(new TimingHitBuilder()
                .SetTimingCategory("Download")
                .SetTimingName("Canceled")
                .SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000f))
                .SetTimingLabel(assetName));

            GAUtility.LogEvent(new EventHitBuilder()
                .SetEventCategory("Download")
                .SetEventAction("Canceled")
                .SetEventLabel(assetName)
                .SetEventValue((long)(GetTimingFromDownloadStart() * 1000f)));
        }

        protected void OnEnable()
        {
            // Update runs first so progress events fire from the stored state before the native
            // status is re-read.
            Update();

            SyncDownloadStatus();
        }

        void Update()
        {
            if (currentOverallState == OverallDownloadState.STARTED || currentOverallState == OverallDownloadState.STARTING)
            {
                float progress = GetTotalProgress();
                progress = Mathf.Clamp(progress, 0f, 1f);
                onProgressUpdate.Invoke(progress);

                // The integer division happens before float conversion: 2,500,000 bytes gives 2,
                // so progress 0.5 shows "1/2 mb".
                float totalSize = totalExpectedSize / 1000000;
                string progressString = (int)(totalSize * progress) + "/" + (int)totalSize + " mb";
                onProgressStringUpdate.Invoke(progressString);
            }

            if (currentOverallState == OverallDownloadState.STARTING)
            {
                bool allDownloadsStarted = true;

                // STARTED is reached only when the native side reports every file downloading;
                // while one has not begun, the state stays STARTING and toggles are ignored.
                foreach (var file in files.Keys)
                {
                    if (!iOSUtilities.isDownloading(file.localPath))
                    {
                        allDownloadsStarted = false;
                        break;
                    }
                }

                if (allDownloadsStarted)
                {
                    currentOverallState = OverallDownloadState.STARTED;
                }
            }

            // CANCELLED is reached only once no file still reports downloading.
            if (currentOverallState == OverallDownloadState.CANCELLING)
            {
                bool allDownloadsCancelled = true;

                foreach (var file in files.Keys)
                {
                    if (iOSUtilities.isDownloading(file.localPath))
                    {
                        allDownloadsCancelled = false;
                        break;
                    }
                }

                if (allDownloadsCancelled)
                {
                    currentOverallState = OverallDownloadState.CANCELLED;
                }
            }
        }

        /// <summary>
        /// Rebuilds per-file states from the native side. A finished file present on disk is
        /// FINISHED, a finished but missing file is NONE, a cancelled file is NONE, and a running
        /// file is STARTED. An empty group counts as all finished.
        /// </summary>
        void SyncDownloadStatus()
        {
            bool anyDownloadsStarted = false;
            bool allDownloadsFinished = true;

            List<SceneFileMetaData> filesBeingDownloaded = new List<SceneFileMetaData>(files.Keys);

            foreach (var file in filesBeingDownloaded)
            {
                if (IsDownloadFinished(file))
                {
                    if (file.VerifyExists())
                    {
                        files[file] = DownloadState.FINISHED;
                    }
                    else
                    {
                        files[file] = DownloadState.NONE;
                        allDownloadsFinished = false;
                    }
                }
                else
                {
                    if (IsDownloadCancelled(file))
                    {
                        files[file] = DownloadState.NONE;
                    }
                    else
                    {
                        bool isDownloading = iOSUtilities.isDownloading(file.localPath);
                        if (isDownloading)
                        {
                            files[file] = DownloadState.STARTED;

                            anyDownloadsStarted = true;
                        }
                        else
                        {
                            files[file] = DownloadState.NONE;
                        }
                    }
                    allDownloadsFinished = false;
                }
            }

            // If all are finished, ValidateAll may call Finish. If any is running, every
            // non-finished file gets a fresh coroutine, including NONE files, which then call
            // startDownload again.
            if (allDownloadsFinished)
            {
                ValidateAll();
            }
            else if (anyDownloadsStarted)
            {
                onStartDownloading.Invoke();
                currentOverallState = OverallDownloadState.STARTING;

                totalExpectedSize = 0;
                foreach (var file in filesBeingDownloaded)
                {
                    totalExpectedSize += file.size;
                    var state = files[file];
                    if (state != DownloadState.FINISHED)
                    {
                        files[file] = DownloadState.STARTED;
                        StartCoroutine(DownloadFile(file));
                    }
                }
            }
        }

        public bool IsInDownloading()
        {
            // Every state but NONE counts, including FINISHED and CANCELLED.
            return currentOverallState != OverallDownloadState.NONE;
        }
        
        override public void ToggleDownloadState()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Toggles are ignored while the state is in transition.
            if (currentOverallState == OverallDownloadState.CANCELLING || currentOverallState == OverallDownloadState.STARTING)
            {
                return;
            }

            // From STARTED or FINISHED, a toggle cancels, and CancelAll deletes files already
            // finished.
            if (currentOverallState == OverallDownloadState.NONE || currentOverallState == OverallDownloadState.CANCELLED)
            {
                StartDownloads();
            }
            else
            {
                CancelAll(userInteraction: true);
            }
        }

        override public void SetAssetName(string packName)
        {
            this.assetName = packName;
        }

        override public void SetMaterial(Material material)
        {
            progressBar.material = material;
        }

        override public void AddFile(SceneFileMetaData file)
        {
            // Registering an equal key again resets its state to NONE.
            file.EnsureURLIsEncoded();
            this.files[file] = DownloadState.NONE;

            // Ensure directory exists
            if (!Directory.GetParent(file.localPath).Exists)
            {
                Directory.GetParent(file.localPath).Create();
            }
        }

        internal void _ResetState()
        {
            currentOverallState = OverallDownloadState.NONE;
        }

        public void ClearFiles()
        {
            files.Clear();
        }

        /// <summary>
        /// True if any registered file is missing on disk; an empty group returns false.
        /// </summary>
        override public bool CheckDownloadRequired()
        {
            var missingFiles = 0;
            foreach (var file in files.Keys)
            {
                var exists = file.VerifyExists();
                if (!exists)
                {
                    missingFiles++;
                }
            }

            return missingFiles > 0;
        }

        public int GetFileCount()
        {
            return files.Count;
        }


        override public void StartDownloads()
        {
            // Start logging
            GAUtility.LogEvent(new EventHitBuilder()
                .SetEventCategory("Download")
                .SetEventAction("Started")
                .SetEventLabel(assetName)
                .SetEventValue(0));

            downloadStartedTime = Time.realtimeSinceStartup;
            bool isDownloadRequired = CheckDownloadRequired();

            totalExpectedSize = 0;

            var filesBeingDownloaded = files.Keys.ToList();

            // Every file is restarted, even those already on disk. When nothing is missing,
            // Finish(true) reports a cached result and logs no success timing.
            if (isDownloadRequired)
            {
                onStartDownloading.Invoke();
                currentOverallState = OverallDownloadState.STARTING;

                foreach (var file in filesBeingDownloaded)
                {
                    totalExpectedSize += file.size;
                    files[file] = DownloadState.STARTED;
                    StartCoroutine(DownloadFile(file));
                }
            }
            else
            {
                Finish(true);
            }
        }

        /// <summary>
        /// Native byte counts summed over the expected total, e.g. 3 MB of 10 MB gives 0.3.
        /// </summary>
        float GetTotalProgress()
        {
            long totalBytes = 0;

            var filesBeingDownloaded = files.Keys.ToList();

            foreach (var file in filesBeingDownloaded)
            {
                var bytes = iOSUtilities.countOfBytesDownloadedToFile(file.localPath);
                totalBytes += bytes;
            }

            return (float)totalBytes / totalExpectedSize;
        }

        IEnumerator DownloadFile(SceneFileMetaData file)
        {
            // On any other platform the coroutine does nothing, so files stay STARTED.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                iOSUtilities.startDownload(file.url, file.localPath);

                // Polls every 0.1 s; validation runs after finishing or cancelling, and
                // _ValidateDownload returns at once for cancelled files.
                while (!IsDownloadFinished(file))
                {
                    if (IsDownloadCancelled(file))
                    {
                        break;
                    }

                    yield return new WaitForSeconds(0.1f);
                }

                ValidateDownload(file);
            }
        }

        /// <summary>
        /// True only when the native side reports downloading, exactly 100 percent, and either
        /// success or failure. A failed download counts as finished and is caught by the size
        /// check.
        /// </summary>
        bool IsDownloadFinished(SceneFileMetaData file)
        {
            bool isDownloading = iOSUtilities.isDownloading(file.localPath);

            var proportion = iOSUtilities.proportionOfFileDownloaded(file.localPath) * 100;
            bool isAtOneHundred = proportion == 100.0;
            if (isDownloading && isAtOneHundred)
            {
                return iOSUtilities.downloadDidSucceed(file.localPath) || iOSUtilities.downloadDidFail(file.localPath);
            }
            else
            {
                // This branch is reached only when that condition is false, so it returns false.
                return isDownloading && isAtOneHundred;
            }
        }

        bool IsDownloadCancelled(SceneFileMetaData file)
        {
            // Unregistered files never count as cancelled.
            if (!files.ContainsKey(file))
            {
                return false;
            }

            return files[file] == DownloadState.CANCELLED;
        }

        void ValidateDownload(SceneFileMetaData file)
        {
            StartCoroutine(_ValidateDownload(file));
        }

        IEnumerator _ValidateDownload(SceneFileMetaData file)
        {
            if (files[file] == DownloadState.CANCELLED)
            {
                yield break;
            }

            var fileInfo = new FileInfo(file.localPath);
            fileInfo.Refresh();

            // A missing file gets one more check after a one-second wait before the whole group
            // fails.
            if (!fileInfo.Exists)
            {
                // Give it a second.
                yield return new WaitForSeconds(1f);

                fileInfo.Refresh();

                if (!fileInfo.Exists)
                {
                    onDownloadFail.Invoke();

                    CancelAll(userInteraction: false);
                    yield break;
                }
            }

            long sizeOnDisk = fileInfo.Length;
            long correctSize = file.size;
            // The size must match exactly; any difference fails and cancels the whole group.
            long difference = correctSize - sizeOnDisk;

            if (difference == 0)
            {
                files[file] = DownloadState.FINISHED;

                ValidateAll();
            }
            else
            {
                onDownloadFail.Invoke();

                CancelAll(userInteraction: false);
            }
        }

        /// <summary>
        /// Returns at the first non-finished file unless cancelling. While CANCELLING or CANCELLED,
        /// Finish is never called.
        /// </summary>
        void ValidateAll()
        {
            foreach (var file in files)
            {
                var downloadState = file.Value;

                if (downloadState != DownloadState.FINISHED && currentOverallState != OverallDownloadState.CANCELLED && currentOverallState != OverallDownloadState.CANCELLING)
                {
                    return;
                }
            }

            if (currentOverallState != OverallDownloadState.CANCELLED && currentOverallState != OverallDownloadState.CANCELLING)
            {
                Finish(cachedDownload: false);
            }
        }

        void Finish(bool cachedDownload)
        {
            // The state is set before the events fire, so handlers see FINISHED.
            currentOverallState = OverallDownloadState.FINISHED;

            onStopDownloading.Invoke();
            onFinishDownloading.Invoke();

            NotificationManager.Invoke(DOWNLOAD_COMPLETED);
            if (!cachedDownload)
            {
                LogDownloadSucceeded();
            }
        }

        float GetTimingFromDownloadStart()
        {
            return Time.realtimeSinceStartup - downloadStartedTime;
        }

        /// <summary>
        /// Logs a cancel for user toggles and a failure otherwise. It then cancels every native
        /// download, deletes finished files and marks the rest CANCELLED so their polling
        /// coroutines stop.
        /// </summary>
        void CancelAll(bool userInteraction)
        {
            if (userInteraction)
            {
                LogDownloadCanceled();
            }
            else
            {
                LogDownloadFailed();
            }

            onStopDownloading.Invoke();

            currentOverallState = OverallDownloadState.CANCELLING;

            foreach (var file in files.Keys.ToList()/*need to clone keys as we're changing the collection in 'foreach'*/)
            {
                iOSUtilities.cancelDownload(file.localPath);

                if (files[file] == DownloadState.FINISHED)
                {
                    // The deleted file's entry stays FINISHED.
                    File.Delete(file.localPath);
                }
                else
                {
                    files[file] = DownloadState.CANCELLED;
                }
            }
        }
    }
}
