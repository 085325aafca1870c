// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: graphics hold their state (text, colour,
// texture, fill), and the EventSystem delivers the host's pointer events to the handlers of the object hit.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData
	{
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerCurrentRaycast { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public int depth { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		/// <summary>
		/// With no EventSystem present, one is made on a new object, unlike Unity, where current is
		/// then null.
		/// </summary>
		public static EventSystem current { get { return FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>(); } }
		/// <summary>The UI objects under the pointer: the target the host named, then its ancestors.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			// Unlike Unity, nothing is hit-tested here; depth falls by one per step up, 0 for the
			// target and -1 for its parent.
			raycastResults.Clear();
			int depth = 0;
			for (Transform t = eventData.pointerCurrentRaycast == null ? null : eventData.pointerCurrentRaycast.transform; t != null; t = t.parent)
				raycastResults.Add(new RaycastResult { gameObject = t.gameObject, depth = depth-- });
		}
	}

	public class EventTrigger : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
		public static UIVertex simpleVert { get { return new UIVertex { color = Color.white }; } }
	}
	public class VertexHelper
	{
		internal readonly List<UIVertex> vertices = new List<UIVertex>();
		public void Clear() { vertices.Clear(); }
		public void AddUIVertexQuad(UIVertex[] verts) { vertices.AddRange(verts); }
	}
	public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

	public class Graphic : UIBehaviour
	{
		Material _material;
		public Color color { get; set; } = Color.white;
		public virtual Material material { get { return _material; } set { _material = value; } }
		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return null; } }
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public void SetAllDirty() { }
		public void SetVerticesDirty() { }
		public void SetMaterialDirty() { }
		/// <summary>Fades the alpha; the stand-in shows the end value at once.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Image : MaskableGraphic
	{
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public float fillAmount { get; set; } = 1;
		public FillMethod fillMethod { get; set; }
		public bool fillClockwise { get; set; } = true;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public override Texture mainTexture { get { return texture; } }
	}

	public class Button : UIBehaviour, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public bool interactable { get; set; } = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}

	public class Slider : UIBehaviour
	{
		public float value { get; set; }
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public RectTransform content;
		public void OnBeginDrag(PointerEventData eventData) { }
		/// <summary>
		/// Moves content by the raw delta, without the clamping, elasticity or inertia of Unity's
		/// ScrollRect.
		/// </summary>
		public void OnDrag(PointerEventData eventData) { if (content != null) content.anchoredPosition += eventData.delta; }
		public void OnEndDrag(PointerEventData eventData) { }
	}

	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public void SetDirty() { }
	}
}
