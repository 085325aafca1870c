using Newtonsoft.Json;

namespace Obdemex.Core {
	/// <summary>
	/// The writing side of JsonCustomizedDeserializer. ToJson writes this object at the writer's
	/// current position; the JSON goes to the writer's TextWriter. Implementations return
	/// writer.ToString(), which callers ignore.
	/// </summary>
	public interface JsonCustomizedSerializer {
		string ToJson(JsonWriter writer);
	}
}
