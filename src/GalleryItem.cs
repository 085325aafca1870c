using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// A swipe item that shows the image or video file at its position in PreviewFileUtility.
/// </summary>
public class GalleryItem : SwipeScrollItem {

    public UnityEvent onVideoPause;
    public UnityEvent onIsImage;
    public RawImage image;
    public MediaPlayerCtrl video;

    /// <summary>
    /// Stays true until loading has started. While it is true, OnEnable does a full Refresh instead
    /// of only re-pausing and rescaling.
    /// </summary>
    private bool refreshPreview = true;
    private Coroutine largePreviewPause;
    private Coroutine largeImageLoad;


    public override void OnPositionUpdate() {
        if (gameObject.activeInHierarchy) {
            Refresh();
        } else {
            // Inactive objects cannot start coroutines, so the reload waits for OnEnable.
            refreshPreview = true;
        }
    }


    public void OnScrollParentRotate() {
        SetAspectRatio();
    }
    

    public void OnEnable() {
        if (refreshPreview) {
            Refresh();
        } else {
            string filePath = PreviewFileUtility.GetFile(position);
            if (PreviewFileUtility.IsFileVideo(filePath)) {
                PauseLargePreview();
            }
            SetAspectRatio();
        }
    }

    public void Refresh() {
        if (Application.platform != RuntimePlatform.Android) {
            return;
        }
        // Sometimes the position update doesn't happen in time and the item gets called before the rest is updated.
        if (position >= PreviewFileUtility.GetFilesLength()) {
            return;
        }

        // A new video is about to be shown, so we want to stop the pause before loading the new one, otherwise it can stack pause calls in error
        if (largePreviewPause != null)
            StopCoroutine(largePreviewPause);
        // Likewise a slower load of the file shown before must not finish over the new one.
        if (largeImageLoad != null)
            StopCoroutine(largeImageLoad);

        // Always unload video because it uses a surface from a prefab shared with this script.
        video.UnLoad();

        // Hide everything, we'll re-show the one we need below
        video.gameObject.SetActive(false);
        image.gameObject.SetActive(false);

        string filePath = PreviewFileUtility.GetFile(position);

        if (filePath != null) {
            if (PreviewFileUtility.IsFileVideo(filePath)) {
                video.gameObject.SetActive(true);
                video.OnReady = new MediaPlayerCtrl.VideoReady(OnVideoReady);
                PauseLargePreview();
                video.Load("file://" + filePath);
                refreshPreview = false;
            } else {
                onIsImage.Invoke();
                image.gameObject.SetActive(true);
                // The preview item gets called before it's active, but a Coroutine can only
                // be started from an active monobehaviour.
                if (gameObject.activeInHierarchy) {
                    largeImageLoad = StartCoroutine(LoadLargeImage(filePath));
                    // When inactive, refreshPreview stays true so OnEnable loads the image later.
                    refreshPreview = false;
                }
            }
        }
    }

    internal IEnumerator LoadLargeImage(string filePath) {
        PreviewManager.ByteLoader loader = new PreviewManager.ByteLoader();
        yield return loader.Load(filePath);
        // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(loader.fileData);
        // The texture of the file shown before is released, as nothing else holds it.
        if (image.texture != null)
            Destroy(image.texture);
        image.texture = texture;
        SetAspectRatio();
    }


    public void SetAspectRatio() {

        string filePath = PreviewFileUtility.GetFile(position);

        // This check handles a bug where some large images would preview with an incorrect aspect ratio
        if (PreviewFileUtility.IsFileVideo(filePath)) {
            _SetAspectRatio(video.transform, video.GetVideoWidth(), video.GetVideoHeight());
        } else if (image.texture != null) {
            _SetAspectRatio(image.transform, image.texture.width, image.texture.height);
        }
    }
    private void _SetAspectRatio(Transform transform, int width, int height) {
        Resolution userResolution = ResolutionUtility.currentResolution;
        transform.localScale = Vector3.one;
        // Example: 1080x1920 gives 0.5625, so x scales to 0.5625² ≈ 0.316. For 1920x1080, y scales
        // to 0.316. A square image takes the landscape branch with scale 1.
        float texAspectRatio = ((float)width / (float)height);
        float texInverseAspectRatio = ((float)height / (float)width);
        float resolutionAspectRatio = ((float)userResolution.width / (float)userResolution.height);
        if (texAspectRatio != resolutionAspectRatio) {
            if (texAspectRatio < texInverseAspectRatio) { // Portrait
                transform.localScale = new Vector3(texAspectRatio * texAspectRatio, 1, 1);
            } else { // Landscape
                transform.localScale = new Vector3(1, texInverseAspectRatio * texInverseAspectRatio, 1);
            }
        }
    }

    private void PauseLargePreview() {
        // Only one pause coroutine may run at a time.
        if (largePreviewPause != null)
            StopCoroutine(largePreviewPause);
        if (gameObject.activeInHierarchy)
            largePreviewPause = StartCoroutine(_PauseLargePreview());
    }

    /// <summary>
    /// Runs every frame, firing onVideoPause while the video plays. Once paused, it rescales and
    /// rewinds, and it only stops if the video is still paused one frame after the seek.
    /// </summary>
    private IEnumerator _PauseLargePreview(bool newContent = false) {
        while (true) {
            if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                onVideoPause.Invoke();
            }
            if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) {
                SetAspectRatio();
                video.SeekTo(0);
                yield return null;
                if (video.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) {
                    yield break;
                }
            }
            yield return null;
        }
    }

    private void OnVideoReady() {
        onVideoPause.Invoke();
    }


}
