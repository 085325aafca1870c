using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NatCamU.Extensions;
using NatCamU.Internals;

namespace NatCamU
{
    /// <summary>
    /// Helper component used for displaying the camera preview in a <see cref="UnityEngine.UI.Graphic"/>. This component should be 
    /// attached to a UI Graphic such as RawImage.
    /// This component provides a number of options for controlling how the preview is displayed in its graphic.
    /// It has the ability to apply scaling and panning to the camera preview, along with optional pan and zoom gestures 
    /// for improved preview displaying. 
    /// The NatCamPreview class also offers the ability to track single-finger taps made on its graphic, and convert this to a camera focus coordinate.
    /// </summary>
    [RequireComponent(typeof(EventTrigger), typeof(Graphic))]
    [NCDoc(20)]
    public sealed class NatCamPreview : MonoBehaviour, IPointerUpHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IInitializePotentialDragHandler, IMeshModifier, IEventSystemHandler, IScrollHandler
    {
        /// <summary>
        /// Used as the per-second rate for both the tween reset and the inertia velocity smoothing.
        /// </summary>
        private const float resetSpeed = 9f;
        private const float doubleTapTimeEps = 0.2f;
        /// <summary>
        /// Squared so it can be compared with sqrMagnitude. The distance limit is 0.05.
        /// </summary>
        private const float doubleTapPositionEps = 0.05f * 0.05f;

        private const string modeTip = "This dictates how NatCam applies zooming. DigitalZoomAsFallback mode will \r\n        use shader-accelerated digital zoom as a fallback when hardware zooming is not available. ForceDigitalZoomOnly \r\n        mode will always perform digital zoom regardless of whether the camera supports optical zoom. Forcing hardware \r\n        optical zoom is implied when no NatCamPreviewUIPanelZoomer is active in the scene. ZoomSpeedOverrideOnly mode \r\n        will override NatCam's default zoomSpeed when performing pinchToZoom, but will not digitally zoom the \r\n        camera preview.";

        private const string pinchTip = "Whether pinch gestures should be tracked for zooming.";
        private const string tapTip = "Whether tap gestures should be detected for focusing.";
        private const string panTip = "Whether drag gestures should be detected for panning. Panning can only work when \r\n\t\tthe zoom mode is set to ForceDigitalZoomOnly.";
        private const string transformModeTip = "How the view will be transformed.";
        private const string panBehaviourTip = "The type of movement that is allowed during panning";
        private const string inertiaTip = "If true, the panning will not come to a stop, but decelerate once the user stops \r\n\t\tdragging.";
        private const string maxZoomTip = "The maximum zoom ratio allowed.";
        private const string resetTip = "How resetting will be animated.";
        private const string elasticTip = "The amount of freedom allowed when panning beyond the bounds of the view.";
        private const string decelTip = "The rate at which panning slows down when the user stops dragging. Lower values \r\n\t\tstop faster.";
        private const string bgTip = "The background color when the user pans out of the bounds of the view.";
        private const string scaleTip = "This dictates how NatCam applies scaling considering the active camera's preview resolution.";
        private const string doubleTapTip = "If enabled, Reset will be called when a double-tap is detected.";
        private const string scaleOrientationTip = "Whether scaling should account for the app orientation.";

        [Tooltip(scaleOrientationTip)] public bool scaleWithOrientation;

        [Header("Focusing")]
        /// <summary>
        /// Whether tap gestures should be detected for focusing.
        /// This only works with the active camera's FocusMode is set to either TapToFocus or HybridFocus.
        /// </summary>
        [NCDoc(13, 120)]
        [Tooltip(tapTip)] public bool trackFocusGestures;

        /// <summary>
        /// Whether drag gestures should be detected for panning. This only applies when the zoom mode is ForceDigitalZoomOnly.
        /// </summary>
		[Tooltip(panTip), Header("Panning")] public bool trackPanGestures;

        [Header("Zooming")]
        /// <summary>
        /// Whether pinch gestures should be tracked for zooming.
        /// </summary>
        [NCDoc(14, 121)]
        [Tooltip(pinchTip)] public bool trackZoomGestures;

