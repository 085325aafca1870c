/*
 * Describes a mesh scene component by a base path, material and mesh URLs, and an array of file
 * metadata, and converts itself to and from JSON. SceneComponent.CreateInstance builds it for the
 * "obj" type.
 */
using EVDELIA;
using Obdemex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ObjComponent : SceneComponent, JObjectConvertible<ObjComponent> {
    public SceneFileMetaData[] allFiles;

    public string basePath;
    public string materialURL;
    public string meshURL;

    public override string ToJson(JsonWriter writer)
    {
        writer.WriteStartObject();
        // A null array is omitted, while an empty one is written as [].
        if (allFiles != null) {
            writer.WritePropertyName("allFiles");
            writer.WriteStartArray();
            foreach (var file in allFiles) {
                 file.ToJson(writer);
            }
            writer.WriteEndArray();
        }

        if (this.basePath != null) {
            writer.WritePropertyName("basePath");
            writer.WriteValue( basePath);
        }

        if (this.materialURL != null) {
            writer.WritePropertyName("materialURL");
            writer.WriteValue(materialURL);
        }

        if (this.meshURL != null) {
            writer.WritePropertyName("meshURL");
            writer.WriteValue(meshURL);
        }
        base.ToJson(writer);
        writer.WriteEndObject();
        return writer.ToString();
    }

    public ObjComponent FromJObject(JObject jObject)
    {
        // basePath, materialURL, meshURL and allFiles must all be present, since indexing a
        // missing key yields null and the following call then throws.
        this.basePath = jObject["basePath"].ToString();
        this.materialURL = jObject["materialURL"].ToString();
        this.meshURL = jObject["meshURL"].ToString();
        JArray allFilesArray = jObject["allFiles"] as JArray;
        // An empty array leaves allFiles as it was, null on a fresh instance, which ToJson then
        // omits.
        if (allFilesArray.Count > 0) {
            int len = allFilesArray.Count;
            allFiles = new SceneFileMetaData[len];
            for (int i=0;i < len;++ i) {
                var file = allFilesArray[i];
                allFiles[i] = new SceneFileMetaData().FromJson(file.CreateReader());
            }
        }
        return this;
    }
}
