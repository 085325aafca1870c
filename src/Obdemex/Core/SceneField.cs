/*
 * Serializable scene reference whose implicit conversion yields the stored name, so it can stand
 * wherever a scene-name string is expected.
 */
using UnityEngine;

namespace Obdemex.Core
{
    [System.Serializable]
    public class SceneField
    {
        [SerializeField]
        private Object m_SceneAsset;

        [SerializeField]
        private string m_SceneName = "";
        public string SceneName
        {
            get { return m_SceneName; }
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField.SceneName;
        }
    }
}
