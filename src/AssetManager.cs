using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using EVDELIA.Android;

/* AssetManager
 * 
 * Class which manages all instantiable asset prefabs and ensures the Menu is showing the correct
 * collection of buttons.
 */
 
public class AssetManager : MonoBehaviour {

    /// <summary>
    /// Static, so every script reads the same reference; it stays null until something assigns it.
    /// </summary>
    public static AssetManager instance;

    // Function: Asset button
    [Header("Asset Menu")]
    public GameObject menu_MenuObject;
    public GameObject menu_ButtonSpacer;
    public GameObject genericButton;

    // Scene Descriptors
    private Dictionary<string, SceneDescriptor> sceneDescriptors = new Dictionary<string, SceneDescriptor>();

    // Asset Buttons
    private List<AssetMarker> assetButtons = new List<AssetMarker>();

    // Assset Prefabs
    private List<AssetMarker> assetMarkers = new List<AssetMarker>();

    // Scene Serialization dictionaries
    private string scenesDirectory = string.Empty;
}
