/*
 * Gathers the path and address strings the app uses: remote API endpoints built on one root,
 * Android storage folders for asset packs and scenes, and names of local folders. Each value is a
 * static property computed on every read, so the storage folders follow whatever the Android
 * storage helper returns at that moment. A helper also creates the parent directory of a file path
 * before something is written there.
 */
using UnityEngine;
using System;
using System.IO;

public class ObdemexPaths {

    ///////////////////////////////////////////////////////////////////////////////////////////////
    /// Constants and paths for remote server
    ///////////////////////////////////////////////////////////////////////////////////////////////

    public static string ASSET_PACK_REL_DIR {
        get {
            return "packs";
        }
    }
    public static string ASSET_PACK_DIR {
        get {
            // Resolves to the internal storage directory, then the assets folder, then the
            // relative pack folder; SCENE_DIR below follows the same pattern with the scene
            // folder.
            return EVDELIA.Android.AndroidFileUtils.GetInternalStorageDirectory() + "/assets/" + ASSET_PACK_REL_DIR;
        }
    }

    public static string SCENE_REL_DIR {
        get {
            return "scenes";
        }
    }
    public static string SCENE_DIR {
        get {
            return EVDELIA.Android.AndroidFileUtils.GetInternalStorageDirectory() + "/assets/" + SCENE_REL_DIR;
        }
    }

    /// <summary>
    /// Platforms other than Android and iOS get an empty prefix, so the result is just the
    /// subdirectory. The two parts are joined without a separator, so the subdirectory needs its
    /// own leading slash.
    /// </summary>
    private static string DataDirectoryWithSubdirectory(string subdirectory) {
        string dataPath = String.Empty;
        switch (Application.platform) {
            case RuntimePlatform.Android:
                dataPath = EVDELIA.Android.AndroidFileUtils.GetInternalStorageDirectory(); // Gets primary external storage.
                break;
            case RuntimePlatform.IPhonePlayer:
                dataPath = Application.persistentDataPath;
                break;
            default:
                dataPath = string.Empty;
                break;
        }
        return dataPath + subdirectory;
    }

    public static string PLACEHOLDER_THUMBNAIL {
        get {
            return "http://obdemex.example/static/img/new_site/logo.png";
        }
    }

    public static string API_ROOT {
        get {
            return "http://obdemex.example";
        }
    }

    public static string ALL_SCENES_API {
        get {
            return API_ROOT + "/api/v1/scene?clientType=tango&clientVersion=1";
        }
    }

    public static string SINGLE_SCENE_API {
        get {
            return API_ROOT + "/api/v1/scene/";
        }
    }

    public static string ALL_PACKS_API {
        get {
            return API_ROOT + "/api/v1/scene/actionPack";
        }
    }

    public static string SERVER_HAPPY_API {
        get {
            return API_ROOT + "/api/serverHappy?clientType=tango&clientVersion=1";
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////
    /// Constants and paths for local files
    ///////////////////////////////////////////////////////////////////////////////////////////////
    
    public static string PACKAGE_MANIFEST_FOLDER {
        get {
            return "PackageManifest";
        }
    }
    public static string PREPACKGED_JSON_PATH {
        get {
            return "Prepackaged";
        }
    }

    /// <summary>
    /// Creates the folder that holds the file, not the file path itself, including any missing
    /// parent levels. For a path ending in thumb.png, only its containing folders are made.
    /// </summary>
    public static void CreatePath(string path) {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
    }

}
