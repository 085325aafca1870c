/*
 * Stores a node's position, rotation quaternion and scale as four doubles each, and writes or
 * reads them as nested JSON objects. Position and scale carry a w that is written and parsed like
 * the other components. Fields default to zero, so an entry missing from the JSON leaves a zero
 * vector; a missing scale, for example, builds as scale (0,0,0).
 */
using Newtonsoft.Json;
using Obdemex.Core;

public class SceneTransform : JsonCustomizedDeserializer<SceneTransform>, JsonCustomizedSerializer {
	public VectorWrapper position = new VectorWrapper();
	public VectorWrapper quaternion = new VectorWrapper();
	public VectorWrapper scale = new VectorWrapper();

	public class VectorWrapper : JsonCustomizedDeserializer<VectorWrapper>, JsonCustomizedSerializer {
		public double x;
		public double y;
		public double z;
		public double w;

		public string ToJson(JsonWriter writer) {
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(x);
			writer.WritePropertyName("y");
			writer.WriteValue(y);
			writer.WritePropertyName("z");
			writer.WriteValue(z);
			writer.WritePropertyName("w");
			writer.WriteValue(w);
			writer.WriteEndObject();
			return writer.ToString();
		}

		protected override bool ParseJsonObject(string name, JsonReader reader) {
			return false;
		}

		protected override bool ParseJsonArray(string name, JsonReader reader) {
			return false;
		}

		/// <summary>
		/// Unknown names are skipped but still return true, unlike the other parsers, which return
		/// false.
		/// </summary>
		protected override bool ParseJsonProperty(string name, JsonReader reader) {
			bool ret = true;
			switch (name) {
			case "x":
				x = double.Parse(reader.Value.ToString());
				break;
			case "y":
				y = double.Parse(reader.Value.ToString());
				break;
			case "z":
				z = double.Parse(reader.Value.ToString());
				break;
			case "w":
				w = double.Parse(reader.Value.ToString());
				break;
			default:
				reader.Skip();
				break;
			}
			return ret;
		}
	}

	public string ToJson(JsonWriter writer) {
		writer.WriteStartObject();
		if (position != null) {
			writer.WritePropertyName("position");
			position.ToJson(writer);
		}
		if (quaternion != null) {
			writer.WritePropertyName("quaternion");
			quaternion.ToJson(writer);
		}
		if (scale != null) {
			writer.WritePropertyName("scale");
			scale.ToJson(writer);
		}
		writer.WriteEndObject();
		return writer.ToString();
	}

	/// <summary>
	/// Each recognized name replaces the whole vector. Unrecognized nested objects return false
	/// without being consumed.
	/// </summary>
	protected override bool ParseJsonObject(string name, JsonReader reader) {
		bool ret = true;
		if (name == "position") {
			position = new VectorWrapper().FromJson(reader);
		} else if (name == "quaternion") {
			quaternion = new VectorWrapper().FromJson(reader);
		} else if (name == "scale") {
			scale = new VectorWrapper().FromJson(reader);
		} else {
			ret = false;
		}
		return ret;
	}

	protected override bool ParseJsonArray(string name, JsonReader reader) {
		return false;
	}

	protected override bool ParseJsonProperty(string name, JsonReader reader) {
		return false;
	}
}
