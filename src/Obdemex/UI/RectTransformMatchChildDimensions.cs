/*
 * Each LateUpdate, in edit mode too, adds the sizeDelta plus padding of every active child
 * RectTransform on both axes. It writes the totals to whichever axes are enabled and leaves the
 * other axes unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obdemex.UI
{
    /// <summary>
    /// Causes a RectTransform to be resized to match the total of all active children RectTransforms dimensions.
    /// </summary>
    [ExecuteInEditMode]
    public class RectTransformMatchChildDimensions : MonoBehaviour
    {
        public bool matchX;
        public bool matchY;

        public Vector2 padding;

        int lastChildCount;

        RectTransform _rectTransform;

        private void OnEnable()
        {
            // Fetched on enable; LateUpdate expects this object to have a RectTransform.
            _rectTransform = GetComponent<RectTransform>();
        }

        protected void LateUpdate()
        {
            Vector2 total = Vector2.zero;

            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;

                var childRect = child as RectTransform;
                if (childRect == null) continue;

                // Padding is added once per child, e.g. two children 100 wide with padding.x 10
                // give 220; widths and heights are both summed whatever the layout direction.
                total += childRect.sizeDelta + padding;
            }

            var current = _rectTransform.sizeDelta;

            if (matchX)
            {
                current.x = total.x;
            }

            if (matchY)
            {
                current.y = total.y;
            }

            _rectTransform.sizeDelta = current;
        }
    }

}
