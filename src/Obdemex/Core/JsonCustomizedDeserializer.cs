/*
 * Base for classes that fill themselves from a JSON object. FromJson reads tokens, remembers the
 * latest property name and passes each value to one of the abstract hooks. It then returns the
 * object itself as T, or null if the first token is not an object.
 */
using System;
using Newtonsoft.Json;

namespace Obdemex.Core {
	public abstract class JsonCustomizedDeserializer<T> where T : class {

		#region Parsing

		public T FromJson(JsonReader reader)
		{
			String name = null;

			reader.Read ();  
			if (reader.TokenType == JsonToken.StartObject) {
				int objDepth = reader.Depth;

				while (reader.Read()) {
					switch (reader.TokenType) {

						case JsonToken.PropertyName:
							name = reader.Value.ToString ();
							break;

						case JsonToken.EndObject:
							// the object['s property] will finish at the same depth
							if (name == null && objDepth == reader.Depth) {
								return (this as T);
							}
							break;

						case JsonToken.StartArray:
							// Implemented by subclass
							ParseJsonArray (name, reader);

							name = null;
							break;
					}

					if (name != null) {
						switch (reader.TokenType) {
							case JsonToken.PropertyName:
								// Called while the reader is still on the property name. True
								// clears the name; false keeps it, so the value that follows
								// reaches ParseJsonProperty, or ParseJsonArray if it is an array.
								if (ParseJsonObject (name, reader)) {
									name = null;
								}
								break;
							default:
								ParseJsonProperty (name, reader);

								name = null;
								break;
						}
					}
				}

				return (this as T);
			}
			return null;
		}

		protected abstract bool ParseJsonArray (string name, JsonReader reader);
		protected abstract bool ParseJsonObject (string name, JsonReader reader);
		protected abstract bool ParseJsonProperty (string name, JsonReader reader);

		#endregion
	}
}
