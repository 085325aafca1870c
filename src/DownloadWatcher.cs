using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;
using EVDELIA.Android;
using EVDELIA.iOS;

public class DownloadWatcher : MonoBehaviour
{
    /// <summary>
    /// Update pulls Android progress once Time.frameCount exceeds the last pull by more than this,
    /// so every sixth frame: a pull at frame 10 is followed by one at frame 16.
    /// </summary>
    private const int UPDATE_FRAME_INTERVAL = 5;
    /// <summary>
    /// Java classes for the native Android downloader and its progress receiver, loaded once in
    /// Awake and shared by every instance.
    /// </summary>
    private static AndroidJavaClass downloadAndSaveService;
    private static AndroidJavaClass downloadReceiver;
    public UnityEvent onStartDownloading;
    /// <summary>
    /// Receives overall progress from 0 to 1 every frame while the state is STARTING or STARTED;
    /// onProgressStringUpdate gets the same progress as a megabyte string.
    /// </summary>
    public FloatEvent onProgressUpdate;
    public StringEvent onProgressStringUpdate;
    public UnityEvent onStopDownloading;
    public UnityEvent onFinishDownloading;
    public UnityEvent onDownloadFail;
    /// <summary>
    /// Per-file state; CANCELLED here is what stops a file's polling coroutine and makes its size
    /// check return without doing anything.
    /// </summary>
    private Dictionary<SceneFileMetaData, DownloadState> files = new Dictionary<SceneFileMetaData, DownloadState>();
    /// <summary>
    /// Sum of file.size in bytes over all files, set when downloads start and used as the progress
    /// denominator.
    /// </summary>
    private long totalExpectedSize;
    /// <summary>
    /// STARTING and CANCELLING are transitional: ToggleDownloadState ignores requests until Update
    /// sees every file running or every file stopped.
    /// </summary>
    private OverallDownloadState currentOverallState = OverallDownloadState.NONE;
    private string assetName;
    private float downloadStartedTime;

    enum DownloadState
    {
        NONE,
        STARTED,
        CANCELLED,
        FINISHED
    }

    enum OverallDownloadState
    {
        NONE,
        STARTING,
        STARTED,
        CANCELLING,
        CANCELLED,
        FINISHED
    }

    /// <summary>
    /// Static, as is currentDownloads below, so the poll interval and the progress table are shared
    /// by all watchers; the table maps each file's localPath to a percentage from 0 to 100.
    /// </summary>
    static int lastDownloadUpdate = 0;

    // Download id to percentage downloaded
    static Dictionary<string, double> currentDownloads = new Dictionary<string, double>();

