/*
 * Describes one hologram of a pack: its id, name, thumbnail and scene pointers, read from JSON
 * through the parse overrides. Instantiate makes a copy for each marker that carries the pack
 * material and tints the marker. BuildMenu adds one button per scene to a menu and leaves exactly
 * one selected, preferring the scene that is currently shown. The wrapper overrides pass play,
 * mute and height changes on to the live scene instance when there is one.
 */
using Obdemex.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDELIA;
using Obdemex.Core.Modules;
using Obdemex.Network;
using Obdemex.General;
using UnityEngine.Events;
using System.Linq;

namespace Obdemex.Hologram.Evdelia
{
    public class EvdeliaHologram : Hologram
    {
        public int id;

        public string thumbnail;
        public List<SceneDescriptorPointer> scenes;
        internal SceneUpdated sceneUpdated;

        internal HologramMarker marker;
        internal SceneDescriptorInstance _sceneInstance;

        internal Material packMaterial;

        /// <summary>
        /// Returns false for an unknown property after skipping its value; int.Parse throws if "id"
        /// is not an integer.
        /// </summary>
        protected override bool ParseJsonProperty(string propertyName, JsonReader reader)
        {
            bool success = true;
            switch (propertyName)
            {
                case "id":
                    id = int.Parse(reader.Value.ToString());
                    break;
                case "thumbnail":
                    thumbnail = reader.Value.ToString();
                    break;
                case "name":
                    // name is inherited from Hologram.
                    name = reader.Value.ToString();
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
                case "scenes":
                    scenes = new List<SceneDescriptorPointer>();
                    // Relies on FromJson moving the reader forward on each pass; null pointers are
                    // dropped.
                    while (reader.TokenType != JsonToken.EndArray)
                    {
                        var newScenePointer = new SceneDescriptorPointer().FromJson(reader);
                        if (newScenePointer != null)
                            scenes.Add(newScenePointer);
                    }

                    break;
                default:
                    Debug.LogError("Unknown array of EvdeliaHologram: " + propertyName);
                    reader.Skip();
                    success = false;
                    break;
            }
            return success;
        }

        public override Hologram Instantiate(HologramMarker marker)
        {
            var newGroup = new EvdeliaHologram();
            newGroup.id = id;
            newGroup.name = name;
            newGroup.thumbnail = thumbnail;
            // The list is copied, so adding to or removing from the copy leaves this one alone,
            // but the pointers in it are shared.
            newGroup.scenes = new List<SceneDescriptorPointer>(scenes);

            newGroup.marker = marker;
            newGroup.packMaterial = packMaterial;
            // packMaterial must be set before Instantiate, since its "_Color" becomes the marker's
            // selection colour. sceneUpdated and _sceneInstance are not copied.
            marker.SetSelectionMaterial(packMaterial.GetColor("_Color"));

            return newGroup;
        }

        public override void BuildMenu(RectTransform menu)
        {
            HologramMenuManager hologramMenuManager = ModuleManager.instance.GetModuleNow<HologramMenuManager>();

            var buttons = new List<SceneDescriptorButton>();
            // Stays 0 when no scene instance matches, so the first button is selected.
            int selected = 0;

            for (int i = 0; i < scenes.Count(); i++)
            {
                var sceneDescriptorPointer = scenes[i];

                SceneDescriptor currentSceneDescriptor = SceneDescriptor.GetSceneDescriptor(sceneDescriptorPointer.key);

                SceneDescriptorButton newButton = UnityEngine.Object.Instantiate<SceneDescriptorButton>(hologramMenuManager.sceneDescriptorButton);
                newButton.hologram = this;
                newButton.sceneDescriptor = currentSceneDescriptor;
                newButton.transform.SetParent(menu);

                newButton.transform.localScale = Vector3.one;
                // After SetParent the new button is the last child; index childCount - 2 moves it
                // in front of the previous last child. With children A, B, C, adding X gives A, B,
                // X, C and then Y gives A, B, X, Y, C, so buttons keep their order and C stays
                // last.
                newButton.transform.SetSiblingIndex(newButton.transform.parent.childCount - 2);

                newButton.text.text = currentSceneDescriptor.description;
                newButton.thumbnail.texture = currentSceneDescriptor.GetThumbnailTexture();

                newButton.gameObject.SetActive(true);

                // Each button gets its own copy of the pack material, so a change on one button
                // does not reach the others.
                newButton.material = UnityEngine.Object.Instantiate(packMaterial);

                newButton.onSelect.AddListener(delegate ()
                {
                    // The list is read when a button is selected, by which time it holds every
                    // button of this menu; a button with the same descriptor object is not
                    // deselected.
                    foreach (var button in buttons)
                    {
                        // Selecting one button deselects all the others.
                        if (button.sceneDescriptor != currentSceneDescriptor)
                            button.Deselect();
                    }
                });

                buttons.Add(newButton);

                // Matched by reference against the descriptor of the running scene instance.
                if (_sceneInstance != null && newButton.sceneDescriptor == _sceneInstance.sceneDescriptor)
                {
                    selected = i;
                }
            }

            if (buttons.Count() == 0)
            {
                Debug.LogError("No buttons to select!?");
                return;
            }

            // After selecting one button, every other button is deselected directly.
            buttons[selected].Select(false);

            for (int i = 0; i < buttons.Count(); i++)
            {
                if (i == selected)
                    continue;

                buttons[i].Deselect();
            }
        }

        #region wrapper
        public override void SetPlaying(bool playing)
        {
            base.SetPlaying(playing);

            if (_sceneInstance == null)
                return;

            // Every actor's asset is played or paused together.
            foreach (var item in _sceneInstance.actors)
            {
                if (playing)
                    item.evdeliaAsset.Play();
                else
                    item.evdeliaAsset.Pause();
            }
        }

        public override void SetMuted(bool muted)
        {
            base.SetMuted(muted);

            if (_sceneInstance == null)
                return;

            foreach (var audioSource in _sceneInstance.audioSources)
            {
                audioSource.mute = muted;
            }
        }

        public override void SetHeight(float height)
        {
            base.SetHeight(height);

            if (_sceneInstance == null)
                return;

            // Height is divided by _scale to get local units: a height of 0.5 with _scale 2 puts
            // the instance 0.25 up.
            _sceneInstance.transform.localPosition
                = Vector3.zero + Vector3.up * (height / _scale);
        }
        #endregion

        /// <summary>
        /// Invoked by EvdeliaDataManager after a newer version of one of this hologram's scenes has
        /// been merged and saved.
        /// </summary>
        internal delegate void SceneUpdated();
    }
}
