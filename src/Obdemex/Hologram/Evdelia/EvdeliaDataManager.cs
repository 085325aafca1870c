/*
 * Keeps the hologram packs in memory, first from .pack files on disk and then from the server
 * list, and tells listeners about changes through notifications paired with queues. Initialise
 * waits for the NetworkManager module. It then creates the EvdeliaJsonLoader that parses all JSON
 * and hosts the coroutine, and loads the local packs. The server download starts only after every
 * local parse has called back. Each loaded pack fans out into its holograms, and each hologram
 * into one request per scene; a newer scene version is merged, saved and announced through the
 * hologram's sceneUpdated delegate. Listeners answer a notification by popping the matching queue.
 */
using Obdemex.Core;
using UnityEngine;
using Obdemex.Core.Modules;
using Obdemex.Network;
using Obdemex.General;
using EVDELIA.Android;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obdemex.Hologram.Evdelia
{
    partial class EvdeliaDataManager
    {
        /// <summary>
        /// Raised once, after every local .pack file has finished parsing; the server list download
        /// is dispatched 1.5 seconds later.
        /// </summary>
        public static Notification LOCAL_CONTENT_LOADED = NotificationManager.Key();
        /// <summary>
        /// Raised once per pack put on _recentlyLoadedPacks; a listener takes the pack with
        /// PopLoadedHologramPack.
        /// </summary>
        public static Notification LOADED_EVDELIA_PACK = NotificationManager.Key();
        /// <summary>
        /// Raised once per hologram put on _recentlyLoadedGroups; a listener takes it with
        /// PopLoadedHologramGroup.
        /// </summary>
        public static Notification LOADED_HOLOGRAM = NotificationManager.Key();
        public static Notification DELETED_EVDELIA_PACK = NotificationManager.Key();

        public static EvdeliaDataManager instance = new EvdeliaDataManager();

        /// <summary>
        /// Keyed by pack id; a local load replaces an entry with the same id, a server load merges
        /// into it.
        /// </summary>
        Dictionary<int, EvdeliaPack> _hologramPacks = new Dictionary<int, EvdeliaPack>();
        Queue<EvdeliaPack> _recentlyLoadedPacks = new Queue<EvdeliaPack>();
        Queue<EvdeliaHologram> _recentlyLoadedGroups = new Queue<EvdeliaHologram>();
        Queue<int> _deletedPacks = new Queue<int>();
        /// <summary>
        /// Paths of .pack files whose parse has not yet called back; DownloadAfterLocalLoaded waits
        /// until this is empty.
        /// </summary>
        List<string> _locallyLoadingPacks = new List<string>();
        string dataDirectory;

        NetworkManager _networkManager;
        EvdeliaJsonLoader _loader;

        /// <summary>
        /// Set while a server list request is in flight, so repeated DownloadAllPacks calls return
        /// at once; the response handler clears it.
        /// </summary>
        bool _downloadQueued;

        public void Initialise()
        {
            _downloadQueued = false;
            _hologramPacks = new Dictionary<int, EvdeliaPack>();
            _recentlyLoadedPacks = new Queue<EvdeliaPack>();
            _recentlyLoadedGroups = new Queue<EvdeliaHologram>();
            _deletedPacks = new Queue<int>();
            _locallyLoadingPacks = new List<string>();

            // Everything that needs the network or the loader runs inside this callback, so no
            // loading starts until NetworkManager is available.
            ModuleManager.instance.GetModule<NetworkManager>(delegate (NetworkManager x)
            {
                _networkManager = x;
                _loader = new GameObject().AddComponent<EvdeliaJsonLoader>();

                LoadAllPacks();
                // The loader's GameObject hosts the coroutine that waits for the local packs.
                _loader.StartCoroutine(DownloadAfterLocalLoaded());
            });
        }

        public void LoadAllPacks()
        {
            string packDirectory = ObdemexPaths.ASSET_PACK_DIR;

            if (!Directory.Exists(packDirectory))
                Directory.CreateDirectory(packDirectory);

            // Only files ending in .pack are read, the same pattern Save writes.
            string[] files = Directory.GetFiles(packDirectory, "*.pack");

            foreach (var file in files)
            {
                string text = File.ReadAllText(file);
                {
                    string thisPackFile = file;
                    _locallyLoadingPacks.Add(thisPackFile);
                    _loader.LoadEvdeliaPack(text, delegate (EvdeliaPack evdeliaPack)
                    {
                        // Removing this exact path is what lets DownloadAfterLocalLoaded move on;
                        // a file whose callback never runs keeps it waiting.
                        _locallyLoadingPacks.Remove(thisPackFile);
                        // Packs read from disk never show as new, whatever flag they were saved
                        // with.
                        evdeliaPack.isNew = false;
                        // The indexer is used instead of Add, so two files with the same id do not
                        // throw; the pack whose callback runs last stays.
                        _hologramPacks[evdeliaPack.id] = evdeliaPack;
                        LoadHologramPack(evdeliaPack);
                    });
                }
            }
        }

        IEnumerator DownloadAfterLocalLoaded()
        {
            yield return new WaitForSeconds(1f);

            // Polls once per frame until every local parse has called back.
            while (_locallyLoadingPacks.Count > 0)
                yield return null;

            NotificationManager.Invoke(LOCAL_CONTENT_LOADED);

            yield return new WaitForSeconds(1.5f);

            // Goes through MainThreadDispatcher so DownloadAllPacks runs on the main thread.
            MainThreadDispatcher.instance.Enqueue(DownloadAllPacks);
        }


        public void DownloadAllPacks()
        {
            if (_downloadQueued == true)
                return;

            _downloadQueued = true;

            string apiUrl = ObdemexPaths.ALL_PACKS_API;

            // Any existing query parameter decides the separator: a URL ending in /packs gets
            // "?id_token=...", one ending in /packs?v=2 gets "&id_token=...".
            var myRegex = new Regex(@"(\?|\&)([^=]+)\=([^&]+)");
            var matches = myRegex.Matches(apiUrl);

            string idToken = GoogleSignin.GetIdToken();

            if (matches.Count == 0)
            {
                apiUrl = apiUrl + "?id_token=" + idToken;
            }
            else
            {
                apiUrl = apiUrl + "&id_token=" + idToken;
            }

            if (idToken == string.Empty)
            {
                if (Preferences.GetString("__USER_LOGGED_IN").Contains("garroto"))
                {
                    return;
                }
            }

            // The token travels in the URL, so the response handler can read it back and compare
            // it with the current one.
            _networkManager.MakeRequest(apiUrl, OnDownloadAllAssetPacks());
        }

        Action<WWW> OnDownloadAllAssetPacks()
        {
            return delegate (WWW www)
            {
                // Cleared before any check, so the re-download below, or any later call, is not
                // blocked.
                _downloadQueued = false;

                if (!string.IsNullOrEmpty(www.error))
                    return;

                // The token that was sent is read back from the request URL; if it differs from
                // the current token, the response belongs to an earlier session.
                string sentIdToken = NetworkManager.ParseQueryString(www.url).Get("id_token");
                string idToken = GoogleSignin.GetIdToken();

                // User has logged out or logged in to a different account via
                // third party login manager
                if (sentIdToken == null || idToken != sentIdToken || idToken == string.Empty)
                {
                    // Redownload packs for the account now signed in, if any
                    if (idToken != string.Empty)
                        DownloadAllPacks();
                    return;
                }

                string json = www.text;

                // OnRemoteContentListed receives the list, and the delegate runs once for each
                // pack in it.
                _loader.LoadEvdeliaPackList(json, OnRemoteContentListed, delegate (EvdeliaPack hologramPack)
                {
                    // An unknown pack is announced, stored and written to disk, then flagged new
                    // in memory; Save writes isNew as false either way.
                    if (_hologramPacks.ContainsKey(hologramPack.id) == false)
                    {
                        LoadHologramPack(hologramPack);
                        _hologramPacks.Add(hologramPack.id, hologramPack);
                        hologramPack.Save();
                        hologramPack.isNew = true;
                    }
                    else
                    {
                        // For a known pack, the stored isNew is kept and the thumbnail flag stays
                        // true if either copy had it, so a server copy cannot reset them.
                        bool preserveIsNew = _hologramPacks[hologramPack.id].isNew;

                        bool isThumbnailDownloaded = _hologramPacks[hologramPack.id].isThumbnailDownloaded || hologramPack.isThumbnailDownloaded;
                        GeneralUtilities.Merge(_hologramPacks[hologramPack.id], hologramPack);
                        hologramPack.isThumbnailDownloaded = isThumbnailDownloaded;

                        // The stored entry is announced again, which sends a fresh request for
                        // every scene of every hologram in it.
                        LoadHologramPack(_hologramPacks[hologramPack.id]);
                        hologramPack.Save();

                        hologramPack.isNew = preserveIsNew;
                    }
                });
            };
        }

        public void LoadHologramPack(EvdeliaPack hologramPack)
        {
            // Enqueued before the notification, so a listener that pops during Invoke finds the
            // pack.
            _recentlyLoadedPacks.Enqueue(hologramPack);
            NotificationManager.Invoke(LOADED_EVDELIA_PACK);

            foreach (var hologramGroup in hologramPack.actionLists)
            {
                // Calls DownloadGroup once for each hologram in the pack's actionLists.
                DownloadGroup(hologramGroup);
            }
        }

        private void DownloadGroup(EvdeliaHologram hologram)
        {
            foreach (var sceneDescriptorPointer in hologram.scenes)
            {
                SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);
                DownloadScene(currentSceneDescriptor, hologram);
            }

            _recentlyLoadedGroups.Enqueue(hologram);
            // Raised as soon as the scene requests are sent, before any answer; scene changes that
            // arrive later come through sceneUpdated.
            NotificationManager.Invoke(LOADED_HOLOGRAM);
        }

        public void DownloadScene(SceneDescriptor sceneDescriptor, EvdeliaHologram hologram)
        {
            // The scene key is appended directly to the single-scene endpoint.
            string getUrl = ObdemexPaths.SINGLE_SCENE_API + sceneDescriptor.key;
            _networkManager.MakeRequest(getUrl, OnDownloadScene(sceneDescriptor, hologram));
        }

        Action<WWW> OnDownloadScene(SceneDescriptor sceneDescriptor, EvdeliaHologram hologram)
        {

            return delegate (WWW sceneRequest)
            {
                if (!string.IsNullOrEmpty(sceneRequest.error))
                    return;

                string json = sceneRequest.text;

                _loader.LoadSceneDescriptor(json, delegate (SceneDescriptor newScene)
                {
                    // Failed requests, unparsable scenes and versions that are not strictly newer
                    // are ignored: with a local version of 3, a server version of 3 does nothing
                    // and version 4 is merged.
                    if (newScene == null)
                        return;
                    if (newScene.sceneVersion <= sceneDescriptor.sceneVersion)
                        return;

                    // The held descriptor is the one saved and reported, and sceneUpdated lets the
                    // hologram's list button rebuild its downloader.
                    SceneDescriptor.Merge(sceneDescriptor, newScene);
                    SceneDescriptor.SaveScene(sceneDescriptor);
                    hologram.sceneUpdated();
                });
            };
        }

        public EvdeliaPack PopLoadedHologramPack()
        {
            if (_recentlyLoadedPacks.Count > 0)
                return _recentlyLoadedPacks.Dequeue();
            else
                return null;
        }

        public EvdeliaHologram PopLoadedHologramGroup()
        {
            if (_recentlyLoadedGroups.Count > 0)
                return _recentlyLoadedGroups.Dequeue();
            else
                return null;
        }

        public int PopDeletedHologramPack()
        {
            // -1 marks an empty queue, so it cannot be told apart from a pack whose id is -1.
            if (_deletedPacks.Count > 0)
                return _deletedPacks.Dequeue();
            else
                return -1;
        }
    }
}
