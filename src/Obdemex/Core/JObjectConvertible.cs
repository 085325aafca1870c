using Newtonsoft.Json.Linq;

namespace Obdemex.Core {
	/// <summary>
	/// A type that fills itself from an already loaded JObject and returns itself as T, as the
	/// scene components do for SceneComponent.CreateInstance.
	/// </summary>
	public interface JObjectConvertible<T> {
		T FromJObject(JObject jObject);
	}
}
