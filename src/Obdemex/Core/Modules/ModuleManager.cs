using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Obdemex.General;

namespace Obdemex.Core.Modules
{
    /// <summary>
    /// Loads module scenes additively. Each module is tracked under typeof(T).ToString(), so
    /// requests through different T use separate keys.
    /// </summary>
    public class ModuleManager : MonoBehaviour
    {
        public static ModuleManager instance;
        public List<ModuleDescription> availableModules;

        /// <summary>
        /// A null value means the scene is still loading, or loaded without a component of that
        /// type.
        /// </summary>
        internal Dictionary<string, IModule> loadedModules;

        /// <summary>
        /// Type names whose module scene is still loading.
        /// </summary>
        private HashSet<string> loadingModules = new HashSet<string>();

        internal void Awake()
        {
            // The last ModuleManager to run Awake becomes the instance.
            instance = this;
            loadedModules = new Dictionary<string, IModule>();
        }

        void Start()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
        }

        void OnSceneUnloaded(Scene scene)
        {
        }

        /// <summary>
        /// Will get the module instance of type T if it exists and has been loaded.
        /// Not suggested for use in Awake(), as some modules may have not had a chance to load yet.
        /// Will return null if no module loaded of the requested type.
        /// </summary>
        public T GetModuleNow<T>() where T : IModule
        {
            // Also returns null while the module is still loading.
            string typeName = typeof(T).ToString();

            // Unable to find module with this name
			if (!loadedModules.ContainsKey(typeName))
				return null;

			IModule module = loadedModules [typeName];
			if (module == null)
				return null;

			T cast = module.GetComponent<T> ();
			if (cast != null)
				return cast;

			Debug.LogError ("Loaded module for typeName " + typeName + " was unable to be cast to actual instance of " + typeName);
			return null;
        }

        public void UnloadModule<T>() where T : IModule
        {
            string typeName = typeof(T).ToString();

            if (!loadedModules.ContainsKey(typeName))
            {
                Debug.LogError("No module named: " + typeName + " could be found!");
                return;
            }

            // Looked up before the entry is removed. The queued unload uses this instance's
            // sceneName; with none found (the scene still loading, or loaded without one) it
            // unloads nothing here, and a scene still loading is unloaded once it has loaded.
            T module = GameObject.FindObjectOfType<T>();

            // The entry goes at once, but the scene unload waits for the dispatcher queue.
            loadedModules.Remove(typeName);

            MainThreadDispatcher.instance.Enqueue(() => {
                if (module != null)
                    SceneManager.UnloadScene(module.sceneName);
            });

            LogUtility.D("Module: " + typeName + " has been unloaded.");
        }

        public void LoadModule<T>() where T : IModule
        {
            GetModule<T>(null);
        }

        /// <summary>
        /// Will get the module instance. If it's not loaded, it will load it in, 
        /// then execute the onLoaded callback passing the found module instance.
        /// </summary>
        public void GetModule<T>(Action<T> onLoaded = null) where T : IModule
        {
            // A loaded module triggers the callback, a loading one waits, and an absent one starts
            // a load.
            string typeName = typeof(T).ToString();

            if (loadedModules.ContainsKey(typeName))
            {
				if (loadedModules [typeName] == null) {
					StartCoroutine (WaitForModuleLoad (onLoaded));
				} else {
					ExecuteOnLoadAction (onLoaded);
				}

                return;
            }

            ModuleDescription targetModule = null;

            // The first entry that fits this platform and has T or a subclass of it wins, so list
            // order decides ties.
            foreach (ModuleDescription module in availableModules)
            {
                if (!module.IsCurrentPlatformValid())
                {
                    // This module is not suitable for this platform, so ignore it
                    continue;
                }

                if (module.moduleType == null)
                {
                    continue;
                }

                if (module.moduleType.Type == null)
                {
                    continue;
                }

                if (!module.moduleType.Type.IsSubclassOf(typeof(T)) && module.moduleType.Type != typeof(T))
                {
                    continue;
                }

                targetModule = module;
                break;
            }

            if (targetModule == null)
            {
				LogUtility.D ("Could not find module with type " + typeof(T).ToString());
                return;
            }

            if (targetModule.scene == null)
            {
				LogUtility.D ("Module of type " + typeof(T).ToString () + " did not have a valid Scene object attached");
                return;
            }

			LogUtility.D ("Started loading module of type: " + targetModule.moduleType.Type.ToString() + string.Empty);

			// SceneField converts implicitly to its scene name.
			StartCoroutine(LoadModuleAsync(onLoaded, targetModule.scene));
        }