        /// <summary>
        /// Specifies the method for applying zoom when using pinch-to-zoom.
        /// DigitalZoomAsFallback mode will use shader-accelerated digital zoom as a fallback when hardware zooming is not available.
        /// ForceDigitalZoomOnly mode will always perform digital zoom regardless of whether the camera supports optical zoom.
        /// Forcing hardware optical zoom is implied when no NatCamPreviewUIPanelZoomer is active in the scene.
        /// ZoomSpeedOverrideOnly mode will override NatCam's default zoomSpeed when performing pinchToZoom, but will not digitally zoom the camera preview.
        /// </summary>
        [Tooltip(modeTip)]
        [NCRef(1)]
        [NCDoc(70)] public ZoomMode zoomMode;

        [Header("Reset")]
        /// <summary>
        /// How resetting will be animated.
        /// </summary>
		[Tooltip(resetTip)] public ResetMode resetMode;

        /// <summary>
		/// Whether double-tap should reset this preview. Resetting means setting the zoomRatio to 1 and panRatio to (0, 0).
        /// </summary>
		[Tooltip(doubleTapTip)] public bool doubleTapToReset;

        /// <summary>
        /// Whether this preview can track any kind of gestures.
        /// </summary>
        [Header("Top Level")]
        public bool trackingEnabled = true;

        /// <summary>
        /// How the view will be transformed.
        /// </summary>
		[Tooltip(transformModeTip)] public TransformMode transformMode = TransformMode.VertexTransform;

        [Header("Scaling")]
        /// <summary>
        /// This dictates how NatCam applies scaling considering the active camera's preview resolution.
        /// </summary>
        [Tooltip(scaleTip)]
        [NCRef(0)]
        [NCDoc(68)] public ScaleMode scaleMode = ScaleMode.FillView;

        /// <summary>
        /// The current graphic in this component.
        /// </summary>
        private UnityEngine.UI.Graphic graphic
        {
            get
            {
                // Looked up once and then cached.
                _graphic = _graphic ?? GetComponent<Graphic>();
                return _graphic;
            }
        }

        /// <summary>
		/// Returns true when no touches are registered on this preview.
        /// </summary>
        [HideInInspector]
        public bool noDragOccured
        {
            get
            {
                return touchRegister.Count == 0;
            }
        }

        /// <summary>
        /// The type of movement that is allowed during panning
        /// </summary>
        [Tooltip(panBehaviourTip)] public ScrollRect.MovementType panBehaviour = ScrollRect.MovementType.Elastic;

        /// <summary>
        /// The amount of freedom allowed when panning beyond the bounds of the view.
        /// </summary>
        [Tooltip(elasticTip), Range(0, 1f)] public float panElasticity = 0.135f;

        /// <summary>
        /// If true, the panning will not come to a stop, but decelerate once the user stops dragging.
        /// </summary>
        [Tooltip(inertiaTip)] public bool panInertia = true;

        /// <summary>
        /// The rate at which panning slows down when the user stops dragging. Lower values stop faster.
        /// </summary>
        [Range(0, 1f), Tooltip(decelTip)] public float panDecelerationRate = 0.095f;

        /// <summary>
        /// The background color when the user pans out of the bounds of the view.
        /// </summary>
        [Tooltip(bgTip)] public Color panBackgroundColor = Color.black;

        /// <summary>
        /// The maximum zoom ratio allowed.
        /// </summary>
        [Range(1, 4f), Tooltip(maxZoomTip)] public float maxZoomRatio = 3f;

        /// <summary>
        /// The current zoom ratio of this preview.
        /// </summary>
        [HideInInspector, NCDoc(71)] public float zoomRatio = 1;

        private Graphic _graphic;
        private Dictionary<int, Vector2> previous = new Dictionary<int, Vector2>();
        private Dictionary<int, Vector2> current = new Dictionary<int, Vector2>();
        private List<int> touchRegister = new List<int>();

        private Material material;
        private Material originalMaterial;
        private Vector2 viewSize = new Vector2();
        private Vector2 panRatio = new Vector2();
        private Vector2 velocity = Vector2.zero;
        private bool dragOccured = false;
        private bool resetting = false;
        private PointerEventData lingeringTap = null;
        private Vector2 panDelta;
        private Vector2 zoomDelta;
        private Vector2 previousDelta;
        private Vector2 currentDelta;
        private Vector2 prevPanRatio;
        private Vector2 dims;

        void OnDisable()
        {
            // Restores the material read in Awake and destroys the one created there.
            graphic.material = originalMaterial;
            Destroy(material);
            material = null;
        }

