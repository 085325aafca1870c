/*
 * Holds one pack parsed from JSON, either from a saved .pack file or from the server list, with
 * its holograms in actionLists. Colours are stored as integers and decoded into Unity colours on
 * demand. The thumbnail texture is cached after first use. Save writes the pack back as <id>.pack,
 * so LoadAllPacks reads it on the next start.
 */
using Obdemex.Core;
using Obdemex.Network;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Obdemex.Hologram.Evdelia
{
    public class EvdeliaPack : JsonCustomizedDeserializer<EvdeliaPack>
    {

        #region JSON properties
        public int id;
        public string name;
        public bool isNew = true;
        public string thumbnail = string.Empty;
        public bool isThumbnailDownloaded = false;
        public List<EvdeliaHologram> actionLists = new List<EvdeliaHologram>();
        private Texture2D thumbnailTexture;

        public int topColor;
        public int bottomColor;

        internal Color topColorColor
        {
            get
            {
                // On little-endian platforms the low three bytes hold blue, green and red. So
                // topColor 16744448 (0xFF8000) gives bytes 00 80 FF 00, and the colour is red 1,
                // green about 0.502, blue 0. The top byte is ignored and alpha is 1.
                byte[] colourBytes = System.BitConverter.GetBytes(topColor);

                Color valueAsColor = new Color(colourBytes[2] / 255f, colourBytes[1] / 255f, colourBytes[0] / 255f);

                return valueAsColor;
            }
        }

        internal Color bottomColorColor
        {
            get
            {
                // Decoded the same way as topColorColor.
                byte[] colourBytes = System.BitConverter.GetBytes(bottomColor);

                Color valueAsColor = new Color(colourBytes[2] / 255f, colourBytes[1] / 255f, colourBytes[0] / 255f);

                return valueAsColor;
            }
        }

        #endregion

        public string thumbnailFile
        {
            get
            {
                // Built from the pack id, in a folder beside the <id>.pack file that Save writes.
                return ObdemexPaths.ASSET_PACK_DIR + "/" + id + "/thumbnail.png";
            }
        }

        public Texture2D GetThumbnailTexture()
        {
            return GetThumbnailTexture(false);
        }

        Texture2D GetThumbnailTexture(bool forceNew)
        {
            // With no file and nothing cached, a 2x2 placeholder is cached and returned; once a
            // texture is cached, it is returned unless forceNew is set.
            if (File.Exists(thumbnailFile) == false && thumbnailTexture == null)
            {
                thumbnailTexture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            }

            if (thumbnailTexture != null & forceNew == false)
                return thumbnailTexture;

            byte[] bytes = File.ReadAllBytes(thumbnailFile);

            if (thumbnailTexture == null)
            {
                thumbnailTexture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            }

            // LoadImage replaces the placeholder's size and contents with the decoded image.
            thumbnailTexture.LoadImage(bytes);
            return thumbnailTexture;
        }

        public void Save()
        {
            // isNew is cleared only while serialising, so the file records false and the in-memory
            // flag is restored afterwards.
            bool wasNew = isNew;
            isNew = false;
            string packDirectory = ObdemexPaths.ASSET_PACK_DIR;

            // Newtonsoft writes public members, so the private thumbnailTexture is not saved.
            string json = JsonConvert.SerializeObject(this);

            // Saving a pack with the same id overwrites the same file.
            File.WriteAllText(packDirectory + "/" + id + ".pack", json);

            isNew = wasNew;
        }

        /// <summary>
        /// Returns false for an unknown name after skipping its value; int.Parse and bool.Parse
        /// throw on values in another format.
        /// </summary>
        protected override bool ParseJsonProperty(string propertyName, JsonReader reader)
        {
            bool success = true;
            switch (propertyName)
            {
                case "id":
                    id = int.Parse(reader.Value.ToString());
                    break;
                case "name":
                    name = reader.Value.ToString();
                    break;
                case "isNew":
                    isNew = bool.Parse(reader.Value.ToString());
                    break;
                case "thumbnail":
                    thumbnail = reader.Value.ToString();
                    break;
                case "isThumbnailDownloaded":
                    isThumbnailDownloaded = bool.Parse(reader.Value.ToString());
                    break;
                case "topColor":
                    topColor = int.Parse(reader.Value.ToString());
                    break;
                case "bottomColor":
                    bottomColor = int.Parse(reader.Value.ToString());
                    break;
                default:
                    reader.Skip();
                    success = false;
                    break;
            }
            return success;
        }

        protected override bool ParseJsonObject(string propertyName, JsonReader reader)
        {
            return false;
        }

        protected override bool ParseJsonArray(string propertyName, JsonReader reader)
        {
            bool success = true;
            switch (propertyName)
            {
                case "actionLists":
                    // Replaces any list parsed earlier.
                    actionLists = new List<EvdeliaHologram>();
                    // Each FromJson call must move the reader forward, or this loop never reaches
                    // EndArray. Results that are not an EvdeliaHologram are dropped.
                    while (reader.TokenType != JsonToken.EndArray)
                    {
                        var actionList = new EvdeliaHologram().FromJson(reader) as EvdeliaHologram;
                        if (actionList != null)
                            actionLists.Add(actionList);
                    }
                    break;
                default:
                    reader.Skip();
                    success = false;
                    break;
            }
            return success;
        }
    }
}
