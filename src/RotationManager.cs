/*
 * Turns the physical device orientation into a screen orientation, keeping the last handled value
 * in a static field that Update compares against every frame. Each handled change sets
 * Screen.orientation, rechecks the resolution, fires one of three orientation events and calls
 * Rotate(false) on every OnScreenRotate in the scene. Face up, face down and upside-down portrait
 * never move the screen. Start and ForceRefreshOrientation fold upside-down into portrait.
 */
using UnityEngine;
using UnityEngine.Events;

public class RotationManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and every reader of orientation share one value. It holds the last
    /// orientation this class acted on, which can be one that left the screen unchanged.
    /// </summary>
    private static DeviceOrientation _orientation;
    public static DeviceOrientation orientation { get { return _orientation; } }

    public UnityEvent onOrientationChangedLandscapeLeft;
    public UnityEvent onOrientationChangedLandscapeRight;
    public UnityEvent onOrientationChangedPortrait;

    void Start()
    {
        // At start, any value that is neither landscape nor portrait, such as FaceUp or Unknown,
        // falls to the default branch and forces portrait.
        _orientation = Input.deviceOrientation;
        if (_orientation == DeviceOrientation.PortraitUpsideDown)
        {
            _orientation = DeviceOrientation.Portrait;
        }

        switch (_orientation)
        {
            case DeviceOrientation.LandscapeLeft:
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                ResolutionUtility.VerifyResolution();
                EVDELIA.Android.Log.e("Orientation", "CHANGED TO LandscapeLeft");
                onOrientationChangedLandscapeLeft.Invoke();
                break;
            case DeviceOrientation.LandscapeRight:
                Screen.orientation = ScreenOrientation.LandscapeRight;
                ResolutionUtility.VerifyResolution();
                EVDELIA.Android.Log.e("Orientation", "CHANGED TO LandscapeRight");
                onOrientationChangedLandscapeRight.Invoke();
                break;
            case DeviceOrientation.Portrait:
                Screen.orientation = ScreenOrientation.Portrait;
                ResolutionUtility.VerifyResolution();
                EVDELIA.Android.Log.e("Orientation", "CHANGED TO Portrait");
                onOrientationChangedPortrait.Invoke();
                break;
            default:
                Screen.orientation = ScreenOrientation.Portrait;
                ResolutionUtility.VerifyResolution();
                EVDELIA.Android.Log.e("Orientation", "FORCE PORTRAIT orientation: " + _orientation);
                onOrientationChangedPortrait.Invoke();
                break;
        }

        // Start does the same refresh as SwitchOrientation but leaves the camera untouched.
        OnScreenRotate[] everythingOrientable = FindObjectsOfType<OnScreenRotate>();
        foreach (OnScreenRotate orientableThing in everythingOrientable)
        {
            orientableThing.Rotate(false);
        }
    }

    void Update()
    {
        // Trace: with Portrait stored, the device turns to LandscapeLeft, the stored value becomes
        // LandscapeLeft and the screen follows. Laying the device flat then returns early, and
        // LandscapeLeft stays stored.
        if (Input.deviceOrientation == _orientation)
        {
            //No orientation change needs to be handled.
            return;
        }

        // ignore Face up and face down orientation
        if (Input.deviceOrientation == DeviceOrientation.FaceUp || Input.deviceOrientation == DeviceOrientation.FaceDown)
        {
            return;
        }

        // ignore Portrait upside down orientation
        if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown && _orientation == DeviceOrientation.Portrait)
        {
            return;
        }

        // handle Portrait orientation exception transitioning from Portrait upside down orientation
        if (Input.deviceOrientation == DeviceOrientation.Portrait && _orientation == DeviceOrientation.PortraitUpsideDown)
        {
            // Upside-down was stored from landscape and left the screen there, so coming back to
            // portrait switches the screen.
            _orientation = DeviceOrientation.Portrait;
            SwitchOrientation();
            return;
        }

        // Unknown is stored here too. SwitchOrientation leaves the screen alone for it but still
        // rotates the OnScreenRotate objects.
        _orientation = Input.deviceOrientation;
        SwitchOrientation();
    }

    void ForceRefreshOrientation()
    {
        _orientation = Input.deviceOrientation;
        if (_orientation == DeviceOrientation.PortraitUpsideDown)
        {
            _orientation = DeviceOrientation.Portrait;
        }

        SwitchOrientation(); 
    }

    /// <summary>
    /// The forced value lasts only until the device reports something else. For example, forcing
    /// landscape while the device is held in portrait is switched back to portrait by the next
    /// Update.
    /// </summary>
    public void ForceChangeToPortrait()
    {
        _orientation = DeviceOrientation.Portrait;
        SwitchOrientation();
    }

    public void ForceChangeToLandscape()
    {
        _orientation =  DeviceOrientation.LandscapeLeft;
        SwitchOrientation();
    }

    /// <summary>
    /// Rereads the device and folds upside-down into portrait before switching.
    /// </summary>
    public void SwitchToCurrentOrientation()
    {
        ForceRefreshOrientation();
    }

    void SwitchOrientation()
    {
        // Looked up by name on every call. The camera transform is changed only when Tango is not
        // Present.
        GameObject mainCamera = GameObject.Find("Obdemex_MainCamera_NoTango");
        // Unknown, upside-down, face up and face down leave the screen and camera as they are, but
        // the OnScreenRotate loop below still runs.
        switch (_orientation)
        {
            case DeviceOrientation.LandscapeLeft:
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                ResolutionUtility.VerifyResolution();
                
                //If the system is detected to be cursor mode, handle some exceptions.
                if (TangoPresentController.GetTangoState() != TangoPresentController.TangoState.Present)
                {
                    // Camera roll per orientation: 0 degrees for LandscapeLeft, 180 for
                    // LandscapeRight and 90 for Portrait.
                    mainCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                }

                EVDELIA.Android.Log.e("Orientation", "CHANGED TO LandscapeLeft");
                onOrientationChangedLandscapeLeft.Invoke();
                break;
            case DeviceOrientation.LandscapeRight:
                Screen.orientation = ScreenOrientation.LandscapeRight;
                ResolutionUtility.VerifyResolution();
                
                //If the system is detected to be cursor mode, handle some exceptions.
                if (TangoPresentController.GetTangoState() != TangoPresentController.TangoState.Present)
                {
                    mainCamera.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                }

                EVDELIA.Android.Log.e("Orientation", "CHANGED TO LandscapeRight");
                onOrientationChangedLandscapeRight.Invoke();
                break;
            case DeviceOrientation.Portrait:
                Screen.orientation = ScreenOrientation.Portrait;
                ResolutionUtility.VerifyResolution();

                //If the system is detected to be cursor mode, handle some exceptions.
                if (TangoPresentController.GetTangoState() != TangoPresentController.TangoState.Present)
                {
                    mainCamera.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                }

                EVDELIA.Android.Log.e("Orientation", "CHANGED TO Portrait");
                onOrientationChangedPortrait.Invoke();
                break;
            case DeviceOrientation.Unknown:
            case DeviceOrientation.PortraitUpsideDown:
            case DeviceOrientation.FaceUp:
            case DeviceOrientation.FaceDown:
                break;
            default:
                EVDELIA.Android.Log.e("Orientation", "Ignore orientation change: " + _orientation);
                break;
        }

        OnScreenRotate[] everythingOrientable = GameObject.FindObjectsOfType<OnScreenRotate>();
        foreach (OnScreenRotate orientableThing in everythingOrientable)
        {
            orientableThing.Rotate(false);
        }
    }
}
