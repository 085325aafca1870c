/*
 * Drives the login screen: once the intro has started, each frame draws a full-screen quad whose
 * material shows a gradient, swapped for the device camera feed once authorization is granted,
 * with rotation and UV matrices fitted to the screen. Start wires up the UI, starts the camera and
 * intro coroutines, connects the Google sign-in client, and when the PlayerPrefs flag is unset
 * begins unpacking bundled scene files. The unpack coroutine gives each pack's missing files to a
 * worker thread and polls it every frame; the two share only a mutex-guarded file counter, and the
 * sign-in button stays disabled meanwhile. Login and logout callbacks are queued to
 * MainThreadDispatcher, which updates the buttons and welcome text.
 */
using UnityEngine;
using System.Collections;
using EVDELIA;
using EVDELIA.Android;

using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Threading;
public class OnboardScreen : MonoBehaviour {
    /// <summary>
    /// Guards currentFilesNum, which the copy worker thread increments while the CopyAllCachedData
    /// coroutine reads it for the progress bar.
    /// </summary>
    private object mutex = new object();
    const string defaultWelcomeMessage = "Welcome, to enjoy please login first.";
    const string displayNameWelcomeMessage = "Welcome, {0}!";
    const string urlTermsAndConditions = "http://app-site.example/obdemex/terms";
    const string urlPrivacyPolicy = "http://app-site.example/obdemex/privacy";

    GoogleAnalyticsV3 GA;

    Mesh quad;
    Material backgroundMaterial;
    Shader backgroundShader;
    Texture backgroundTexture;

    float timer;
    GameObject buttonSignin;
    GameObject buttonSignout;

    Text welcomeText;

    /// <summary>
    /// Stays false until StartAnimation has waited out its delay; until then Update only advances
    /// the timer and draws nothing.
    /// </summary>
    private bool animStarted ;
    /// <summary>
    /// Set by the API client callbacks, or directly in Start when the client is already connected;
    /// the sign-in and sign-out handlers return at once while it is false.
    /// </summary>
    private bool loginAPIReady;

    WebCamTexture webcamTexture;

    private Animator logoAnimator;
    private Animator actorAnimator;
    private Animator uiAnimator;
    private Animator evdeliaAnimator;

    /// <summary>
    /// Progress is currentFilesNum over totalFilesNum: the total comes from the prepackaged
    /// manifest, and the current count grows only for files actually written.
    /// </summary>
    private int totalFilesNum;
    private int currentFilesNum;
    private float copyingCacheStart;
    public GameObject unpackMessage;
    private GameObject unpackProgress;
    private Slider unpackProgressSlider;
    private string assetStreamingFolder;

    /// <summary>
    /// Builds a quad spanning -1 to 1 in x and y at z = 1, split into triangles 0-1-2 and 2-3-0,
    /// with UVs mapping its corners onto the 0..1 texture square.
    /// </summary>
    static Mesh GenerateQuad()
    {
        var v = new Vector3[] {
            new Vector3( 1, 1, 1),
            new Vector3(-1, 1, 1),
            new Vector3(-1,-1, 1),
            new Vector3( 1,-1, 1)
        };

        var u0 = new Vector2[] {
            new Vector2(1,1), new Vector2(0,1), new Vector2(0,0), new Vector2(1,0)
        };

        var t = new int[] {
            0, 1, 2, 2, 3, 0
        };

        var m = new Mesh() { vertices = v, uv = u0, triangles = t };
        return m;
    }

