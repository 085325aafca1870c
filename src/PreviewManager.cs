/*
 * Keeps a small preview of the newest media file and a swipeable gallery of all files in step with
 * the list that PreviewFileUtility reloads. The small preview refreshes only on Android, and it
 * loads file 0 as an image, reading the bytes on a worker thread. Deleting from the gallery only
 * hides the file and offers an Undo toast through OldToastManager. The file leaves the disk only
 * when that toast is dismissed without a click.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;
using System.Threading;

public class PreviewManager : MonoBehaviour
{
    public static PreviewManager instance { get; private set; }

    public RawImage previewImageSmall;
    public MediaPlayerCtrl previewVideoSmall;
    public OnDemandSwipeScrollController galleryScroll;
    public UnityEvent onGalleryShow;
    public UnityEvent onGalleryHide;
    public UnityEvent onNewImageAdded;
    public UnityEvent onVideoStartLoading;
    public UnityEvent onVideoLoaded;
    public UnityEvent onImageLoaded;
    
    private bool isLargePreviewActive;
    private Coroutine largePreviewPause;

    void Start()
    {
        // A second manager removes only its own component and leaves instance pointing at the
        // first.
        if (PreviewManager.instance != null)
        {
            Debug.LogError("DUPLICATE PREVIEW MANAGERS CREATED!!!");
            Destroy(this);
            return;
        }
        PreviewManager.instance = this;
        
        SetSmallPreview();
        PreviewFileUtility.ReloadAllMediaFiles();
        galleryScroll.ReloadChildren(PreviewFileUtility.GetFilesLength(), true);
    }

    /// <summary>
    /// Unity calls this both on gaining and on losing focus, so the media list reloads each time.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        SetSmallPreview();
    }

    public void SetSmallPreview()
    {
        this.SetSmallPreview(false);
    }

    /// <summary>
    /// Does nothing off Android. When forceNewFile is false, the result of reloading the media list
    /// decides whether listeners are told about a new file, which the small preview then shows.
    /// </summary>
    private void SetSmallPreview(bool forceNewFile)
    {
        if(Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        bool newFile = forceNewFile;
        if(!forceNewFile)
        {
            newFile = PreviewFileUtility.ReloadAllMediaFiles();
        }
        
        if(newFile)
        {
            // The listener call waits one frame in InvokeNewImageLoaded, while the newest file,
            // index 0, starts loading.
            StartCoroutine(InvokeNewImageLoaded());
            StartCoroutine(LoadSmallImage(PreviewFileUtility.GetFile(0)));
        }
    }

    public void ClearSmallPreview()
    {
        previewVideoSmall.gameObject.SetActive(false);
        previewImageSmall.gameObject.SetActive(false);
    }

    public void WaitToSetSmallPreivew()
    {
        StartCoroutine(_WaitToSetSmallPreivew());
    }

    /// <summary>
    /// Polls the media list every 0.3 s, up to four times or about 1.2 s, and stops early once a
    /// reload reports new files. Either way it then forces the small preview to load file 0.
    /// </summary>
    IEnumerator _WaitToSetSmallPreivew()
    {
        bool newFiles = false;
        int count = 0;

        do
        {
            yield return new WaitForSeconds(0.3f);
            newFiles = PreviewFileUtility.ReloadAllMediaFiles();
            count++;
        }
        while(!newFiles & count < 4);

        SetSmallPreview(true);
    }

    public void OpenLargePreview()
    {
        onGalleryShow.Invoke();
        
        PreviewFileUtility.ReloadAllMediaFiles();
        // With no files, the gallery is hidden again straight after onGalleryShow, so listeners
        // see show and then hide.
        if(PreviewFileUtility.GetFilesLength() > 0)
        {
            galleryScroll.ReloadChildren(PreviewFileUtility.GetFilesLength(), true);
        }
        else
        {
            CloseLargePreview();
        }
    }

    public void CloseLargePreview()
    {
        onGalleryHide.Invoke();
    }

    IEnumerator InvokeNewImageLoaded()
    {
        yield return null;
        onNewImageAdded.Invoke();
    }

    public class ByteLoader
    {
        internal bool done = false;
        internal byte[] fileData;
        internal string path;

        /// <summary>
        /// Runs on the worker thread. done is set after the read, or at once when the file is
        /// missing, which leaves fileData unset.
        /// </summary>
        internal void _Load()
        {
            if (File.Exists(path))
            {
                fileData = File.ReadAllBytes(path);
            }
            done = true;
        }

        internal IEnumerator Load(string pathIn)
        {
            done = false;
            path = pathIn;
            new Thread(new ThreadStart(_Load)).Start();
            // The coroutine checks done once a frame, so the main thread keeps running during the
            // read.
            while (!done)
            {
                yield return null;
            }
        }
    }

    internal IEnumerator LoadSmallImage(string filePath)
    {
        var bLoader = new ByteLoader();
        yield return bLoader.Load(filePath);

        // The 2x2 size is a placeholder, because LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bLoader.fileData);
        previewImageSmall.texture = tex;
    }

    public void ShareCurrentPreview()
    {
        string file = PreviewFileUtility.GetFile(galleryScroll.selectedItem);
        string mime = "image/*";

        // Only a name ending in .mp4 is shared as video; anything else goes out as an image.
        if(file.EndsWith(".mp4"))
        {
            mime = "video/*";
        }
        
        EVDELIA.Android.AndroidUtils.CreateShareIntent(file, mime);
    }

    public void DeleteCurrentPreviewFile()
    {
        int deletedIndex = galleryScroll.selectedItem;
        string deletedPreview = PreviewFileUtility.GetFile(deletedIndex);

        // The file is only hidden from the list here so that Undo can put it back.
        PreviewFileUtility.HideFileInList(deletedPreview);

        int newSize = PreviewFileUtility.GetFilesLength();
        if(newSize > 0)
        {
            galleryScroll.ReloadChildren(newSize, false);
        }
        else
        {
            CloseLargePreview();
        }

        // Runs when the toast goes away without a click: it deletes the file and tells the gallery
        // about it.
        System.Action permanatelyDelete = delegate
        {
            File.Delete(deletedPreview);
            PreviewFileUtility.NotifyGalleryAboutFile(deletedPreview);
        };
        // Undo reinserts the file at its old index. newSize is the count after hiding, so a
        // gallery closed by the delete stays closed. Otherwise the gallery snaps to the restored
        // item and reloads with the fresh count.
        System.Action undelete = delegate
        {
            PreviewFileUtility.ShowFileInList(deletedIndex, deletedPreview);
            if(newSize > 0)
            {
                galleryScroll.SnapInstantly(deletedIndex);
                newSize = PreviewFileUtility.GetFilesLength();
                galleryScroll.ReloadChildren(newSize, false);
            }
        };
        OldToastManager.instance.DisplayToast("File deleted", "Undo", permanatelyDelete, undelete);
    }
}
