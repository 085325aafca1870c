/*
 * Carries an id, file metadata for a main file and an optional audio file, and URL strings.
 * SceneComponent.CreateInstance builds it from JSON whose "type" is "evdelia", and ToJson writes
 * back only the properties that are not null.
 */
using EVDELIA;
using Obdemex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reading requires "eid", "evdeliaURL" and "evdeliaFile", while "audioFile" is optional. floorURL is
/// written but not read back.
/// </summary>
public class EvdeliaComponent : SceneComponent, JObjectConvertible<EvdeliaComponent> {
    public string eid { get; set; }
    public SceneFileMetaData evdeliaFile { get; set; }
    public SceneFileMetaData audioFile { get; set; }

    // URL SUPPORT.
    public string evdeliaURL { get; set; }
    public string floorURL { get; set; }

    public override string ToJson(JsonWriter writer) {
        writer.WriteStartObject();
        if (this.eid != null) {
            writer.WritePropertyName("eid");
            writer.WriteValue(eid);
        }

        if (evdeliaFile != null) {
            writer.WritePropertyName("evdeliaFile");
            evdeliaFile.ToJson(writer);
        }

        if (audioFile != null) {
            writer.WritePropertyName("audioFile");
            audioFile.ToJson(writer);
        }

        if (this.evdeliaURL != null) {
            writer.WritePropertyName("evdeliaURL");
            writer.WriteValue(evdeliaURL);
        }

        if (this.floorURL != null) {
            writer.WritePropertyName("floorURL");
            writer.WriteValue(floorURL);
        }


        // base.ToJson appends "type" inside this still-open object, so it must run before
        // WriteEndObject.
        base.ToJson(writer);
        writer.WriteEndObject();
        return writer.ToString();
    }

    public EvdeliaComponent FromJObject(JObject jObject)
    {
        // Indexing a missing key yields null, so the ToString call here and the CreateReader call
        // below throw when a required key is absent.
        this.eid = jObject["eid"].ToString();
        this.evdeliaURL = jObject["evdeliaURL"].ToString();
        this.evdeliaFile = new SceneFileMetaData().FromJson(jObject["evdeliaFile"].CreateReader());
        JToken audioFile;
        // TryGetValue leaves audioFile as it was when the key is absent, which is null on a fresh
        // instance.
        if(jObject.TryGetValue("audioFile", out audioFile)){
            this.audioFile = new SceneFileMetaData().FromJson(audioFile.CreateReader());
        }
        return this;
    }
}
