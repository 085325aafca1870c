/*
 * On Start, parses a hard-coded sample scene into a SceneDescriptor through its FromJson, writes
 * it back through ToJson, and logs the JSON it produces. Nothing is asserted and the log is the
 * only output, so comparing the logged text with the sample shows which parts the round trip
 * keeps, drops or reorders.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using EVDELIA;

public class SceneDescriptorTestComponent : MonoBehaviour {

	void Start () {
        TestCastingSceneObjectComponents();
	}

    /// <summary>
    /// Can also be called directly; each call builds a fresh reader, descriptor and writer and has
    /// no effect beyond the log lines.
    /// </summary>
    public void TestCastingSceneObjectComponents() {
        // In this verbatim string each doubled quote is one quote. Beside the scene fields, the
        // sample carries foobar, foobar1 and foobar2, holding a nested object, a number and a
        // string. It also has two components that share one evdeliaFile with different eid values, and
        // the etag value itself contains quote characters.
        string jsonString = @"
        {
  ""camera"": {
    ""position"": {
      ""x"": -0.08456768228339442, 
      ""y"": 2.027479246955074, 
      ""z"": 4.70822530201749
    }, 
    ""target"": {
      ""x"": -0.0234009360374415, 
      ""y"": 0.34555382215288655, 
      ""z"": 0.0
    }
  }, 
  ""downloadSizeBytes"": 43180663, 
  ""durationMS"": 0, 
  ""id"": 167, 
  ""key"": ""lqD"", 
  ""meta"": {
    ""created"": ""2016-09-06T05:12:45.411266Z"", 
    ""created_by_id"": 147, 
    ""id"": 167, 
    ""user"": {
      ""created"": ""2015-11-03T03:21:42.922481Z"", 
      ""email"": ""demo.user@app-site.example"", 
      ""id"": 147, 
      ""username"": ""demo_user""
    }
  }, 
  ""name"": ""Delete Me 150"", 
  ""s3Path"": ""Director/live_8i_prod"", 
  ""sceneObjects"": [
    {
      ""components"": [
        {
          ""eid"": ""VgZ"", 
          ""evdeliaFile"": {
            ""etag"": ""\""dd765007188ab2f7cb29e76947e31c53\"""", 
            ""last_modified"": ""2016-09-06T04:54:28.000Z"", 
            ""name"": ""live_VgZ/DELETEME3_150_600_30_75_85.hvrs"", 
            ""size"": 43180663, 
            ""url"": ""https://cdn.app-site.example/live_VgZ/DELETEME3_150_600_30_75_85.hvrs""
          }, 
          ""evdeliaURL"": ""https://cdn.app-site.example/live_VgZ/DELETEME3_150_600_30_75_85.hvrs?v=1"", 
          ""type"": ""evdelia""
        },

        {
          ""eid"": ""DDD"", 
          ""evdeliaFile"": {
            ""etag"": ""\""dd765007188ab2f7cb29e76947e31c53\"""", 
            ""last_modified"": ""2016-09-06T04:54:28.000Z"", 
            ""name"": ""live_VgZ/DELETEME3_150_600_30_75_85.hvrs"", 
            ""size"": 43180663, 
            ""url"": ""https://cdn.app-site.example/live_VgZ/DELETEME3_150_600_30_75_85.hvrs""
          }, 
          ""evdeliaURL"": ""https://cdn.app-site.example/live_VgZ/DELETEME3_150_600_30_75_85.hvrs?v=1"", 
          ""type"": ""evdelia""
        }

      ], 
      ""name"": ""DELETEME3_150"", 
      ""foobar"" : {
        ""bar"" : 1
      },
      ""transform"": {
        ""position"": {
          ""x"": 0.0, 
          ""y"": -0.12, 
          ""z"": 2.35
        }, 
        ""quaternion"": {
          ""w"": 1.0, 
          ""x"": 0.0, 
          ""y"": 0.0, 
          ""z"": 0.0
        }, 
        ""scale"": {
          ""x"": 1.0, 
          ""y"": 1.0, 
          ""z"": 1.0
        }
      }
    }
  ], 
  ""sceneVersion"": 6, 
  ""foobar1"" : {
        ""bar"" : 133
      },
  ""thumbnail"": {
    ""default"": ""https://cdn.app-site.example/Director/live_8i_prod/thumbnails/lqD/scene_lqD.png?time=1474844270931""
  }, 
  ""foobar2"" : {
        ""bar"" : ""1234""
      },
  ""views"": 4
}
        ";

        // FromJson pulls tokens from this reader into an empty descriptor; the reader skips the
        // whitespace and newlines around the verbatim string.
        JsonTextReader reader = new JsonTextReader(new StringReader(jsonString));
        SceneDescriptor sceneDescriptor = new SceneDescriptor();
        sceneDescriptor.FromJson(reader);

        Debug.Log("After finish deserilization");

        // ToJson writes through the JsonTextWriter into this StringWriter, whose ToString gives
        // the text logged below.
        StringWriter stringWriter = new StringWriter();
        JsonTextWriter writer = new JsonTextWriter(stringWriter);
        sceneDescriptor.ToJson(writer);

        Debug.Log("After finish serialization");
        // The marker lines logged before this show which step was reached: if FromJson throws,
        // neither marker appears, and if ToJson throws, only the first appears.
        Debug.Log(stringWriter.ToString());

    }
}