    void Awake()
    {
        // Only Android needs the Java classes; on other platforms they stay null, and every call
        // to them is behind an Android check.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (downloadAndSaveService == null)
            {
                downloadAndSaveService = new AndroidJavaClass("com.cydafen.androidutils.services.DownloadAndSaveService");
                downloadReceiver = new AndroidJavaClass("com.cydafen.androidutils.services.DownloadReceiver");
            }
        }
    }

    void OnEnable()
    {
        // Update runs first so that, if the poll interval has passed, the table is fresh before
        // SyncDownloadStatus reads it.
        Update();
        SyncDownloadStatus();
    }

    private void PullCurrentDownloads()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            // Replaces the whole table with the receiver's JSON; a null or empty reply keeps the
            // previous contents.
            var currentDownloadsStr = downloadReceiver.CallStatic<string>("getCurrentDownloadsJson");
            if (!string.IsNullOrEmpty(currentDownloadsStr))
            {
                currentDownloads = JsonConvert.DeserializeObject<Dictionary<string, double>>(currentDownloadsStr);
            }
        }
    }

    void Update()
    {
        if (Time.frameCount > lastDownloadUpdate + UPDATE_FRAME_INTERVAL)
        {
            PullCurrentDownloads();
            lastDownloadUpdate = Time.frameCount;
        }

        if (currentOverallState == OverallDownloadState.STARTED || currentOverallState == OverallDownloadState.STARTING)
        {
            // Progress is clamped to 0..1; with 25,600,000 expected bytes totalMb is 25, because
            // the division is done on longs, and half done shows "12/25 mb".
            var proportion = GetTotalProgress();
            proportion = Mathf.Clamp(proportion, 0, 1);
            onProgressUpdate.Invoke(proportion);
            float totalMb = totalExpectedSize / 1000000L;
            string progressString = $"{(int)(proportion * totalMb)}/{(int)totalMb} mb";
            onProgressStringUpdate.Invoke(progressString);
        }

        if(currentOverallState == OverallDownloadState.STARTING)
        {
            // Verify that everything is actually downloading.
            var allOn = true;
            foreach (var file in files.Keys)
            {
                // On platforms other than Android and iPhone neither test applies, so the state
                // becomes STARTED on the first check.
                if ((Application.platform == RuntimePlatform.Android && !currentDownloads.ContainsKey(file.localPath)) || (Application.platform == RuntimePlatform.IPhonePlayer && !iOSUtilities.isDownloading(file.localPath)))
                {
                    allOn = false;
                    break;
                }
            }

            if (allOn)
            {
                currentOverallState = OverallDownloadState.STARTED;
            }
        }

        // Mirrors the check above: the state becomes CANCELLED only when none of the files is
        // still reported running, and at once on other platforms.
        if (currentOverallState == OverallDownloadState.CANCELLING)
        {
            var allOff = true;
            foreach(var file in files.Keys)
            {
                if ((Application.platform == RuntimePlatform.Android && currentDownloads.ContainsKey(file.localPath)) || (Application.platform == RuntimePlatform.IPhonePlayer && iOSUtilities.isDownloading(file.localPath)))
                {
                    allOff = false;
                    break;
                }
            }

            if (allOff)
            {
                currentOverallState = OverallDownloadState.CANCELLED;
            }
        }
    }

    /// <summary>
    /// Reattaches to downloads that may still be running natively when the component is enabled
    /// again. Each file is marked FINISHED if reported done and its size verifies, STARTED if still
    /// running, and NONE otherwise. If every file is FINISHED it goes straight to ValidateAll; if
    /// any is running it re-enters STARTING and restarts coroutines for each unfinished file, which
    /// also resubmits NONE files to the native downloader.
    /// </summary>
    private void SyncDownloadStatus()
    {
        bool foundStarted = false;
        bool foundNone = false;
        var allFiles = new List<SceneFileMetaData>(files.Keys);
        foreach (var file in allFiles)
        {
            bool isFinished = IsDownloadFinished(file);
            if (isFinished)
            {
                bool validSize = file.VerifyExists();

                if (validSize)
                {
                    files[file] = DownloadState.FINISHED;
                    continue;
                }
                else
                {
                    files[file] = DownloadState.NONE;
                    foundNone = true;
                }
            }
            else if(IsDownloadCancelled(file))
            {
                files[file] = DownloadState.NONE;
                foundNone = true;
            }
            else
            {
                // Android and other platforms read the shared table; iPhone asks the native side
                // instead.
                bool found = currentDownloads.ContainsKey(file.localPath);

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    found = iOSUtilities.isDownloading(file.localPath);
                }

                if (found)
                {
                    files[file] = DownloadState.STARTED;
                    foundStarted = true;
                }
                else
                {
                    files[file] = DownloadState.NONE;
                }
                // Set whether or not the file is running, so the ValidateAll path is taken only
                // when every file finished and verified.
                foundNone = true;
            }
        }

        // An empty file set takes neither branch and leaves the state unchanged.
        if (!foundNone && allFiles.Count > 0)
        {
            ValidateAll();
        }
        else if (foundStarted)
        {
            onStartDownloading.Invoke();

            currentOverallState = OverallDownloadState.STARTING;
            totalExpectedSize = 0;
            foreach (var file in allFiles)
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


    /// <summary>
    /// True in every state but NONE, including FINISHED and CANCELLED.
    /// </summary>
    public bool IsInDownloading()
    {
        return currentOverallState != OverallDownloadState.NONE;
    }

    public void ToggleDownloadState()
    {
        if (!gameObject.activeSelf)
        {
            // Can't start a download if it's abandoned.
            return;
        }

        // Requests made during a transitional state are dropped, not queued.
        if (currentOverallState == OverallDownloadState.CANCELLING || currentOverallState == OverallDownloadState.STARTING)
        {
            return;
        }

        if (currentOverallState == OverallDownloadState.NONE || currentOverallState == OverallDownloadState.CANCELLED)
        {
            StartDownloads();
        }
        else
        {
            // STARTED and FINISHED both lead to a cancel; on iPhone that also deletes files
            // already finished.
            CancelAll(true);
        }
    }

    public void SetAssetName(string packName)
    {
        assetName = packName;
    }

    public void AddFile(SceneFileMetaData file)
    {
        // Escaped in place only once, as the same metadata object comes back on every add.
        file.EnsureURLIsEncoded();
        // Dictionary.Add throws if an equal key is already present; a new file starts at NONE.
        files.Add(file, DownloadState.NONE);

        // Create necessary subdirs.

        if (!Directory.GetParent(file.localPath).Exists)
        {
            Directory.GetParent(file.localPath).Create();
        }
    }

    internal void _ResetState()
    {
        // Only the overall state is reset; per-file states keep their values.
        currentOverallState = OverallDownloadState.NONE;
    }

    public void ClearFiles()
    {
        files.Clear();
    }

    /// <summary>
    /// True if at least one file fails VerifyExists; an empty set needs no download.
    /// </summary>
    public bool CheckDownloadRequired()
    {
        int missedFileCount = 0;
        foreach (var file in files.Keys)
        {
            if (!file.VerifyExists())
            {
                missedFileCount++;
            }
        }
        return missedFileCount > 0;
    }

    public int GetFileCount()
    {
        return files.Count;
    }

    private void StartDownloads()
    {
        downloadStartedTime = Time.time;
        bool downloadRequired = CheckDownloadRequired();
        totalExpectedSize = 0;

        // When anything is missing, every file is downloaded again, including ones already on
        // disk, and each gets STARTED and its own coroutine.
        if (downloadRequired)
        {
            onStartDownloading.Invoke();

            currentOverallState = OverallDownloadState.STARTING;
            var allFiles = files.Keys.ToList();
            foreach (var file in allFiles)
            {
                totalExpectedSize += file.size;
                files[file] = DownloadState.STARTED;
                StartCoroutine(DownloadFile(file));

            }
        }
        else
        {
            // Already downloaded.  Just finish.
            StartCoroutine(Finish(true));
        }
    }

    /// <summary>
    /// Android entries are percentages, so a 4,000,000-byte file at 25 contributes 1,000,000 bytes;
    /// iPhone reports bytes directly; other platforms add nothing, so their progress stays 0.
    /// </summary>
    private float GetTotalProgress()
    {
        long cumulativeSize = 0;
        var allFiles = files.Keys.ToList();
        foreach (var file in allFiles)
        {
            var percentage = 0f;

            if (Application.platform == RuntimePlatform.Android)
            {
                if (currentDownloads.ContainsKey(file.localPath))
                {
                    percentage = (float)currentDownloads[file.localPath];
                    cumulativeSize += (long)(file.size * percentage / 100);
                }
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                long currentSize = iOSUtilities.countOfBytesDownloadedToFile(file.localPath);
                cumulativeSize += currentSize;
            }
        }

        // totalExpectedSize has been set by StartDownloads or SyncDownloadStatus before Update
        // calls this.
        return (float)cumulativeSize / totalExpectedSize;
    }

    private IEnumerator DownloadFile(SceneFileMetaData file)
    {
        // Platforms without a native downloader fetch with WWW, publish progress from 0 to 100 in
        // the same table the Android receiver fills, and drop the entry once the file is written.
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // Manually download.
            var www = new WWW(file.url);
            while (!www.isDone)
            {
                yield return null;
                currentDownloads[file.localPath] = www.progress * 100;
            }
            // WWW does NOT overwrite.
            File.Delete(file.localPath);
            File.WriteAllBytes(file.localPath, www.bytes);

            ValidateDownload(file);
            currentDownloads.Remove(file.localPath);
        }
        else
        {
            // Native Download.
            if(Application.platform == RuntimePlatform.Android)
            {
                var unityActivity = AndroidUtils.GetCurrentActivity();
                downloadAndSaveService.CallStatic("execute", unityActivity, file.url, file.localPath);
                unityActivity.Dispose();
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                iOSUtilities.startDownload(file.url, file.localPath);
            }
            // Polls every 0.1 s until the file is reported done or its state becomes CANCELLED;
            // ValidateDownload runs either way and returns early for cancelled files.
            while (!IsDownloadFinished(file))
            {
                if (IsDownloadCancelled(file))
                {
                    // Nothing to do here.
                    break;
                }
                yield return new WaitForSeconds(.1f);
            }

            ValidateDownload(file);
        }
    }

    /// <summary>
    /// On Android a file is done only when it is listed at exactly 100 percent. On iPhone, a file
    /// at 100 percent counts as done once the native side reports success or failure, so a failure
    /// also ends the wait and is left to the size check. On other platforms the result is always
    /// false.
    /// </summary>
    private bool IsDownloadFinished(SceneFileMetaData file)
    {
        bool present = false;
        double percentage = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            present = currentDownloads.ContainsKey(file.localPath);
            currentDownloads.TryGetValue(file.localPath, out percentage);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            present = iOSUtilities.isDownloading(file.localPath);
            percentage = iOSUtilities.proportionOfFileDownloaded(file.localPath) * 100;
            if(present && percentage == 100)
            {
                // Download is slow, but technically done.
                bool done = iOSUtilities.downloadDidSucceed(file.localPath);
                bool failed = iOSUtilities.downloadDidFail(file.localPath);
                return done || failed;
            }
        }
        return present && percentage == 100;
    }

    private bool IsDownloadCancelled(SceneFileMetaData file)
    {
        // Files not in the map are never treated as cancelled.
        if (!files.ContainsKey(file))
        {
            return false;
        }

        return files[file] == DownloadState.CANCELLED;
    }

    private void ValidateDownload(SceneFileMetaData file)
    {
        // I wonder if the android downloader will atomically update.... but we want to check the real size.
        StartCoroutine(_ValidateDownload(file));
    }

    /// <summary>
    /// Runs as a coroutine so that a file not yet visible gets one more second before counting as
    /// failed. A file passes only if its length equals file.size exactly: 1000 expected and 998 on
    /// disk give a difference of 2, which fires onDownloadFail and cancels everything.
    /// </summary>
    private IEnumerator _ValidateDownload(SceneFileMetaData file)
    {
        if (files[file] == DownloadState.CANCELLED)
        {
            // Do not bother.
            yield break;
        }

        var fileExists = File.Exists(file.localPath);
        var fileInfo = new FileInfo(file.localPath);
        fileInfo.Refresh();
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

        var sizeOnDisk = fileInfo.Length;
        var correctSize = file.size;
        var difference = correctSize - sizeOnDisk;

        if (difference == 0)
        {
            // File size matches.  Likely this file is okay.
            files[file] = DownloadState.FINISHED;
            // Each success re-checks the whole set, so the last file to pass triggers Finish.
            ValidateAll();
        }
        else
        {
            onDownloadFail.Invoke();
            CancelAll(false);
        }
    }

    /// <summary>
    /// Finishes only if every file is FINISHED and no cancel is under way; an empty set finishes at
    /// once. While cancelling, the loop never returns early, but the check below still blocks
    /// Finish.
    /// </summary>
    private void ValidateAll()
    {
        foreach (var entry in files)
        {
            var state = entry.Value;
            if (state != DownloadState.FINISHED && currentOverallState != OverallDownloadState.CANCELLED && currentOverallState != OverallDownloadState.CANCELLING)
            {
                return;
            }
        }

        if (currentOverallState != OverallDownloadState.CANCELLED && currentOverallState != OverallDownloadState.CANCELLING)
        {
            // Only finish if we haven't cancelled.
            StartCoroutine(Finish(false));
        }
    }

    /// <summary>
    /// Sets FINISHED first, which stops Update's progress events and makes a later toggle cancel;
    /// cachedDownload is true when nothing had to be downloaded.
    /// </summary>
    private IEnumerator Finish(bool cachedDownload)
    {
        currentOverallState = OverallDownloadState.FINISHED;
        if (Application.platform == RuntimePlatform.Android)
        {
            var unityActivity = AndroidUtils.GetCurrentActivity();

            // For bookkeeping, tell Android we downloaded those files.
            var filesLocal = files.Keys.ToList();
            foreach (var file in filesLocal)
            {
                // "!" is passed in place of a URL for each file; the loop below then waits until
                // the receiver no longer lists any of them.
                downloadAndSaveService.CallStatic("execute", unityActivity, "!", file.localPath);
            }
            unityActivity.Dispose();

            // Polls every 100 ms with no timeout, yielding between polls, until the receiver drops
            // every file.
            while (true)
            {
                bool allFinished = true;
                PullCurrentDownloads();

                foreach (var file in filesLocal)
                {
                    if (currentDownloads.ContainsKey(file.localPath))
                    {
                        var percentage = 0.0;
                        if (currentDownloads.TryGetValue(file.localPath, out percentage))
                        {
                            // A file still listed below 100 percent throws, which ends this
                            // coroutine before the stop and finish events are raised.
                            if (percentage < 100)
                            {
                                // Can't throw a unity error, because unity thinks that destroys the activity.
                                throw new InvalidOperationException("Incorrect download state: " + file.localPath + " percentage: " + percentage);
                            }
                        }
                        allFinished = false;
                        break;
                    }
                }

                if (allFinished)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            // Successfully removed from service.
        }

        onStopDownloading.Invoke();
        onFinishDownloading.Invoke();

        if (!cachedDownload)
        {
            var duration = Time.time - downloadStartedTime;
        }
        
    }

    /// <summary>
    /// Moves to CANCELLING, which Update turns into CANCELLED once no file is reported running;
    /// userInteraction is true for a user toggle and false after a failed size check.
    /// </summary>
    private void CancelAll(bool userInteraction)
    {
        if (userInteraction)
        {
            var duration = Time.time - downloadStartedTime;
        }
        else
        {
            var duration = Time.time - downloadStartedTime;
        }

        // onStopDownloading fires before any native cancel is issued.
        onStopDownloading.Invoke();

        currentOverallState = OverallDownloadState.CANCELLING;
        // On other platforms no download is stopped and file states are left as they are;
        // ValidateAll then declines to finish because the state is cancelling or cancelled.
        if (Application.platform == RuntimePlatform.Android)
        {
            var unityActivity = AndroidUtils.GetCurrentActivity();
            // Without an activity nothing is sent and per-file states stay as they were.
            if (unityActivity != null)
            {
                var allFiles = files.Keys.ToList();
                foreach (var file in allFiles)
                {
                    // Every file, finished or not, is sent to the service with an empty URL; only
                    // unfinished ones are marked CANCELLED, which breaks their polling loops.
                    downloadAndSaveService.CallStatic("execute", unityActivity, string.Empty, file.localPath);
                    if (files[file] == DownloadState.FINISHED)
                    {
                        // We don't cancel a file that's already been downloaded.
                        continue;
                    }
                    else
                    {
                        files[file] = DownloadState.CANCELLED;
                    }
                }
                unityActivity.Dispose();
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var allFiles = files.Keys.ToList();
            foreach (var file in allFiles)
            {
                // Each download is cancelled natively, and finished files are deleted from disk,
                // so a later start has to fetch them again.
                iOSUtilities.cancelDownload(file.localPath);
                if (files[file] == DownloadState.FINISHED)
                {
                    // We don't cancel a file that's already been downloaded.
                    // But we do have to delete it.
                    File.Delete(file.localPath);
                    continue;
                }
                else
                {
                    files[file] = DownloadState.CANCELLED;
                }
            }
        }
    }
}
