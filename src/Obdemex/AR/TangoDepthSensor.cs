/*
 * Finds the surface point and normal at the screen centre from Tango point cloud data. Start waits
 * for the CameraManager module, registers with TangoApplication for depth callbacks and starts a
 * repeating floor search. Each depth pass turns the depth camera to maximum rate, waits until
 * OnTangoDepthAvailable clears _waitingForDepth, then disables it again. The result comes from a
 * plane fit in the point cloud, or else from crossing the centre ray with the last known floor
 * height. A closer hit on the WorldObjects physics layer overrides either.
 */
using Obdemex.Camera;
using Obdemex.Core.Modules;
using System;
using System.Collections;
using Tango;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.AR
{
    public class TangoDepthSensor : DepthSensor, ITangoDepth
    {
        protected CameraManager _cameraManager = null;
        protected TangoApplication _tangoApplication;
        protected TangoPointCloud _pointCloud;

        protected bool _waitingForDepth = false;

        protected float _floorY;
        protected bool _floorFound = false;

        protected void Start()
        {
            ModuleManager.instance.GetModule<CameraManager>(x =>
            {
                _cameraManager = x;

                _tangoApplication = GameObject.FindObjectOfType<TangoApplication>();
                if (_tangoApplication != null)
                    _tangoApplication.Register(this);

                _pointCloud = GameObject.FindObjectOfType<TangoPointCloud>();

                // If either Tango object is missing, the component destroys itself before any
                // floor search starts.
                if (_tangoApplication == null)
                {
                    Debug.LogError("Tango Application not found.");
                    DestroyImmediate(this);
                    return;
                }

                if (_pointCloud == null)
                {
                    Debug.LogError("Tango Point Cloud not found.");
                    DestroyImmediate(this);
                    return;
                }

                _tangoApplication.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MAXIMUM);
                FindFloor();
            });
        }

        public override void GetDepth(Action<Vector3, Vector3> onSuccess, Action onFailure)
        {
            StartCoroutine(_GetDepth(onSuccess, onFailure));
        }

        protected void FindFloor()
        {
            StartCoroutine(_GetDepth(true));
        }

        protected IEnumerator _GetDepth(Action<Vector3, Vector3> onSuccess, Action onFail)
        {
            Vector3 position = Vector3.one;
            Vector3 up = Vector3.up;
            bool positionFound = false;

            // Steps through the inner routine inline, so the plane search below runs only after a
            // fresh depth frame has arrived.
            IEnumerator depthRoutine = _GetDepth();
            while (depthRoutine.MoveNext())
                yield return depthRoutine.Current;

            // Viewport (0.5, 0.5) is the screen centre, so both the touch point and the ray come
            // from the middle of the view.
            Vector3 localTouchPosition = _cameraManager.camera.ViewportToScreenPoint((Vector3.one / 2));
            Ray ray = _cameraManager.camera.ViewportPointToRay((Vector3.one / 2));

            Plane plane;
            if (_pointCloud.FindPlane(_cameraManager.camera, localTouchPosition, out position, out plane))
            {
                up = plane.normal;
                positionFound = true;
            }
            else
            {
                if (_floorFound)
                {
                    // Example: the camera is at y 1.6, the floor is at y 0, and the ray drops 0.4
                    // per unit, so the multiplier is 4 and the point 4 units along the ray lies on
                    // the floor. Level or upward rays give a zero, negative or non-finite
                    // multiplier, and the range check rejects them along with points beyond 50
                    // units.
                    float height = (ray.origin.y - _floorY);
                    float distanceFromPass = ray.origin.y - ray.GetPoint(1).y;

                    float hypotenuseMultiplier = height / distanceFromPass;

                    if (hypotenuseMultiplier > 0 && hypotenuseMultiplier < 50)
                    {
                        position = ray.GetPoint(hypotenuseMultiplier);
                        positionFound = true;
                    }
                }
            }

            RaycastHit hit;
            // A physics hit within 100 units wins if it is nearer than the depth result or if
            // there is no depth result. It is lifted 0.02 above the hit point and given a
            // straight-up normal.
            if (Physics.Raycast(ray, out hit, 100, LayerMask.GetMask("WorldObjects")))
            {
                Vector3 cameraPosition = _cameraManager.camera.transform.position;

                if (Vector3.Distance(cameraPosition, hit.point) < Vector3.Distance(cameraPosition, position) || !positionFound)
                {
                    positionFound = true;
                    position = hit.point + Vector3.up * 0.02f;
                    up = Vector3.up;
                }
            }

            // Normals within 30 degrees of vertical snap to straight up, so a 20-degree tilt
            // becomes exactly Vector3.up.
            if (Vector3.Angle(up, Vector3.up) < 30)
                up = Vector3.up;

            if (positionFound)
            {
                // A null onSuccess is skipped.
                if (onSuccess != null)
                    onSuccess(position, up);
            }
            else
                onFail();
        }

        /// <summary>
        /// Reads any floor the point cloud already holds before waiting, and again after the depth
        /// frame arrives. With repeatForFloor set, a still-missing floor starts another pass, so
        /// the search repeats until a floor is found.
        /// </summary>
        protected IEnumerator _GetDepth(bool repeatForFloor = false)
        {
            _tangoApplication.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MAXIMUM);
            _waitingForDepth = true;

            if (_pointCloud.m_floorFound)
            {
                _floorY = _pointCloud.m_floorPlaneY;
                _floorFound = true;
            }

            _pointCloud.FindFloor();
            while (_waitingForDepth)
                yield return null;

            _tangoApplication.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.DISABLED);

            if (_pointCloud.m_floorFound)
            {
                _floorY = _pointCloud.m_floorPlaneY;
                _floorFound = true;
            }
            else if (repeatForFloor)
            {
                FindFloor();
            }
        }

        /// <summary>
        /// Tango callback that only ends the wait in _GetDepth. The point cloud supplies the depth
        /// data itself.
        /// </summary>
        public void OnTangoDepthAvailable(TangoUnityDepth tangoDepth)
        {
            _waitingForDepth = false;
        }
    }
}