        void OnEnable()
        {
            // Makes again the material that OnDisable destroyed, and assigns it as Awake does.
            if (material == null)
            {
                material = new Material(Shader.Find("Hidden/NatCam/View2D"));
            }
            if (transformMode == TransformMode.GraphicTransform)
            {
                graphic.material = material;
            }
        }
        
        /// <summary>
        /// Setup the component.
        /// </summary>
        private void Awake()
        {
            // Setup components
            graphic.raycastTarget = true;
            material = new Material(Shader.Find("Hidden/NatCam/View2D"));
            // Read before the assignment below so OnDisable can restore the graphic's own
            // material.
            originalMaterial = graphic.material;
            // Assign desired material
            if (transformMode == TransformMode.GraphicTransform)
            {
                graphic.material = material;
            }
            zoomRatio = 1;
        }

        /// <summary>
        /// Update the preview's scale and position.
        /// </summary>
        private void LateUpdate()
        {
            // Update viewsize and dims
            if (graphic.mainTexture != null)
            {
                // The camera preview is always sized by orientation. Other textures are sized by
                // orientation only when scaleWithOrientation is set.
                dims = (graphic.mainTexture == NatCam.Preview) ? OrientedDimensions(NatCam.Preview) : scaleWithOrientation ? OrientedDimensions(graphic.mainTexture) : new Vector2(graphic.mainTexture.width, graphic.mainTexture.height);
            }
            else
            {
                // Without a texture, dims follow the rect, so fitting leaves the rect's aspect
                // unchanged.
                dims = graphic.rectTransform.rect.size;
            }
            // Return while resetting
            if (resetting)
            {
                return;
            }
            // Unscaled time keeps panning moving when Time.timeScale is zero.
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(panRatio, -panArea, panArea);
            if (!dragOccured)
            {
                // Perform inertial or elastic panning
                if (offset != Vector2.zero || velocity != Vector2.zero)
                {
                    Vector2 position = panRatio;
                    for (int axis = 0; axis < 2; axis++)
                    {
                        if (panBehaviour == ScrollRect.MovementType.Elastic && offset[axis] != 0)
                        {
                            float speed = velocity[axis];
                            // Eases the pan back toward the bound by the distance it overshoots.
                            // panElasticity is the smoothing time in seconds.
                            position[axis] = Mathf.SmoothDamp(panRatio[axis], panRatio[axis] - offset[axis], ref speed, panElasticity, Mathf.Infinity, deltaTime);
                            velocity[axis] = speed;
                        }
                        else if (panInertia)
                        {
                            // panDecelerationRate is the fraction of velocity kept per second, so
                            // the decay does not depend on frame rate. Example: 0.095 at 60 fps
                            // keeps about 0.96 of the velocity each frame and 9.5 percent after
                            // one second.
                            velocity[axis] *= Mathf.Pow(panDecelerationRate, deltaTime);
                            // Without this cutoff the velocity would only approach zero, and this
                            // branch would keep running every frame.
                            if (Mathf.Abs(velocity[axis]) < 0.008f)
                            {
                                velocity[axis] = 0;
                            }
                            position[axis] += velocity[axis] * deltaTime;
                        }
                        else
                        {
                            velocity[axis] = 0;
                        }
                    }
                    if (velocity != Vector2.zero)
                    {
                        if (panBehaviour == ScrollRect.MovementType.Clamped)
                        {
                            offset = CalculateOffset(position, -panArea, panArea);
                            position -= offset;
                        }
                        panRatio = position;
                    }
                }
            }
            // Panning inertia
            if (panInertia && dragOccured)
            {
                // Estimates velocity from the last pan step and smooths toward it, so a release
                // carries on in the recent drag direction. prevPanRatio only changes on a pan
                // step.
                Vector3 newVelocity = (panRatio - prevPanRatio) / deltaTime;
                velocity = Vector3.Lerp(velocity, newVelocity, resetSpeed * deltaTime);
            }
            // Set the preview's transform
            UpdateTransform();
        }

