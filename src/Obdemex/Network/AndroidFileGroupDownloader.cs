/*
 * Downloads a group of scene files, tracks their progress and checks each result on disk before
 * reporting completion through the base class events. On Android a Java service does the
 * transfers, and a receiver class reports a JSON map from local path to percent, which Update
 * pulls into a static dictionary. Other platforms except iPhone fetch with WWW and write that
 * dictionary themselves. Each DownloadFile coroutine ends in a size check that either marks the
 * file FINISHED or cancels the whole group, and ValidateAll starts Finish once every file is done.
 * Files are registered with AddFile before StartDownloads, and OnEnable resumes transfers still
 * listed in the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obdemex.Core;
using Obdemex.Core.Modules;
using EVDELIA.Android;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = System.Random;
using System;
using Newtonsoft.Json;

namespace Obdemex.Network
{
    public class AndroidFileGroupDownloader : FileGroupDownloader
    {
        /// <summary>
        /// Update pulls the download map only when frameCount exceeds the last pull by more than
        /// this, so after a pull at frame 100 the next comes at frame 106.
        /// </summary>
        private const int UPDATE_FRAME_INTERVAL = 5;

        /// <summary>
        /// Static handles to the Java download service and receiver, shared by every instance and
        /// created once by the first Awake on Android; on other platforms they stay null.
        /// </summary>
        private static AndroidJavaClass downloadAndSaveService = null;
        private static AndroidJavaClass downloadReceiver = null;

        public Image progressBar;

        /// <summary>
        /// Sum of file.size over the group in bytes, rebuilt when downloads start or resume;
        /// GetTotalProgress divides by it and Update turns it into the megabyte label.
        /// </summary>
        private long totalExpectedSize = 0;
        private OverallDownloadState _currentOverallState = OverallDownloadState.NONE;
        private string assetName;

        /// <summary>
        /// Real time at StartDownloads, the base for every timing sent by the Log methods.
        /// </summary>
        private float downloadStartedTime;

        /// <summary>
        /// Per-file state: NONE until started, STARTED while transferring, FINISHED once its size
        /// checks out, CANCELLED after CancelAll; the download loop and validation read it to stop
        /// early.
        /// </summary>
        private Dictionary<SceneFileMetaData, DownloadState> files = new Dictionary<SceneFileMetaData, DownloadState>();

        private OverallDownloadState currentOverallState
        {
            get
            {
                return _currentOverallState;
            }
            set
            {
                _currentOverallState = value;
            }
        }

        protected void Awake()
        {
            // The null check on the static field means only the first instance creates the Java
            // classes; later instances reuse them.
            if (Application.platform == RuntimePlatform.Android && downloadAndSaveService == null)
            {
                downloadAndSaveService = new AndroidJavaClass("com.cydafen.androidutils.services.DownloadAndSaveService");
                downloadReceiver = new AndroidJavaClass("com.cydafen.androidutils.services.DownloadReceiver");
            }
        }

        void LogDownloadStarted()
        {
            // The start event carries 0 as its value, while the end events carry the elapsed time.
            var ev = new EventHitBuilder().SetEventCategory("Download").SetEventAction("Started").SetEventLabel(assetName).SetEventValue(0);
            GAUtility.LogEvent(ev);
        }

        void LogDownloadSucceeded()
        {
            // Elapsed seconds become whole milliseconds, so 12.3456 s is sent as 12345; the timing
            // and the event each read the clock, so their values can differ slightly.
            var timing = new TimingHitBuilder().SetTimingCategory("Download").SetTimingName("Finished").SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000)).SetTimingLabel(assetName);
            GAUtility.LogTiming(timing);

            var ev = new EventHitBuilder().SetEventCategory("Download").SetEventAction("Finished").SetEventLabel(assetName).SetEventValue((long)(GetTimingFromDownloadStart() * 1000));
            GAUtility.LogEvent(ev);
        }

        void LogDownloadFailed()
        {
            // Same pair of hits as the success case under Failed; CancelAll sends these when the
            // cancel did not come from the user.
            var timing = new TimingHitBuilder().SetTimingCategory("Download").SetTimingName("Failed").SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000)).SetTimingLabel(assetName);
            GAUtility.LogTiming(timing);

            var ev = new EventHitBuilder().SetEventCategory("Download").SetEventAction("Failed").SetEventLabel(assetName).SetEventValue((long)(GetTimingFromDownloadStart() * 1000));
            GAUtility.LogEvent(ev);
        }

        void LogDownloadCanceled()
        {
            var timing = new TimingHitBuilder().SetTimingCategory("Download").SetTimingName("Canceled").SetTimingInterval((long)(GetTimingFromDownloadStart() * 1000)).SetTimingLabel(assetName);
            GAUtility.LogTiming(timing);

            var ev = new EventHitBuilder().SetEventCategory("Download").SetEventAction("Canceled").SetEventLabel(assetName).SetEventValue((long)(GetTimingFromDownloadStart() * 1000));
            GAUtility.LogEvent(ev);
        }

        protected void OnEnable()
        {
            // Update runs first so the map may be refreshed, subject to the frame interval, before
            // SyncDownloadStatus rebuilds the per-file states from it.
            Update();
            SyncDownloadStatus();
        }

        /// <summary>
        /// Static, so a pull by one instance also delays the next pull of every other instance.
        /// </summary>
        private static int lastDownloadUpdate = 0;

        /// <summary>
        /// Local path to percent (0 to 100) of each transfer. On Android each pull replaces the
        /// whole dictionary; elsewhere DownloadFile writes and removes its own entries. A missing
        /// path means not started, finished and removed, or failed.
        /// </summary>
        private static Dictionary<string, double> currentDownloads = new Dictionary<string, double>();

        private void PullCurrentDownloads()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                // Off Android nothing is pulled. A null or empty reply keeps the previous map
                // instead of clearing it.
                String downloadsJson = downloadReceiver.CallStatic<string>("getCurrentDownloadsJson");

                if(!String.IsNullOrEmpty(downloadsJson))
                {
                    currentDownloads = JsonConvert.DeserializeObject<Dictionary<string, double>>(downloadsJson);
                }
            }
        }

        private void Update()
        {
            if (Time.frameCount > lastDownloadUpdate + UPDATE_FRAME_INTERVAL)
            {
                PullCurrentDownloads();
                lastDownloadUpdate = Time.frameCount;
            }

            // Progress is reported only while starting or started, so in any other state the bar
            // stays where it was.
            if (currentOverallState == OverallDownloadState.STARTED || currentOverallState == OverallDownloadState.STARTING)
            {
                float totalProgress = GetTotalProgress();
                totalProgress = Mathf.Clamp(totalProgress, 0f, 1f);
                onProgressUpdate.Invoke(totalProgress);

                // totalExpectedSize / 1000000 is integer division on a long before the float
                // conversion, so 2,500,000 bytes counts as 2 mb and at 50% the label reads "1/2
                // mb".
                float totalMegaBytes = totalExpectedSize / 1000000;
                String progressString = ((int)(totalMegaBytes * totalProgress)) + "/" + ((int)totalMegaBytes) + " mb";
                onProgressStringUpdate.Invoke(progressString);
            }

            if (currentOverallState == OverallDownloadState.STARTING)
            {
                // The group counts as STARTED once every file's path appears in the map; with no
                // files this passes at once.
                bool areAllDownloadsStarted = true;

                foreach (var file in files.Keys)
                {
                    if (!currentDownloads.ContainsKey(file.localPath))
                    {
                        areAllDownloadsStarted = false;
                        break;
                    }
                }

                if (areAllDownloadsStarted)
                {
                    currentOverallState = OverallDownloadState.STARTED;
                }
            }

            if(currentOverallState == OverallDownloadState.CANCELLING)
            {
                // The reverse check: CANCELLED is reached only when no file of the group is still
                // listed.
                bool areAllDownloadsCanceled = true;

                foreach (var file in files.Keys)
                {
                    if (currentDownloads.ContainsKey(file.localPath))
                    {
                        areAllDownloadsCanceled = false;
                        break;
                    }
                }

                if (areAllDownloadsCanceled)
                {
                    currentOverallState = OverallDownloadState.CANCELLED;
                }
            }
        }

        /// <summary>
        /// Rebuilds each file's state from the map and the disk, then resumes the group if any file
        /// is still transferring, or finishes it if all are done. A file counts as finished only
        /// while the map lists it at 100 and VerifyExists agrees; a file on disk whose entry is
        /// gone is set to NONE.
        /// </summary>
        private void SyncDownloadStatus()
        {
            // The keys are copied so the loop can assign files[file] without enumerating the
            // dictionary it changes.
            var keys = new List<SceneFileMetaData>(files.Keys);
            bool atLeastOneDownloadInProgress = false;
            // Starts false for an empty group, so an empty group is never treated as cached.
            bool allFilesCached = keys.Count > 0;

            foreach (var file in keys)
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
                        allFilesCached = false;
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
                        bool isDownloading = currentDownloads.ContainsKey(file.localPath);

                        if (isDownloading)
                        {
                            files[file] = DownloadState.STARTED;
                            atLeastOneDownloadInProgress = true;
                        }
                        else
                        {
                            files[file] = DownloadState.NONE;
                        }
                    }

                    allFilesCached = false;
                }
            }

            // If all files are cached, ValidateAll starts Finish unless a cancel is under way.
            // Otherwise, if anything is still transferring, the group restarts: every file not
            // FINISHED, including those set to NONE above, gets a new DownloadFile coroutine. If
            // neither holds, the overall state is unchanged.
            if (allFilesCached)
            {
                ValidateAll();
            }
            else if (atLeastOneDownloadInProgress)
            {
                onStartDownloading.Invoke();
                currentOverallState = OverallDownloadState.STARTING;

                totalExpectedSize = 0;
                foreach (var file in keys)
                {
                    totalExpectedSize += file.size;

                    var downloadState = files[file];

                    if (downloadState != DownloadState.FINISHED)
                    {
                        files[file] = DownloadState.STARTED;
                        StartCoroutine(DownloadFile(file));
                    }
                }
            }
        }

        public bool IsInDownloading()
        {
            // True in every state but NONE, so FINISHED and CANCELLED count as well.
            return currentOverallState != OverallDownloadState.NONE;
        }

        public override void ToggleDownloadState()
        {
            // An inactive object cannot start coroutines, which both branches below need.
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (currentOverallState == OverallDownloadState.CANCELLING || currentOverallState == OverallDownloadState.STARTING)
            {
                return; //ignore input till we're in a real state
            }

            // NONE or CANCELLED starts the group; STARTED and FINISHED both go to CancelAll as a
            // user cancel.
            if (currentOverallState == OverallDownloadState.NONE || currentOverallState == OverallDownloadState.CANCELLED)
            {
                StartDownloads();
            }
            else
            {
                CancelAll(true);
            }
        }

        public override void SetAssetName(String packName)
        {
            this.assetName = packName;
        }

        public override void SetMaterial(Material material)
        {
            this.progressBar.material = material;
        }

        public override void AddFile(SceneFileMetaData file)
        {
            file.EnsureURLIsEncoded();

            // Registering the same file again resets it to NONE; the parent directory is created
            // so the transfer can write to localPath.
            files[file] = DownloadState.NONE; //wait to be told hey keep going with this.

            if(!Directory.GetParent(file.localPath).Exists)
            {
                Directory.GetParent(file.localPath).Create();
            }
        }

        internal void _ResetState()
        {
            // Resets only the overall state; per-file states and the map are left as they are.
            currentOverallState = OverallDownloadState.NONE;
        }

        public void ClearFiles()
        {
            // Leaves the overall state and totalExpectedSize unchanged.
            files.Clear();
        }

        /// <summary>
        /// True when at least one file is missing according to VerifyExists; an empty group needs
        /// nothing.
        /// </summary>
        public override bool CheckDownloadRequired()
        {
            //check if any of the modules are NOT present

            int downloadsRequired = 0;

            foreach (var file in files.Keys)
            {
                if (!file.VerifyExists())
                {
                    downloadsRequired++;
                }
            }

            return (downloadsRequired > 0);
        }

        public int GetFileCount()
        {
            return files.Count;
        }

        /// <summary>
        /// If any file is missing, every file in the group is downloaded again, including those
        /// already present, and each counts toward totalExpectedSize. If none is missing,
        /// Finish(true) reports completion with totalExpectedSize left at 0 and without success
        /// logging.
        /// </summary>
        public override void StartDownloads()
        {
            LogDownloadStarted();
            downloadStartedTime = Time.realtimeSinceStartup;
            bool downloadsNeeded = CheckDownloadRequired();

            totalExpectedSize = 0;

            if (downloadsNeeded)
            {
                onStartDownloading.Invoke();
                currentOverallState = OverallDownloadState.STARTING;

                var keys = files.Keys.ToList();
                foreach (var file in keys)
                {
                    totalExpectedSize += file.size;

                    files[file] = DownloadState.STARTED;
                    StartCoroutine(DownloadFile(file));
                }
            }
            else
            {
                StartCoroutine(Finish(true));
            }
        }

        /// <summary>
        /// Sums the bytes done over the files listed in the map and divides by the group total.
        /// With files of 1,000,000 and 3,000,000 bytes, the first at 50% and the second unlisted,
        /// the result is 500000 / 4000000 = 0.125. A file whose entry was removed, as the WWW path
        /// does after writing, adds nothing, so the fraction can fall back.
        /// </summary>
        private float GetTotalProgress()
        {
            long runningCount = 0;

            var keys = files.Keys.ToList();
            foreach (var file in keys)
            {
                float progress = 0f;

                if (currentDownloads.ContainsKey(file.localPath))
                {
                    progress = (float)currentDownloads[file.localPath];
                    // The map holds percent, hence the division by 100; each file's share is
                    // truncated to a whole byte count.
                    runningCount += (int)(file.size * progress / 100f);
                }
            }

            return (float)runningCount / totalExpectedSize;
        }

        private IEnumerator DownloadFile(SceneFileMetaData file)
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                var www = new WWW(file.url);
                
                while (!www.isDone)
                {
                    yield return null;
                    // Progress is written as percent after each frame's yield, matching the units
                    // of the Android map.
                    currentDownloads[file.localPath] = www.progress * 100f;
                }

                // The old file is replaced with the full response, and the map entry is removed
                // before the size check.
                File.Delete(file.localPath);
                File.WriteAllBytes(file.localPath, www.bytes);
                currentDownloads.Remove(file.localPath);
                ValidateDownload(file);
            }
            else
            {
                AndroidJavaObject currentActivity = AndroidUtils.GetCurrentActivity();
                // The service receives the activity, source URL and target path; from then on,
                // progress arrives only through the receiver's map, which Update pulls.
                downloadAndSaveService.CallStatic("execute", currentActivity, file.url, file.localPath);
                currentActivity.Dispose();

                // Polls every 0.1 s until the map lists the file at 100 or CancelAll marks it
                // CANCELLED; validation runs in both cases and returns at once for a cancelled
                // file.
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
        /// True only while the map lists the path at exactly 100; TryGetValue leaves 0 for an
        /// absent path, so a removed entry also reads as not finished.
        /// </summary>
        bool IsDownloadFinished(SceneFileMetaData file)
        {
            bool exists = false;
            double percentage = 0;
            exists = currentDownloads.ContainsKey(file.localPath); //if it's not here, it either hasn't started, or it finished. assume failed downloads have been automatically removed

            currentDownloads.TryGetValue(file.localPath, out percentage);

            return (exists && percentage == 100);
        }

        /// <summary>
        /// A file that is not in the group is reported as not cancelled.
        /// </summary>
        bool IsDownloadCancelled(SceneFileMetaData file)
        {
            if (!files.ContainsKey(file))
            {
                return false;
            }

            return (files[file] == DownloadState.CANCELLED);
        }

        void ValidateDownload(SceneFileMetaData file)
        {
            // The check runs as its own coroutine so it can wait for the file to appear.
            StartCoroutine(_ValidateDownload(file));
        }

        IEnumerator _ValidateDownload(SceneFileMetaData file)
        {
            // The file must still be in files, since the indexer throws for a missing key. A
            // cancelled file is skipped without raising a failure.
            if (files[file] == DownloadState.CANCELLED)
            {
                yield break;
            }

            File.Exists(file.localPath);

            FileInfo fileInfo = new FileInfo(file.localPath);
            fileInfo.Refresh();

            // A missing file gets one more check after a second; if it is still missing,
            // onDownloadFail fires and CancelAll logs the group as failed.
            if (!fileInfo.Exists)
            {
                yield return new WaitForSeconds(1f);
                fileInfo.Refresh();

                if (!fileInfo.Exists)
                {
                    onDownloadFail.Invoke();
                    CancelAll(false);
                    yield break;
                }
            }

            long sizeOnDisk = fileInfo.Length;
            long correctSize = file.size;
            // The size on disk must match exactly: an expected 1,048,576 against 1,048,575 on disk
            // leaves a difference of 1 and fails the group, and a larger file fails too.
            long difference = correctSize - sizeOnDisk;

            if (difference == 0)
            {
                // The file is marked first so that ValidateAll counts it.
                files[file] = DownloadState.FINISHED;
                ValidateAll();
            }
            else
            {
                onDownloadFail.Invoke();
                CancelAll(false);
            }
        }

        /// <summary>
        /// Returns at the first file not FINISHED unless a cancel is in progress, and returns
        /// anyway when one is. So Finish starts only when every file is FINISHED outside a cancel,
        /// and an empty group goes straight to Finish.
        /// </summary>
        void ValidateAll()
        {
            foreach (var kvp in files)
            {
                var state = kvp.Value;

                if (state == DownloadState.FINISHED)
                {
                    //yay
                }
                else
                {
                    if (currentOverallState == OverallDownloadState.CANCELLED || currentOverallState == OverallDownloadState.CANCELLING)
                    {
                        //yay
                    }
                    else
                    {
                        return; //can't be finished yet
                    }
                }
            }

            if (currentOverallState == OverallDownloadState.CANCELLED || currentOverallState == OverallDownloadState.CANCELLING)
            {
                return;
            }
            else
            {
                StartCoroutine(Finish(false));
            }
        }

        /// <summary>
        /// Runs as a coroutine, polling every 100 ms, until none of the files is listed with the
        /// receiver. It throws if one is still listed below 100.
        /// </summary>
        IEnumerator Finish(bool cachedDownload)
        {
            // Setting FINISHED first stops Update's progress reports and sends a later
            // ToggleDownloadState to CancelAll.
            currentOverallState = OverallDownloadState.FINISHED;

            var keys = files.Keys.ToList();
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject currentActivity = AndroidUtils.GetCurrentActivity();
                foreach (var file in keys)
                {
                    // The same service call as a transfer, with "!" in the URL slot, made once per
                    // file in the group.
                    downloadAndSaveService.CallStatic("execute", currentActivity, "!", file.localPath);
                }
                currentActivity.Dispose();
            }

            while(true)
            {
                bool allFilesAreFinished = true;

                // Pulls directly on each pass instead of waiting for Update's frame interval.
                PullCurrentDownloads();

                foreach (var file in keys)
                {
                    // Only the first listed file is examined per pass; an exception ends the
                    // coroutine, so none of the events below fire.
                    if (currentDownloads.ContainsKey(file.localPath))
                    {
                        double percentage;
                        if (currentDownloads.TryGetValue(file.localPath, out percentage) && percentage < 100)
                        {
                            throw new InvalidOperationException("Incorrect download state: " + file.localPath + " percentage: " + percentage);
                        }

                        allFilesAreFinished = false;
                        break;
                    }
                }

                if(allFilesAreFinished)
                {
                    break;
                }
                else
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // onStopDownloading fires before onFinishDownloading, then DOWNLOAD_COMPLETED is
            // posted; a cached group skips the success logging.
            onStopDownloading.Invoke();
            onFinishDownloading.Invoke();
            NotificationManager.Invoke(DOWNLOAD_COMPLETED);
            if (!cachedDownload)
            {
                LogDownloadSucceeded();
            }
        }

        private float GetTimingFromDownloadStart()
        {
            // downloadStartedTime is set only in StartDownloads, so a group resumed through
            // SyncDownloadStatus is timed from that earlier value, or from 0 if none was set.
            return Time.realtimeSinceStartup - downloadStartedTime;
        }

        void CancelAll(bool userInteraction)
        {
            // A user cancel is logged as Canceled; anything else is logged as Failed.
            if (userInteraction)
            {
                LogDownloadCanceled();
            }
            else
            {
                LogDownloadFailed();
            }


            onStopDownloading.Invoke();
            // CANCELLING makes ToggleDownloadState ignore input until Update sees no file listed
            // and moves to CANCELLED.
            currentOverallState = OverallDownloadState.CANCELLING;

            // enough java magic for today
            AndroidJavaObject currentActivity = AndroidUtils.GetCurrentActivity();
            // Without an activity the service is not called and no file is marked, so the state
            // stays CANCELLING until no file remains in the map.
            if (currentActivity != null)
            {
                var keys = files.Keys.ToList();
                foreach (var file in keys)
                {
                    // Every path, finished ones included, goes to the service with string.Empty in
                    // the URL slot; only unfinished files are marked CANCELLED, which stops their
                    // DownloadFile loops and skips their validation.
                    downloadAndSaveService.CallStatic("execute", currentActivity, string.Empty, file.localPath);

                    // don't cancel cached files
                    if (files[file] == DownloadState.FINISHED)
                    {
                        continue;
                    }

                    files[file] = DownloadState.CANCELLED;
                }

                currentActivity.Dispose();
            }
        }
    }
}
