/*
 * Holds an audio reference, as a URL string and file metadata, for a scene component that writes
 * itself to JSON and reads itself back from a parsed JObject.
 */
using EVDELIA;
using Obdemex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class AudioComponent : SceneComponent, JObjectConvertible<AudioComponent> {
    public SceneFileMetaData audioFile { get; set; }
    public string audioURL { get; set; }

    /// <summary>
    /// Properties that are null are omitted here, and FromJObject reads an omitted one back as
    /// null.
    /// </summary>
    public override string ToJson(JsonWriter writer) {
        writer.WriteStartObject();
        if (this.audioURL != null) {
            writer.WritePropertyName("audioURL");
            writer.WriteValue(audioURL);
        }

        if (audioFile != null) {
            writer.WritePropertyName("audioFile");
            audioFile.ToJson(writer);
        }

        // base.ToJson adds "type" inside the object still open here, so it has to come before
        // WriteEndObject.
        base.ToJson(writer);
        writer.WriteEndObject();
        return writer.ToString();
    }

    public AudioComponent FromJObject(JObject jObject)
    {
        this.audioURL = jObject["audioURL"] == null ? null : jObject["audioURL"].ToString();
        // The nested object is read by SceneFileMetaData's own FromJson through a reader made from
        // that token.
        this.audioFile = jObject["audioFile"] == null ? null : new SceneFileMetaData().FromJson(jObject["audioFile"].CreateReader());
        return this;
    }
}
