/*
 * Returns a fixed point two units along the z axis with an upward normal, and never reports
 * failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.AR
{
    public class AndroidDepthSensor : DepthSensor
    {
        public override void GetDepth(Action<Vector3, Vector3> onSuccess, Action onFailure)
        {
            Vector3 position = new Vector3(0, 0, 2);
            Vector3 up = Vector3.up;
            onSuccess(position, up);
        }
    }
}
