/*
 * Represents one named scene node, with a transform and a list of typed components, and reads and
 * writes it as JSON. The concrete component class is chosen by SceneComponent.CreateInstance from
 * the reader. BuildScene and GetFiles later read these components.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Obdemex.Core;

public class SceneObject : JsonCustomizedDeserializer<SceneObject>, JsonCustomizedSerializer {
	public string name;
	public SceneTransform transform;
	public List<SceneComponent> components = new List<SceneComponent>();

	public string ToJson(JsonWriter writer) {
		writer.WriteStartObject();
		if (name != null) {
			writer.WritePropertyName("name");
			writer.WriteValue(name);
		}
		if (transform != null) {
			writer.WritePropertyName("transform");
			transform.ToJson(writer);
		}
		if (components != null) {
			writer.WritePropertyName("components");
			writer.WriteStartArray();
			foreach (SceneComponent item in components) {
				item.ToJson(writer);
			}
			writer.WriteEndArray();
		}
		writer.WriteEndObject();
		return writer.ToString();
	}

	/// <summary>
	/// Replaces the list and calls CreateInstance until the reader reaches EndArray. Null results
	/// are dropped, and other arrays are skipped.
	/// </summary>
	protected override bool ParseJsonArray(string name, JsonReader reader) {
		bool ret = true;
		switch (name) {
		case "components":
			components = new List<SceneComponent>();
			while (reader.TokenType != JsonToken.EndArray) {
				SceneComponent item = SceneComponent.CreateInstance(reader);
				if (item != null) {
					this.components.Add(item);
				}
			}
			break;
		default:
			reader.Skip();
			ret = false;
			break;
		}
		return ret;
	}

	/// <summary>
	/// A null parse result keeps the previous transform. Other object names return false without
	/// consuming the reader.
	/// </summary>
	protected override bool ParseJsonObject(string name, JsonReader reader) {
		bool ret = false;
		switch (name) {
		case "transform":
			SceneTransform subTransform = new SceneTransform().FromJson(reader);
			if (subTransform != null) {
				transform = subTransform;
			}
			ret = true;
			break;
		}
		return ret;
	}

	protected override bool ParseJsonProperty(string name, JsonReader reader) {
		bool ret = true;
		switch (name) {
		case "name":
			this.name = reader.Value.ToString();
			break;
		default:
			reader.Skip();
			ret = false;
			break;
		}
		return ret;
	}
}
