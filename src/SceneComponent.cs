/*
 * Base for scene components: it picks the subclass to build from the JSON "type" string and routes
 * Newtonsoft serialization of any SceneComponent through that choice. Subclasses write their own
 * fields and then call ToJson here to append "type".
 */
using Obdemex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// Writes only "type" and no braces. Subclasses open and close the object around this call.
/// Newtonsoft, which cannot build this abstract type, reads and writes it through Converter.
/// </summary>
[JsonConverter(typeof(SceneComponent.Converter))]
public abstract class SceneComponent : JsonCustomizedSerializer {
    public string type;
    protected SceneComponent() {}


    public virtual string ToJson(JsonWriter writer) {
        if (type != null) {
            writer.WritePropertyName("type");
            writer.WriteValue(type);
        }

        return writer.ToString();
    }

    public static SceneComponent CreateInstance(JsonReader reader) {
        SceneComponent component = null;
        // Advances one token first, so the reader must sit before the object, as a fresh reader
        // from CreateReader does.
        reader.Read();
        if (reader.TokenType == JsonToken.StartObject) {
            var jObject = JObject.Load(reader);
            // A missing "type" key makes this throw, while an unknown value falls to default and
            // the method returns null.
            String type = jObject["type"].ToString();
            switch (type) {
                case "evdelia":
                    component = new EvdeliaComponent().FromJObject(jObject);
                    break;
                case "obj":
                    component = new ObjComponent().FromJObject(jObject);
                    break;
                case "audio":
                    component = new AudioComponent().FromJObject(jObject);
                    break;
                default:
                    reader.Skip();
                    break;
            }

            if (component != null) {
                // Set after FromJObject, because none of the subclass readers assign type.
                component.type = type;
            }
        }
        return component;
    }

    class Converter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return typeof(SceneComponent).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // Loads the current value into a JToken and reads it through a fresh reader, so
            // CreateInstance's first Read lands on StartObject; a value that is not an object
            // yields null.
            return CreateInstance(JToken.ReadFrom(reader).CreateReader());
        }

        /// <summary>
        /// The component's ToJson writes the whole object, braces included.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            ((SceneComponent)value).ToJson(writer);
        }
    }
}