        /// <summary>
        /// The null placeholder goes in before loading starts, so a second GetModule for the same
        /// type waits instead of loading the scene again.
        /// </summary>
        IEnumerator LoadModuleAsync<T>(Action<T> onLoaded, string sceneName) where T : IModule
        {
            string typeName = typeof(T).ToString();

            // Add null to the dictionary to indicate we're loading the module
            if (!loadedModules.ContainsKey(typeName))
            {
                loadedModules.Add(typeName, null);
            }
            loadingModules.Add(typeName);

            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            async.allowSceneActivation = true;

            while (!async.isDone)
            {
                yield return null;
            }
            loadingModules.Remove(typeName);

            // UnloadModule during the load removed the entry: the scene just loaded goes again.
            if (!loadedModules.ContainsKey(typeName))
            {
                SceneManager.UnloadScene(sceneName);
                yield break;
            }

			// Searches every loaded scene, not only the one just loaded.
			T module = GameObject.FindObjectOfType<T>();
			loadedModules[typeName] = module;

			if (module == null) {
				LogUtility.E ("Couldn't find module(but still move on): " + typeName);
			} else {
				module.sceneName = sceneName;
			}

			// The callback runs from the dispatcher queue, not inline.
			MainThreadDispatcher.instance.Enqueue(() =>
			{
				ExecuteOnLoadAction(onLoaded);
			});
        }

		/// <summary>
		/// Polls once per frame until the entry is non-null, or its scene has loaded without a
		/// module. The entry has to exist already.
		/// </summary>
		IEnumerator WaitForModuleLoad<T>(Action<T> onLoaded) where T : IModule
        {
            string typeName = typeof(T).ToString();

			if (loadedModules.ContainsKey (typeName)) {
				while (loadedModules [typeName] == null && loadingModules.Contains (typeName)) {
					yield return null;
				}

				MainThreadDispatcher.instance.Enqueue (() => {
					ExecuteOnLoadAction (onLoaded);
				});
			} else
			{
				LogUtility.E ("Tried WaitForModuleLoad for " + typeName + ", but this type was not registered in the loadedModules list");
			}
        }

        /// <summary>
        /// Expects typeName still registered, since the indexer throws KeyNotFoundException
        /// otherwise. A null entry calls onLoaded with default(T). A component not castable to T
        /// logs an error and skips the callback.
        /// </summary>
        void ExecuteOnLoadAction<T>(Action<T> onLoaded)
        {
            string typeName = typeof(T).ToString();

            // Get the module instance and call the onLoaded method
            IModule instance = loadedModules[typeName];
			if (instance != null)
			{
				T instanceCastToT = instance.GetComponent<T>();

				if (instanceCastToT != null)
				{
					if (onLoaded != null)
					{
                        onLoaded.Invoke(instanceCastToT);
					}
				}
				else
				{
                    LogUtility.E("Loaded module for typeName " + typeName + " was unable to be cast to actual instance of " + typeName + ", object was named " + instance.gameObject.name);
				}
			} else
			{
				LogUtility.E ("Module: " + typeName + " was not found in registry. It's possible that the loaded sub-scene doesn't contains the module. Calling onLoad with null.");
				if(onLoaded != null)
				{
					onLoaded(default(T));
				}
			}
        }
    }
}
