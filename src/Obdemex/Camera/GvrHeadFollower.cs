using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Obdemex.Camera
{
    /// <summary>
    /// Head orientation is sampled from a background thread, from physics steps and from frames.
    /// Each LateUpdate eases toward an average of the samples up to about 80 ms ago.
    /// </summary>
    public class GvrHeadFollower : MonoBehaviour
    {
        public GvrHead head;
        private object mutex = new object();

        private Queue<RotationTimePair> poseData = new Queue<RotationTimePair>();
        private static readonly System.DateTime Jan1st1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        /// <summary>
        /// Wall-clock UTC milliseconds, used only to compare sample ages.
        /// </summary>
        private static long Millis
        {
            get { return (long)(System.DateTime.UtcNow - Jan1st1970).TotalMilliseconds; }
        }

        private struct RotationTimePair
        {
            internal long time;
            internal Quaternion rotation;
        }

        public void Start()
        {
            new Thread(() =>
            {
                // Unity's null: sampling ends once the component is destroyed.
                while (this)
                {
                    AddPose();
                    // Samples about every 2 ms, independent of frame rate.
                    Thread.Sleep(2);
                }
            }).Start();
        }

        public void LateUpdate()
        {
            AddPose();
            // Slerp at 0.85 closes 85% of the gap each frame, so a 20 degree difference shrinks to
            // 3 degrees.
            transform.rotation = Quaternion.Slerp(transform.rotation, GetPoseAtTime(Millis - 80), 0.85f);
        }

        public void Update()
        {
            
        }

        public void FixedUpdate()
        {
            AddPose();
        }

        /// <summary>
        /// Stores the current headpose and timecode into poseData.
        /// </summary>
        private void AddPose()
        {
            RotationTimePair newRTPair = new RotationTimePair();

            newRTPair.time = Millis;
            newRTPair.rotation = GvrViewer.Instance.HeadPose.Orientation;
            // Both the sampling thread and the main thread write the queue.
            lock(mutex)
                poseData.Enqueue(newRTPair);
            return;
        }

        /// <summary>
        /// Returns the quaternion rotation to use based on the following algorithm:
        /// -Dequeues the stored data points until the one closest to the provided time has been passed;
        /// -cumulatively averages the rotations dequeued on the way.
        /// NOTE: the queue "poseData" is not a priority queue, and will always pop off the oldest data first.
        /// </summary>
        /// <param name="millis">The time to play back the headpose for. The timestamp passed in will be used to find the closest sample of data to it</param>
        /// <returns>The averaged rotation based on the method described above, in rotation format.</returns>
        private Quaternion GetPoseAtTime(long millis)
        {
            // Consumes samples from the oldest. All samples up to the one nearest millis are
            // averaged. The first sample found to be farther away is also dequeued, but it is
            // discarded. An empty queue returns the all-zero default Quaternion.
            RotationTimePair newRTPair = new RotationTimePair();
            newRTPair.time = -1;

            long closestMilliDif = Int64.MaxValue;

            Quaternion first = new Quaternion();
            Quaternion cumulative = new Quaternion();
            // Holds the raw component sums across calls to AverageQuaternion.
            Vector4 calc = Vector3.zero;

            int count = 0;
            //start returning values
            while (poseData.Count > 0)
            {
                RotationTimePair next;
                lock(mutex)
                    next = poseData.Dequeue();

                // The first sample is never compared, because closestMilliDif starts at
                // Int64.MaxValue. The comparison begins with the second sample.
                if (newRTPair.time > 0)
                {
                    long innerDif = millis - next.time;
                    if (innerDif < 0) innerDif *= -1;
                    //We've finally found the closest data based on time
                    if (innerDif > closestMilliDif)
                    {
                        break;
                    }
                    closestMilliDif = innerDif;
                    newRTPair = next;

                    //second+ data point, subsequent points
                    count++;
                    // Each sample is sign-aligned to the first before it is added.
                    cumulative = AverageQuaternion(ref calc, next.rotation, first, count);
                }
                else
                {
                    count++;

                    //first data point
                    first = next.rotation;
                    cumulative = AverageQuaternion(ref calc, first, first, count);
                    
                    newRTPair = next;
                }
            }

            return cumulative;
        }

        //Adapted from https://wiki.unity3d.com/index.php/Averaging_Quaternions_and_Vectors
        public static Quaternion AverageQuaternion(ref Vector4 cumulative, Quaternion newRotation, Quaternion firstRotation, int addAmount)
        {
            float w = 0.0f;
            float x = 0.0f;
            float y = 0.0f;
            float z = 0.0f;

            //Before we add the new rotation to the average (mean), we have to check whether the quaternion has to be inverted. Because
            //q and -q are the same rotation, but cannot be averaged, we have to make sure they are all the same.
            if (!AreQuaternionsClose(newRotation, firstRotation))
            {
                newRotation = InverseSignQuaternion(newRotation);
            }

            //Average the values
            float addDet = 1f / addAmount;
            cumulative.w += newRotation.w;
            // Running sum divided by count. For example, w values 0.9 and 0.7 give 0.8 before
            // normalising.
            w = cumulative.w * addDet;
            cumulative.x += newRotation.x;
            x = cumulative.x * addDet;
            cumulative.y += newRotation.y;
            y = cumulative.y * addDet;
            cumulative.z += newRotation.z;
            z = cumulative.z * addDet;

            //note: if speed is an issue, you can skip the normalization step
            return NormalizeQuaternion(x, y, z, w);
        }

        //From https://wiki.unity3d.com/index.php/Averaging_Quaternions_and_Vectors
        public static Quaternion NormalizeQuaternion(float x, float y, float z, float w)
        {
            // The component mean of unit quaternions is shorter than unit length, so it is scaled
            // back to length 1.
            float lengthD = 1.0f / Mathf.Sqrt(w * w + x * x + y * y + z * z);
            w *= lengthD;
            x *= lengthD;
            y *= lengthD;
            z *= lengthD;

            return new Quaternion(x,y,z,w);
        }

        //From https://wiki.unity3d.com/index.php/Averaging_Quaternions_and_Vectors
        public static Quaternion InverseSignQuaternion(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, -q.w); // as the concept of "inverse" normally means "1/x", we use "negative" instead.
        }

        //From https://wiki.unity3d.com/index.php/Averaging_Quaternions_and_Vectors
        public static bool AreQuaternionsClose(Quaternion q1, Quaternion q2)
        {
            float dot = Quaternion.Dot(q1,  q2);

            // A dot of exactly zero counts as close.
            if (dot < 0.0f)
            {

                return false;
            }
            else
            {
                return true;
            }
        }



    }
}