        /// <summary>
        /// OnPointerDown (IPointerDownHandler).
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!trackingEnabled)
            {
                return;
            }
            // Double-tap reset
            if (lingeringTap != null)
            {
                // A second press within 0.2 s of the stored tap, and within 0.05 of it in main
                // camera viewport units, counts as a double tap.
                if (Time.unscaledTime - eventData.clickTime < doubleTapTimeEps)
                {
                    // Relax threshold to allow reset spots outside of this preview
                    Vector2 diffPosition = Camera.main.ScreenToViewportPoint(eventData.pressPosition - lingeringTap.pressPosition);
                    if (diffPosition.sqrMagnitude < doubleTapPositionEps)
                    {
                        if (doubleTapToReset)
                        {
                            Reset();
                        }
                        lingeringTap = null;
                        return;
                    }
                }
            }
            // A second press that is not a double tap clears the stored tap instead of replacing
            // it, so the press after that starts a new pair.
            if (lingeringTap == null)
            {
                lingeringTap = eventData;
            }
            else
            {
                lingeringTap = null;
            }
        }

        /// <summary>
        /// OnPointerUp (IPointerUpHandler).
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Only a press that neither dragged nor left a registered touch sets focus. The point
            // is given in main camera viewport coordinates, 0 to 1.
            if (!dragOccured && trackingEnabled && trackFocusGestures && noDragOccured && NatCam.ActiveCamera != null)
            {
                // Tap to focus
                if (NatCam.ActiveCamera.FocusMode == FocusMode.TapToFocus || NatCam.ActiveCamera.FocusMode == FocusMode.HybridFocus)
                {
                    NatCam.ActiveCamera.SetFocus(Camera.main.ScreenToViewportPoint(eventData.pressPosition));
                }
            }
            // Cleared on every release so the next press can set focus again.
            dragOccured = false;
        }

        /// <summary>
        /// OnInitializePotentialDrag (IInitializePotentialDragHandler).
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // A new press stops any inertial pan and forgets touches from the previous gesture.
            velocity = Vector2.zero;
            touchRegister.Clear();
        }

        /// <summary>
        /// OnDrag (IDragHandler).
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // Return if disabled
            if (resetting || !trackingEnabled)
            {
                return;
            }
            // Begin
            dragOccured = true;
            // Register touch if necessary
            if (!touchRegister.Contains(eventData.pointerId) && touchRegister.Count < 2)
            {
                touchRegister.Add(eventData.pointerId);
            }
            // Setup dictionary if necessary
            if (!current.ContainsKey(touchRegister[0]))
            {
                current.Add(touchRegister[0], Vector2.zero);
                previous.Add(touchRegister[0], Vector2.zero);
            }
            if (touchRegister.Count > 1 && !current.ContainsKey(touchRegister[1]))
            {
                current.Add(touchRegister[1], Vector2.zero);
                previous.Add(touchRegister[1], Vector2.zero);
            }
            // Stores each pointer's position before and after this event, so a moving finger
            // updates only its own entries.
            previous[eventData.pointerId] = eventData.position - eventData.delta;
            current[eventData.pointerId] = eventData.position;
            // Rect size times the canvas scale factor, in the same screen pixels as the event
            // positions.
            viewSize.Set(graphic.canvas.scaleFactor * graphic.rectTransform.rect.width, graphic.canvas.scaleFactor * graphic.rectTransform.rect.height);
            // Pinch
            bool isPinch = touchRegister.Count > 1;
            if (isPinch)
            {
                // Check if appropriate
                if (!trackZoomGestures || !touchRegister.Contains(eventData.pointerId))
                {
                    return;
                }
                // Caculate Zoom
                previousDelta = Abs(previous[touchRegister[0]] - previous[touchRegister[1]]);
                currentDelta = Abs(current[touchRegister[0]] - current[touchRegister[1]]);
                // Adds this event's change in finger spread to the total from earlier events of
                // the same gesture.
                zoomDelta += currentDelta - previousDelta;
                // Caps the accumulated spread at UpperLimit and keeps both components at zero or
                // above, so the ratio below never drops under 1.
                zoomDelta = ClampMagnitude(zoomDelta, 0, UpperLimit());
                // Divides the view area by the area left after removing the accumulated pinch
                // spread, then squares the result. Example: a 1000 x 500 view and zoomDelta (100,
                // 50) give 500000 / (900 * 450) = 1.235, which squares to about 1.52.
                zoomRatio = viewSize.x * viewSize.y / ((viewSize.x - zoomDelta.x) * (viewSize.y - zoomDelta.y));
                zoomRatio *= zoomRatio;
                zoomRatio = Mathf.Clamp(zoomRatio, 1, maxZoomRatio);
            }
            // Panning
            else
            {
                // Check if appropriate
                if (!trackPanGestures)
                {
                    return;
                }
                // Has to be digital zoom
                if (zoomMode != ZoomMode.ForceDigitalZoomOnly)
                {
                    return;
                }
                // Calculate pan
                panDelta = previous[touchRegister[0]] - current[touchRegister[0]];
                prevPanRatio = panRatio;
                panRatio += new Vector2(panDelta.x / viewSize.x, panDelta.y / viewSize.y) * (1 / zoomRatio);
            }
            // Clamp pan offset
            switch (panBehaviour)
            {
                case ScrollRect.MovementType.Clamped:
                    panRatio = ClampExtent(panRatio, -panArea, panArea);
                    break;
                case ScrollRect.MovementType.Elastic:
                    Vector2 offset = CalculateOffset(panRatio, -panArea, panArea);
                    if (offset.x != 0)
                    {
                        // Pulls the pan back by a rubber-band share of the overshoot, scaled by
                        // the pan room 1 - 1 / zoomRatio.
                        panRatio.x -= RubberDelta(offset.x, 1 - 1 / zoomRatio);
                    }
                    if (offset.y != 0)
                    {
                        panRatio.y -= RubberDelta(offset.y, 1 - 1 / zoomRatio);
                    }
                    break;
                case ScrollRect.MovementType.Unrestricted:
                    break;
            }
            // Set transform
            UpdateTransform();
        }

        /// <summary>
        /// OnEndDrag (IEndDragHandler).
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            // Reset deltas
            currentDelta = previousDelta = Vector2.zero;
            // Reset velocity
            if (touchRegister.Count == 2)
            {
                // Ending a pinch drops velocity, so lifting two fingers does not fling the view.
                velocity = Vector2.zero;
            }
            // Unregister touch
            touchRegister.Remove(eventData.pointerId);
            // Both maps are emptied here, and OnDrag adds entries again for touches that are still
            // registered.
            current.Clear();
            previous.Clear();
        }

        /// <summary>
        /// OnScroll (IScrollHandler)
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            return;
        }

        /// <summary>
        /// Assign vertices to this <see cref="UnityEngine.UI.Graphic"/> that represent the current viewport.
        /// </summary>
        public void ModifyMesh(VertexHelper helper)
        {
            // Builds a single quad covering the whole texture. UVs run bottom-left, top-left,
            // top-right, bottom-right to match the vertex order, so zoom and pan come only from
            // the vertex positions.
            Vector3[] vertices = CalculateVertices();
            UIVertex[] _vertices = new UIVertex[4];
            var vert = UIVertex.simpleVert;
            Color32 color32 = graphic == null ? Color.white : graphic.color;

            vert.position = vertices[0];
            vert.uv0 = new Vector2(0, 0);
            vert.color = color32;
            _vertices[0] = vert;
            vert.position = vertices[1];
            vert.uv0 = new Vector2(0, 1);
            vert.color = color32;
            _vertices[1] = vert;
            vert.position = vertices[2];
            vert.uv0 = new Vector2(1, 1);
            vert.color = color32;
            _vertices[2] = vert;
            vert.position = vertices[3];
            vert.uv0 = new Vector2(1, 0);
            vert.color = color32;
            _vertices[3] = vert;

            helper.Clear();
            helper.AddUIVertexQuad(_vertices);
        }

        /// <summary>
        /// Assign vertices to a <see cref="UnityEngine.Mesh"/> to this <see cref="UnityEngine.UI.Graphic"/> that represent the current viewport.
        /// </summary>
        public void ModifyMesh(Mesh mesh)
        {
        }

        /// <summary>
        /// Calculates the vertex positions of the viewport using the scroll and zoom states.
        /// </summary>
        /// <returns>The viewport coordinates.</returns>
        private Vector3[] CalculateVertices()
        {
            // Calculate appropriate width and height of the preview
            float width, height;
            // In GraphicTransform mode the mesh stays at the fitted size with no shift, and the
            // shader receives zoom and pan instead.
            float scale = transformMode == TransformMode.VertexTransform ? zoomRatio : 1f;
            CalculateExtents(out width, out height);
            // Calculate its UV
            Vector2 min = Vector2.zero;
            Vector2 max = Vector2.one;
            // Determine UV coordinate extents based on its dimensions
            Vector2 extents = new Vector2(width, height) * scale;
            Vector2 shift = transformMode == TransformMode.VertexTransform ? Vector2.Scale(panRatio, extents) : Vector2.zero;
            // Set the aspect of the UV based on the range of scaling
            min.x *= (width);
            min.y *= (height);
            max.x *= (width);
            max.y *= (height);
            // Apply custom zooming
            min.x = ((min.x) - 0.5f * width) * scale + 0.5f * width;
            min.y = ((min.y) - 0.5f * height) * scale + 0.5f * height;
            max.x = ((max.x) - 0.5f * width) * scale + 0.5f * width;
            max.y = ((max.y) - 0.5f * height) * scale + 0.5f * height;
            // Apply custom panning
            min -= shift;
            max -= shift;
            // Return world space coordinates offset from pivot
            Vector3 pivot = new Vector3(graphic.rectTransform.pivot.x, graphic.rectTransform.pivot.y, 0);
            Vector3 offset = new Vector3(pivot.x * width, pivot.y * height, 0);
            var vertices = new Vector3[]
            {
                new Vector3(min.x, min.y, 0) - offset,
                new Vector3(min.x, max.y, 0) - offset,
                new Vector3(max.x, max.y, 0) - offset,
                new Vector3(max.x, min.y, 0) - offset,
            };
            return vertices;
        }

        /// <summary>
        /// Calculates the appropriate width and height of the rect.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        private void CalculateExtents(out float width, out float height)
        {
            // Extents stay zero when there is no graphic.
            width = height = 0;
            // Check that we have all touch components
            if (graphic == null)
            {
                return;
            }

            // With no dims yet, the rect's own size is used, so the image keeps the rect's aspect.
            dims = dims == Vector2.zero ? graphic.rectTransform.rect.size : dims;

            // Calculate dimensions and proportions
            var viewDimensions = dims;
            var viewProportions = viewDimensions.x / viewDimensions.y;
            var rectProportions = graphic.rectTransform.rect.size.x / graphic.rectTransform.rect.size.y;

            // Channelling all contanier modes
            switch (scaleMode)
            {
                case ScaleMode.FixedWidthVariableHeight:
                    width = graphic.rectTransform.rect.width;
                    height = width / viewProportions;
                    break;
                case ScaleMode.FixedHeightVariableWidth:
                    height = graphic.rectTransform.rect.height;
                    width = height * viewProportions;
                    break;
                case ScaleMode.FillView:
                    // Check if the rect's proportions are wider or comparatively shorter than the image dimensions
                    if (viewProportions > rectProportions)
                    {
                        goto case ScaleMode.FixedHeightVariableWidth;
                    }
                    else
                    {
                        goto case ScaleMode.FixedWidthVariableHeight;
                    }
                case ScaleMode.FillScreen:
                    // Uniform scale that makes the image cover the whole canvas pixel rect,
                    // converted back to canvas units by dividing by scaleFactor. Example: a 1080 x
                    // 1920 canvas, a 1280 x 720 image and scale factor 1 give max(0.84, 2.67), so
                    // the size is 3413 x 1920.
                    float fillScale = Mathf.Max(graphic.canvas.pixelRect.width / viewDimensions.x, graphic.canvas.pixelRect.height / viewDimensions.y) / graphic.canvas.scaleFactor;
                    width = fillScale * viewDimensions.x;
                    height = fillScale * viewDimensions.y;
                    break;
                case ScaleMode.None:
                    width = graphic.rectTransform.rect.width;
                    height = graphic.rectTransform.rect.height;
                    break;
            }
        }

        /// <summary>
        /// Resets this preview using this preview's bound reset mode.
        /// </summary>
        public void Reset()
        {
            Reset(this.resetMode);
        }

        /// <summary>
        /// Reset this preview.
        /// </summary>
        /// <param name="mode">The mode used to reset the preview.</param>
        public void Reset(ResetMode mode)
        {
            switch (mode)
            {
                case ResetMode.Snap:
                    zoomRatio = 1f;
                    // zoomDelta is cleared too, so the next pinch does not jump back to the old
                    // zoom.
                    zoomDelta = panDelta = panRatio = Vector2.zero;
                    break;
                case ResetMode.Tween:
                    TweenReset().Invoke(this);
                    break;
            }
        }

        /// <summary>
        /// Updates the graphic's transform with the appropriate calculations.
        /// </summary>
        private void UpdateTransform()
        {
            switch (zoomMode)
            {
                case ZoomMode.DigitalZoomAsFallback:
                    // Hardware zoom is used only while a playing camera reports zoom support.
                    // Otherwise the digital path is taken.
                    if (NatCam.IsPlaying && NatCam.ActiveCamera != null && NatCam.ActiveCamera.IsZoomSupported)
                    {
                        goto case ZoomMode.ForceOpticalZoomOnly;
                    }
                    else
                    {
                        goto case ZoomMode.ForceDigitalZoomOnly;
                    }
                case ZoomMode.ForceDigitalZoomOnly:
                    if (transformMode == TransformMode.GraphicTransform)
                    {
                        graphic.materialForRendering.SetFloat("_ZoomFactor", zoomRatio);
                    }
                    break;
                case ZoomMode.ForceOpticalZoomOnly:
                    // Maps zoomRatio 1 to 0 and maxZoomRatio to 1. Example: zoomRatio 2 with
                    // maxZoomRatio 3 gives 0.5. Nothing is zoomed before a camera is active.
                    if (NatCam.ActiveCamera != null)
                    {
                        NatCam.ActiveCamera.ZoomRatio = (zoomRatio - 1) / (maxZoomRatio - 1);
                    }
                    break;
            }
            if (transformMode == TransformMode.GraphicTransform)
            {
                graphic.materialForRendering.SetVector("_PanFactor", panRatio);
                graphic.materialForRendering.SetColor("_BackgroundColor", panBackgroundColor);
            }
            else
            {
                // VertexTransform redraws through ModifyMesh, which reads zoomRatio and panRatio.
                graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Largest pan in either direction, as a fraction of the view, that keeps the zoomed image
        /// covering the view. Example: zoomRatio 2 gives 0.25, while zoomRatio 1 gives 0, so there
        /// is no in-bounds pan at all.
        /// </summary>
        private Vector2 panArea
        {
            get
            {
                return Vector2.one * 0.5f * (1 - 1 / zoomRatio);
            }
        }

        private Vector2 Abs(Vector2 vector)
        {
            return new Vector2(Mathf.Abs(vector.x), Mathf.Abs(vector.y));
        }

        /// <summary>
        /// Scales the vector to a magnitude in [lower, upper] while keeping its x:y ratio, then
        /// clamps each component to the same range. A zero y always yields zero, so a purely
        /// horizontal spread never zooms. Example: (30, 40) with upper 25 becomes (15, 20).
        /// </summary>
        private Vector2 ClampMagnitude(Vector2 vector, float lower, float upper)
        {
            if (vector.y == 0)
            {
                return Vector2.zero;
            }
            float xSign = Mathf.Sign(vector.x);
            float ySign = Mathf.Sign(vector.y);
            float m = Mathf.Abs(vector.x) / Mathf.Abs(vector.y);
            float m2 = Mathf.Pow(m, 2);
            float mag = Mathf.Abs(vector.magnitude);
            float clampMag = Mathf.Clamp(mag, lower, upper);
            float clampMag2 = Mathf.Pow(clampMag, 2);
            float yClamped = ySign * Mathf.Sqrt(clampMag2 / (1 + m2));
            float xClamped = xSign * m * yClamped;
            vector.Set(Mathf.Clamp(xClamped, lower, upper), Mathf.Clamp(yClamped, lower, upper));
            return vector;
        }

        private Vector2 ClampExtent(Vector2 vector, Vector2 minPoint, Vector2 maxPoint)
        {
            vector.x = Mathf.Clamp(vector.x, minPoint.x, maxPoint.x);
            vector.y = Mathf.Clamp(vector.y, minPoint.y, maxPoint.y);
            return vector;
        }

        /// <summary>
        /// Solves (w - d)(h - d) = w * h / maxZoomRatio for d, with w and h the view size in
        /// pixels, and returns the smaller root. That root is the pinch spread at which the area
        /// ratio reaches maxZoomRatio. Example: a 1000 x 500 view with maxZoomRatio 3 gives roots
        /// of about 1228.7 and 271.3, so the limit is 271.3, and 728.7 * 228.7 is about 500000 / 3.
        /// </summary>
        private float UpperLimit()
        {
            float a = viewSize.x * viewSize.y;
            float b = maxZoomRatio;
            float A = 1;
            float B = -(viewSize.x + viewSize.y);
            float C = a * (1 - 1 / b);
            float limitMag1 = (-B + Mathf.Sqrt(Mathf.Pow(B, 2) - 4 * A * C)) / (2 * A);
            float limitMag2 = (-B - Mathf.Sqrt(Mathf.Pow(B, 2) - 4 * A * C)) / (2 * A);
            float limitMag = Mathf.Min(limitMag1, limitMag2);
            return limitMag;
        }

        private float RubberDelta(float overStretching, float viewSize)
        {
            // Resistance curve for overshoot: the result grows with the overshoot but always stays
            // below viewSize. Example: an overshoot of 0.1 with viewSize 0.5 gives about 0.05.
            return (1 - (1 / (Mathf.Abs(overStretching) * .55f / viewSize + 1))) * viewSize * Mathf.Sign(overStretching);
        }

        private bool Approximately(float a, float b, float d = 0.01f)
        {
            return Mathf.Abs(a - b) < d;
        }

        /// <summary>
        /// Returns how far the vector lies outside [minPoint, maxPoint] on each axis, and zero when
        /// inside. After the sign flip, the value is positive past the maximum and negative below
        /// the minimum. Example: x = 0.3 with a maximum of 0.25 gives 0.05.
        /// </summary>
        private Vector2 CalculateOffset(Vector2 vector, Vector2 minPoint, Vector2 maxPoint)
        {
            Vector2 offset = Vector2.zero;
            if (vector.x < minPoint.x)
            {
                offset.x = minPoint.x - vector.x;
            }
            else if (vector.x > maxPoint.x)
            {
                offset.x = maxPoint.x - vector.x;
            }
            if (vector.y < minPoint.y)
            {
                offset.y = minPoint.y - vector.y;
            }
            else if (vector.y > maxPoint.y)
            {
                offset.y = maxPoint.y - vector.y;
            }
            offset *= -1;
            return offset;
        }

        private IEnumerator TweenReset()
        {
            resetting = true;
            // Each frame moves zoomRatio and panRatio by resetSpeed * deltaTime of the remaining
            // distance, about 15 percent at 60 fps. It stops once zoom is within 0.01 of 1 and pan
            // within 0.1 of zero, and leaves the last values as they are. Unscaled time keeps the
            // reset moving when Time.timeScale is zero.
            while (!Approximately(zoomRatio, 1, 0.01f) || Vector2.SqrMagnitude(panRatio) > 0.1f * 0.1f)
            {
                zoomRatio = Mathf.Lerp(zoomRatio, 1, resetSpeed * Time.unscaledDeltaTime);
                panRatio = Vector2.Lerp(panRatio, Vector2.zero, resetSpeed * Time.unscaledDeltaTime);
                UpdateTransform();
                yield return null;
            }
            // Clearing zoomDelta makes the next pinch start from no spread.
            zoomDelta = Vector2.zero;
            resetting = false;
        }
        
        /// <summary>
        /// Returns orientation aware dimensions of given texture.
        /// </summary>
        /// <param name="tex"></param>
        /// <returns></returns>
        private Vector2 OrientedDimensions(Texture tex)
        {
            // Outside mobile platforms the texture size is returned unchanged. On mobile the
            // shorter side becomes the width in portrait and the height otherwise. Example: 1280 x
            // 720 in portrait gives 720 x 1280.
            Vector2 dims = new Vector2(tex.width, tex.height);
            if (!Application.isMobilePlatform)
            {
                return dims;
            }
            // && binds tighter than ||, so device orientation is only checked under AutoRotation.
            var portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown || Screen.orientation == ScreenOrientation.AutoRotation && (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown);
            int portaitWidth = Mathf.RoundToInt(Mathf.Min(dims.x, dims.y));
            int portaitHeight = Mathf.RoundToInt(Mathf.Max(dims.x, dims.y));
            dims.x = portrait ? portaitWidth : portaitHeight;
            dims.y = portrait ? portaitHeight : portaitWidth;
            return dims;
        }
    }
}