    // Use this for initialization
    void Start () {
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
        assetStreamingFolder = Application.streamingAssetsPath;
        Screen.orientation = ScreenOrientation.Portrait;

        quad = GenerateQuad();

        backgroundShader = Resources.Load<Shader>("_temp/fullscreen_gradient");
        backgroundMaterial = new Material(backgroundShader);
        backgroundTexture = Resources.Load<Texture2D>("_temp/login_gradient");
        backgroundTexture.wrapMode = TextureWrapMode.Clamp;
        // Both slots start with the gradient; StartWebcam later replaces only _texMain with the
        // camera feed.
        backgroundMaterial.SetTexture("_texMain", backgroundTexture);
        backgroundMaterial.SetTexture("_texGrad", backgroundTexture);

        timer = 0;
        buttonSignout = GameObject.Find("ButtonSignout");
        buttonSignin  = GameObject.Find("ButtonSignin");

        welcomeText = GameObject.Find("WelcomeText").GetComponent<Text>();
        welcomeText.text = OnboardScreen.defaultWelcomeMessage;

        // The progress slider and its message are children of the sign-in button, so deactivating
        // that button object hides them too.
        unpackProgress = buttonSignin.transform.FindChild("UnpackSlider").gameObject;
        unpackProgressSlider = unpackProgress.GetComponent<Slider>();
        unpackMessage = buttonSignin.transform.FindChild("UnpackSlider/UnpackMessage").gameObject;

        buttonSignout.SetActive(false);
        buttonSignin.SetActive(true);

        // The coroutine runs up to its first yield immediately and later writes into
        // backgroundMaterial, which is why the material is created above first.
        StartCoroutine(StartWebcam());

        logoAnimator = GameObject.Find ("UICanvas/Logo").GetComponent<Animator> ();
        actorAnimator = GameObject.Find ("WrestlerActor").GetComponent<Animator> ();
        uiAnimator = GameObject.Find ("UICanvas").GetComponent<Animator> ();
        evdeliaAnimator = GameObject.Find ("Main Camera").GetComponent<Animator> ();
        animStarted = false;

        StartCoroutine(StartAnimation(0.5f));

        // When the client is already connected, no connection callback will fire, so readiness is
        // set here instead.
        if (!GoogleSignin.IsAPIClientConnected()) {
            GoogleSignin.CreateAPIClient(runAfterApiConnected,runAfterApiConnectionFailed);
        } else {
            loginAPIReady = true;
        }

        // A missing flag reads as 0, which means the bundled files have not been copied yet.
        if (PlayerPrefs.GetInt (ObdemexConsts.IS_CACHE_FILE_COPIED_KEY, 0) <= 0) {
            // Only the Image and Button components are turned off, not the button object, so its
            // child slider stays visible while the button cannot be clicked.
            buttonSignin.GetComponent<Image> ().enabled = false;
            buttonSignin.GetComponent<Button> ().enabled = false;
            unpackProgress.SetActive (true);

            StartCoroutine (CopyAllCachedData ());
        }else
        {
            buttonSignin.GetComponent<Image> ().enabled = true;
            buttonSignin.GetComponent<Button> ().enabled = true;
            unpackProgress.SetActive(false);
        }
    }

