/*
 * Reads a JSON reference to a scene descriptor: only the key property is accepted, other
 * properties are logged and skipped, and nested arrays and objects are rejected.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Obdemex.Hologram.Evdelia
{
	public class SceneDescriptorPointer : Core.JsonCustomizedDeserializer<SceneDescriptorPointer>
	{
		// Key of the Scene Descriptor that this object represents
		public string key;

		protected override bool ParseJsonProperty (string name, JsonReader reader)
		{
			if (name == "key") 
			{
                key = reader.Value.ToString();
				return true;
			} 

			Debug.LogError ("Unknown property of SceneDescriptorPointer: " + name);
			reader.Skip ();
			return false;
		}

		protected override bool ParseJsonArray (string name, JsonReader reader)
		{
			return false;
		}

		protected override bool ParseJsonObject (string name, JsonReader reader)
		{
			return false;
		}
	}
}
