/*
 * Parses JSON for packs, pack lists and scene descriptors on new background threads and hands each
 * result back through MainThreadDispatcher, so callbacks run on Unity's main thread rather than on
 * the worker. Single packs and descriptors go straight through the private sync helpers. The list
 * loader first gathers every pack id and scene key, queues one verification callback with those
 * sets, and then parses each pack in turn, queuing one callback per pack.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Obdemex.Hologram.Evdelia
{
	public class EvdeliaJsonLoader : MonoBehaviour
	{
		#region Unity Methods

		protected void Awake() {
		}

		#endregion
		
		public void LoadEvdeliaPack(string json, Action<EvdeliaPack> callback)
		{
			new Thread (() =>
			{
					this._LoadPackSync( new JsonTextReader(new StringReader(json)), callback);
			}).Start ();
		}

		public void LoadEvdeliaPackList(string json, Action<IEnumerable<int>, IEnumerable<string>> verificationCallback, Action<EvdeliaPack> singleCallback)
		{
			new Thread (() =>
				{
					var list = JsonConvert.DeserializeObject<List<JObject>>(json);
					// Sets drop duplicates, so two packs that share a scene key yield a single
					// key.
					var ids = new HashSet<int>();
					var keys = new HashSet<string>();
					foreach(var pack in list)
					{
						ids.Add(pack["id"].ToObject<int>());
						var characters = pack["characters"].ToObject<List<JObject>>();
						// A pack whose characters convert to null still adds its id but
						// contributes no keys.
						if ( characters == null )
							continue;

						foreach(var character in characters)
						{
							var scenes = character["scenes"].ToObject<List<JObject>>();
							if ( scenes == null )
								continue;

							foreach(var scene in scenes)
							{
								keys.Add(scene["key"].ToObject<string>());
							}
						}
					}

					MainThreadDispatcher.instance.Enqueue( 
						new MainThreadDispatcher.DispatchTask(() => 
						{
							verificationCallback.Invoke(ids, keys);
						})
					);

					// Reuses the already parsed JObjects through CreateReader instead of parsing
					// the text again.
					foreach(var pack in list)
					{
						this._LoadPackSync(pack.CreateReader(), singleCallback);
					}
				}).Start();
		}

		public void LoadSceneDescriptor(string json, Action<SceneDescriptor> callback)
		{
			new Thread (() =>
				this._LoadSceneDescriptorSync(json, callback)).Start ();
		}

		void _LoadPackSync(JsonReader reader, Action<EvdeliaPack> callback)
		{
			var pack = new EvdeliaPack().FromJson (reader);

			// Parsing happens on the worker thread; only the callback is queued for the main
			// thread.
			MainThreadDispatcher.instance.EnqueueSlow (
				new MainThreadDispatcher.DispatchTask (() =>
				{
					callback.Invoke (pack);
				})
			);
		}

		void _LoadSceneDescriptorSync(string json, Action<SceneDescriptor> callback)
		{
			var scene = new SceneDescriptor().FromJson( new JsonTextReader(new StringReader(json)) );

			MainThreadDispatcher.instance.EnqueueSlow (
                new MainThreadDispatcher.DispatchTask (() =>
				{
					callback.Invoke (scene);
				})
			);
		}
	}
}