    /// <summary>
    /// Stops the camera so the device is released when this screen is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (webcamTexture) {
            webcamTexture.Stop();
            webcamTexture = null;
        }

    }

    void runAfterApiConnectionFailed() {
        Debug.Log("API Connection Failed");
        loginAPIReady = false;
    }

    void runAfterApiConnected() {
        Debug.Log("API Connection Succeeded");
        loginAPIReady = true;
    }

    /// <summary>
    /// EvdeliaRender components stay disabled during the delay, so nothing renders before the intro
    /// animations start together.
    /// </summary>
    IEnumerator StartAnimation(float time) {
        EvdeliaRender[] renders = GameObject.FindObjectsOfType<EvdeliaRender> ();
        foreach (EvdeliaRender render in renders) {
            render.enabled = false;
        }

        yield return new WaitForSeconds (time);

        foreach (EvdeliaRender render in renders) {
            render.enabled = true;
        }

        logoAnimator.Play ("logo_start");
        uiAnimator.Play ("uianim_firstscreen");
        actorAnimator.Play ("actoranim_firstscreen");
        evdeliaAnimator.Play ("hvranim_firstscreen");

        animStarted = true;
    }

    IEnumerator StartWebcam() {
        // Waits for the user's answer to the combined camera and microphone request. Only if
        // authorization is then reported does it start the default device and put its texture into
        // _texMain.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam | UserAuthorization.Microphone);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam | UserAuthorization.Microphone)) {
            webcamTexture = new WebCamTexture();
            webcamTexture.Play();
            backgroundMaterial.SetTexture("_texMain", webcamTexture);
        }
    }

    /// <summary>
    /// Runs on a background thread over one pack's checklist. Each file is read from the streaming
    /// assets folder through WWW, which is polled every 10 ms until it is done or reports an error.
    /// Non-empty data is written to localPath and counted under the mutex; failed or empty reads
    /// are skipped and not counted.
    /// </summary>
    void CopyLocalCachedDataWorker(object o)
    {
        List<SceneFileMetaData> sceneFileMetaDataChecklist = (List<SceneFileMetaData>)o;
        for (int i = 0; i < sceneFileMetaDataChecklist.Count; i++) {

            SceneFileMetaData sceneFileMetaData = sceneFileMetaDataChecklist [i];
            string url = assetStreamingFolder + "/" + sceneFileMetaData.localRelPath;

            try {
                WWW fileData = new WWW(url);
                while(!fileData.isDone) {
                    if(!String.IsNullOrEmpty(fileData.error)) {
                        Debug.LogError("Fetch url: " + url + " failed");
                        break;
                    }

                    Thread.Sleep(10);
                }

                if (fileData.bytes != null && fileData.bytes.Length > 0) {
                    // The directory is the path up to its last '/', so a/b/c.hvrs gives a/b;
                    // CreateDirectory also makes any missing parents and does nothing if the
                    // directory exists.
                    string dirPath = sceneFileMetaData.localPath.Substring (0, sceneFileMetaData.localPath.LastIndexOf ('/'));
                    System.IO.Directory.CreateDirectory (dirPath);
                    System.IO.File.WriteAllBytes (sceneFileMetaData.localPath, fileData.bytes);
                    lock(mutex)
                    {
                        currentFilesNum++;
                    }
                }

                fileData.Dispose();
            }catch(OutOfMemoryException) {
                //ok, try again
                i--;
                // With i stepped back, the loop retries this same file after a one-second pause
                // and a forced garbage collection.
                Thread.Sleep(1000);
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Handles packs one at a time. For each pack manifest it gathers the files whose local path
    /// does not exist yet and gives them to a new worker thread. It waits for that thread to finish
    /// before moving to the next pack, updating the slider once per frame in the meantime.
    /// </summary>
    IEnumerator CopyAllCachedData() {
        copyingCacheStart = Time.time;
        lock (mutex) {
            currentFilesNum = 0;
        }
        // The files missing in all packs, each of which must be copied for the unpack to be done.
        int missingFilesNum = 0;

        TextAsset manifestTextAsset = Resources.Load<TextAsset> (ObdemexPaths.PREPACKGED_JSON_PATH);
        OfflineContentManifest contentManifest = Newtonsoft.Json.JsonConvert.DeserializeObject<OfflineContentManifest>(manifestTextAsset.text);
        // This manifest total is the denominator for progress across all packs, not just the
        // current one.
        totalFilesNum = (int)contentManifest.totalFileCount;

        TextAsset[] textAssets = Resources.LoadAll<TextAsset> (ObdemexPaths.PACKAGE_MANIFEST_FOLDER);
        foreach (TextAsset textAsset in textAssets) {
            String packJson = textAsset.text;
            Debug.Log ("Pack JSON: " + packJson);
            ObdemexAssetPack assetPack = Newtonsoft.Json.JsonConvert.DeserializeObject<ObdemexAssetPack> (packJson);

            List<SceneFileMetaData> sceneFileMetaDataChecklist = new List<SceneFileMetaData>();
            foreach (ObdemexAsset asset in assetPack.actionLists) {
                foreach (SceneDescriptor sceneDescriptor in asset.scenes) {
                    List<SceneFileMetaData> sceneFileMetaDataList = sceneDescriptor.GetFiles();
                    foreach (SceneFileMetaData sceneFileMetaData in sceneFileMetaDataList) {

                        // This must run before the existence check, because that check looks at
                        // localPath.
                        sceneFileMetaData.UpdateLocalPath(sceneDescriptor);

                        if (!System.IO.File.Exists(sceneFileMetaData.localPath)) {
                            sceneFileMetaDataChecklist.Add(sceneFileMetaData);
                        } else {
                            Debug.Log ("File exists, skip: " + sceneFileMetaData.localPath);
                        }
                    }
                }
            }

            missingFilesNum += sceneFileMetaDataChecklist.Count;
            // The bar drops to its 0.1 floor here before the first poll of this pack's worker.
            unpackProgressSlider.value = 0.1f;
            Thread copyThread = new Thread (CopyLocalCachedDataWorker);
            copyThread.Start(sceneFileMetaDataChecklist);

            // Join(16) blocks this frame for at most 16 ms; while the thread is still running, the
            // slider is refreshed and the coroutine yields to the next frame.
            while (!copyThread.Join (16)) {
                lock (mutex) {
                    // For example, 30 files written out of 120 gives 0.25; values below 0.1,
                    // including 0 at the start, are raised to 0.1 so the bar never looks empty.
                    float percentage = (float)currentFilesNum / totalFilesNum;
                    percentage = Mathf.Clamp (percentage, 0.1f, 1.0f);
                    unpackProgressSlider.value = percentage;
                }
                yield return null;
            }
        }

        // Set only after all packs finish with every missing file copied, so an interrupted or
        // failed unpack runs again on the next launch.
        if (currentFilesNum == missingFilesNum)
            PlayerPrefs.SetInt(ObdemexConsts.IS_CACHE_FILE_COPIED_KEY, 1);
        Debug.Log ("CopyAllCachedData exit");

        // Elapsed seconds since the coroutine began, logged as milliseconds, so 2.5 s becomes
        // 2500.
        float usedTime = Time.time - copyingCacheStart;
        if (GA != null) {
            GA.LogTiming ("Generic", (long)(usedTime*1000.0f), "Extract cached files", "OBB");
        }
        // Restores the sign-in button and hides the slider whether or not the flag was set.
        buttonSignin.GetComponent<Image> ().enabled = true;
        buttonSignin.GetComponent<Button> ().enabled = true;
        unpackProgress.SetActive(false);
    }
	// Update is called once per frame
	void Update () {
        timer += Time.deltaTime;

        if (!animStarted) {
            return;
        }

        // The camera image is rotated by its reported videoRotationAngle about Vector3.back before
        // the shader samples it.
        if (webcamTexture)
        {
            Matrix4x4 mat = Matrix4x4.TRS(
                Vector3.zero, 
                Quaternion.AngleAxis(webcamTexture.videoRotationAngle, Vector3.back),
                Vector3.one
            );

            backgroundMaterial.SetMatrix("_matGlobal", mat);

            // webcamTexture is always in landscape mode (3:2)
            float aspectRatio = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;

            // compute webcamTexture uv

            int heightPixel = webcamTexture.height;
            int widthPixel = webcamTexture.width;

            // Android: normal portrait : 3:2 videoRotationAngle=0
            // Android: reversed landscape : 3:2 videoRotationAngle = 180

            // iOS: front facing landscape : 3:2 videoRotationAngle = 270
            // iOS: front facing portrait : 2:3 videoRotationAngle = 0

            int heightWidthPixel = (int)(heightPixel / aspectRatio);
            // Compares the camera height, scaled by the screen aspect, with the camera width to
            // decide which texture axis to crop. For example, a 1080x1920 screen (aspect 0.5625)
            // with a 640x480 feed gives 480 / 0.5625 = 853, which is greater than 640, so the
            // branch below crops height.
            if (heightWidthPixel > widthPixel) {
                // Continuing the example: 0.5625 * 640 = 360, so UVheight = 360 / 480 = 0.75, and
                // the offset (1 - 0.75) / 2 = 0.125 keeps the middle 75 percent of v.
                int contentQuadWidthPixel = (int)(aspectRatio * widthPixel);
                float UVheight = (float)contentQuadWidthPixel / heightPixel;
                Matrix4x4 matUV = Matrix4x4.TRS(
                    new Vector3(0, (1.0f - UVheight) * 0.5f, 0),
                    Quaternion.identity,
                    new Vector3(1, UVheight, 1)
                );                                          

                backgroundMaterial.SetMatrix("_matUV", matUV);

            } else {
                // For example, a 1920x1080 screen (aspect about 1.78) with a 640x480 feed gives
                // 480 / 1.78 = 270, so UVwidth = 270 / 640 ≈ 0.42, centered at an offset of about
                // 0.29.
                int contentQuadHeightPixel = heightWidthPixel;
                float UVwidth = (float)contentQuadHeightPixel / widthPixel;

                Matrix4x4 matUV = Matrix4x4.TRS(
                    new Vector3((1.0f - UVwidth) * 0.5f, 0,  0),
                    Quaternion.identity,
                    new Vector3(UVwidth, 1, 1)
                );

                backgroundMaterial.SetMatrix("_matUV", matUV);
            }
        }

        // Drawn every frame once the intro has started, with the identity matrix on layer 0; it
        // shows the gradient alone when no camera texture exists.
        Graphics.DrawMesh(quad, Matrix4x4.identity, backgroundMaterial, 0);
	}

    /// <summary>
    /// Both buttons are hidden while the login activity runs. Success and failure are queued onto
    /// MainThreadDispatcher so the UI changes run from its queue, and the third callback does
    /// nothing.
    /// </summary>
    public void OnClickGoogleSingin() {
        if (!loginAPIReady)
            return;

        buttonSignout.SetActive(false);
        buttonSignin.SetActive(false);

        GoogleSignin.LaunchLoginActivity(
                () => {
                    MainThreadDispatcher.instance.Enqueue(runAfterLoginSucceed);
                }, 
                () => {
                    MainThreadDispatcher.instance.Enqueue(runAfterLoginFailed);
                }, 
                () => {
                    return;
                }
            );
    }

    // Dispatch Task to fire after login succeed (Unity main thread)
    void runAfterLoginSucceed() {
        Debug.Log("Login succeeded");

        // The camera is not needed after login, so it is stopped and released here the same way
        // OnDestroy does.
        if (webcamTexture)
        {
            webcamTexture.Stop();
            webcamTexture = null;
        }

        buttonSignout.SetActive(false);
        buttonSignin.SetActive(false);

        // The display name fills {0}, so the text reads Welcome, followed by the name and an
        // exclamation mark.
        welcomeText.text = string.Format(OnboardScreen.displayNameWelcomeMessage, GoogleSignin.GetDisplayName());

        // Other listeners learn of the login through NotificationManager under the
        // ON_LOGIN_SUCCEEDED key.
        Obdemex.Core.NotificationManager.Invoke(Obdemex.Login.LoginManager.ON_LOGIN_SUCCEEDED);

    }

    /// <summary>
    /// Restores the sign-in button and the default text so the user can try again.
    /// </summary>
    void runAfterLoginFailed() {
        Debug.Log("Login failed");
        buttonSignout.SetActive(false);
        buttonSignin.SetActive(true);

        welcomeText.text = OnboardScreen.defaultWelcomeMessage;
    }

    void runAfterAccessRevoked() {
        Debug.Log("Access revoked.");
        buttonSignout.SetActive(false);
        buttonSignin.SetActive(true);

        welcomeText.text = OnboardScreen.defaultWelcomeMessage;

    }

    void runAfterLogout() {
        Debug.Log("Logout succeeded");
        buttonSignout.SetActive(false);
        buttonSignin.SetActive(true);

        welcomeText.text = OnboardScreen.defaultWelcomeMessage;
    }

    /// <summary>
    /// Ignored until the API is ready; the logout callback is queued so that runAfterLogout resets
    /// the UI from the dispatcher's queue.
    /// </summary>
    public void OnClickGoogleSignout() {
        if (!loginAPIReady)
            return;
        GoogleSignin.Logout(() => {
            MainThreadDispatcher.instance.Enqueue(runAfterLogout);
        });
    }

    public void OnClickTermsAndConditions() {
        Application.OpenURL(OnboardScreen.urlTermsAndConditions);
    }

    public void OnClickPrivayPolicy() {
        Application.OpenURL(OnboardScreen.urlPrivacyPolicy);
    }

    /// <summary>
    /// Leaves without signing in by loading mainscene_v2 asynchronously, with the orientation kept
    /// at portrait.
    /// </summary>
    public void OnSkipLogin() {
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("mainscene_v2");
        Screen.orientation = ScreenOrientation.Portrait;
    }
}
