/*
 * Relays named UI actions to UnityEvents wired in the inspector, so buttons and scripts call one
 * method and the scene decides what reacts. Panels the back button can close register a named
 * entry with OldBackButtonManager when shown, and that entry's callback is the matching hide
 * method. Each hide clears the same key before firing its event. Loading fires onApplicationLoad
 * at once and onApplicationLoadNextFrame one frame later.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIManager : MonoBehaviour
{
    [Header("On Load")]
    public UnityEvent onAwake;
    /// <summary>
    /// Set only by _ApplicationLoad, and read only by Awake.
    /// </summary>
    bool isApplicationLoaded;
    public UnityEvent onStart;
    public UnityEvent onApplicationLoad;
    public UnityEvent onApplicationLoadNextFrame;
    [Header("Actor Drawer")]
    [Space(10)]
    public UnityEvent actorDrawerShowActorDrawer;
    public UnityEvent actorDrawerHideActorDrawer;
    public UnityEvent actorDrawerSwapToMainActorMenu;
    public UnityEvent actorDrawerSwapToSingleActorMenu;
    public UnityEvent actorDrawerOpenAndSwapToSingleActorMenu;
    [Header("Recording Controls")]
    [Space(10)]
    public UnityEvent recordingShowRecordingControls;
    public UnityEvent recordingonHideRecordingControls;
    public UnityEvent recordingEnableRecordingButton;
    public UnityEvent recordingDisableRecordingButton;
    [Space(10)]
    [Header("Gallery")]
    public UnityEvent galleryShowGallery;
    public UnityEvent galleryShowVideoPreview;
    public UnityEvent galleryHideGallery;
    [Space(10)]
    [Header("Help Tips")]
    public UnityEvent helpTipsShow;
    public UnityEvent helpTipsHide;
    [Space(10)]
    [Header("Settings Page")]
    public UnityEvent settingsPageShow;
    public UnityEvent settingsPageHide;
    [Space(10)]
    [Header("Action Button")]
    public UnityEvent actionButtonSwapToShare;
    public UnityEvent actionButtonSwapToMain;
    public UnityEvent actionButtonSwapToCloseDrawer;
    public UnityEvent actionButtonSwapToOpenDrawer;
    [Header("Actor Controls")]
    [Space(10)]
    public UnityEvent actorControlsNoActor;
    public UnityEvent actorControlsActorsInScene;
    public UnityEvent actorControlsActorSelected;
    public UnityEvent actorControlsSwapToPlay;
    public UnityEvent actorControlsSwapToPause;

    /// <summary>
    /// Static, so it is shared by every instance. Set by _ActorDrawerShow,
    /// _ActorDrawerOpenAndSwapToSingleActorMenu and _ActorDrawerHide.
    /// </summary>
    public static bool actorDrawerOpen = false;

    public void _ApplicationLoad()
    {
        isApplicationLoaded = true;
        onApplicationLoad.Invoke();
        // The second event comes from a coroutine on this component, so it needs the object
        // active.
        StartCoroutine(_OnApplicationLoadNextFrame());
    }

    IEnumerator _OnApplicationLoadNextFrame()
    {
        yield return null;
        onApplicationLoadNextFrame.Invoke();
    }

    public void _ActorDrawerShow()
    {
        actorDrawerShowActorDrawer.Invoke();
        // A back press runs _ActorDrawerHide, which clears this key, fires the hide event and
        // resets actorDrawerOpen.
        OldBackButtonManager.AddToBackStack("HideActorDrawer", delegate { _ActorDrawerHide(); });
        actorDrawerOpen = true;
    }

    public void _ActorDrawerHide()
    {
        OldBackButtonManager.ClearFromBackStack("HideActorDrawer");
        actorDrawerHideActorDrawer.Invoke();
        actorDrawerOpen = false;
    }

    public void _ActorDrawerSwapToMainActorMenu()
    {
        actorDrawerSwapToMainActorMenu.Invoke();
    }

    public void _ActorDrawerSwapToSingleActorMenu()
    {
        actorDrawerSwapToSingleActorMenu.Invoke();
    }

    public void _ActorDrawerOpenAndSwapToSingleActorMenu()
    {
        actorDrawerOpenAndSwapToSingleActorMenu.Invoke();
        // Uses the same key as _ActorDrawerShow, so either way of opening is undone by the same
        // hide method.
        OldBackButtonManager.AddToBackStack("HideActorDrawer", delegate { _ActorDrawerHide(); });
        actorDrawerOpen = true;
    }

    public void _RecordingControlsShow()
    {
        recordingShowRecordingControls.Invoke();
    }

    public void _RecordingControlsHide()
    {
        recordingonHideRecordingControls.Invoke();
    }

    public void _RecordingEnableRecordingButton()
    {
        recordingEnableRecordingButton.Invoke();
    }

    public void _RecordingDisableRecordingButton()
    {
        recordingDisableRecordingButton.Invoke();
    }

    public void _GalleryShow()
    {
        galleryShowGallery.Invoke();
        OldBackButtonManager.AddToBackStack("HideGallery", delegate { _GalleryHide(); });
    }

    public void _GalleryShowVideoPreview()
    {
        galleryShowVideoPreview.Invoke();
        // Shares the HideGallery key with _GalleryShow, so both views close through _GalleryHide.
        OldBackButtonManager.AddToBackStack("HideGallery", delegate { _GalleryHide(); });
    }

    public void _GalleryHide()
    {
        OldBackButtonManager.ClearFromBackStack("HideGallery");
        galleryHideGallery.Invoke();
    }

    public void _HelpTipsShow()
    {
        helpTipsShow.Invoke();
        OldBackButtonManager.AddToBackStack("HideHelpTips", delegate { _HelpTipsHide(); });
    }

    public void _HelpTipsHide()
    {
        OldBackButtonManager.ClearFromBackStack("HideHelpTips");
        helpTipsHide.Invoke();
    }

    public void _SettingsPageShow()
    {
        settingsPageShow.Invoke();
        OldBackButtonManager.AddToBackStack("HideSettingsPage", delegate { _SettingsPageHide(); });
    }

    public void _SettingsPageHide()
    {
        OldBackButtonManager.ClearFromBackStack("HideSettingsPage");
        settingsPageHide.Invoke();
    }

    public void _ActionButtonSwapToShare()
    {
        actionButtonSwapToShare.Invoke();
    }

    public void _ActionButtonSwapToMain()
    {
        actionButtonSwapToMain.Invoke();
    }

    public void _ActionButtonSwapToCloseDrawer()
    {
        actionButtonSwapToCloseDrawer.Invoke();
    }

    public void _ActionButtonSwapToOpenDrawer()
    {
        actionButtonSwapToOpenDrawer.Invoke();
    }

    public void _ActorControlsNoActor()
    {
        actorControlsNoActor.Invoke();
    }

    public void _ActorControlsActorInScene()
    {
        actorControlsActorsInScene.Invoke();
    }

    public void _ActorControlsSingleActorSelected()
    {
        actorControlsActorSelected.Invoke();
    }

    public void _ActorControlsSwapToPlay()
    {
        actorControlsSwapToPlay.Invoke();
    }

    public void _ActorControlsSwapToPause()
    {
        actorControlsSwapToPause.Invoke();
    }

    void Awake()
    {
        // onAwake is skipped only if _ApplicationLoad has already run on this instance.
        if (!isApplicationLoaded)
        {
            onAwake.Invoke();
        }
    }

    void Start()
    {
        // Unlike onAwake, onStart fires regardless of load state.
        onStart.Invoke();
    }
}
