/*
 * Tracks frame rate and adjusts a static level of detail that every instance shares. Each Update
 * records the current rate in a window of 30 entries. It then moves currentLOD by one step based
 * on the window average, clamps it to 0 to 10, and sends LEVEL_OF_DETAIL_UPDATED when the value
 * changed.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Obdemex.Core
{
    public class LODManager : MonoBehaviour
    {
        protected float currentFrameRate;

        protected float lastLevelOfDetailChange;

        protected Queue<float> previousFrameRates = new Queue<float>();

        public static readonly Notification LEVEL_OF_DETAIL_UPDATED = NotificationManager.Key();

        public static int currentLOD;

        protected readonly int maximumQueuedCount = 30;

        protected float framerateAverage
        {
            get
            {
                if (previousFrameRates.Count == 0)
                {
                    return 0;
                }

                return previousFrameRates.Average();
            }
        }

        protected void Update()
        {
            UpdateFramerate();
            UpdateLevelOfDetail();
        }

        protected void UpdateFramerate()
        {
            if (previousFrameRates.Count >= maximumQueuedCount)
            {
                previousFrameRates.Dequeue();
            }
            // Unscaled time keeps the rate independent of Time.timeScale; a 0.05 s frame gives 20.
            currentFrameRate = 1f / Time.unscaledDeltaTime;
            previousFrameRates.Enqueue(currentFrameRate);
        }

        protected void UpdateLevelOfDetail()
        {
            int originalLevelOfDetail = currentLOD;

            // Averages from 20 through 25 leave the level unchanged.
            if (framerateAverage < 20f)
            {
                currentLOD += 1;
            }
            else if (framerateAverage > 25f)
            {
                currentLOD -= 1;
            }

            // At 10 with a slow average, the step gives 11, which is clamped back to 10, so no
            // notification goes out.
            currentLOD = Mathf.Clamp(currentLOD, 0, 10);

            if (currentLOD != originalLevelOfDetail)
            {
                NotificationManager.Invoke(LEVEL_OF_DETAIL_UPDATED);
            }
        }
    }
}
