/*
 * Checks once, on first IsTango call, whether Tango core is present and up to date, and caches the
 * result in static fields for later calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Tango
{
    public class TangoStateUtility
    {
        static TangoPresentController.TangoState tangoState;

        /// <summary>
        /// Set before the refresh, so later calls reuse the cached state without querying again.
        /// </summary>
        static bool tangoStateChecked = false;

        static void RefreshTangoState()
        {
            if (!AndroidHelper.IsTangoCorePresent())
            {
                tangoState = TangoPresentController.TangoState.NotPresent;
            }
            else if (!AndroidHelper.IsTangoCoreUpToDate())
            {
                tangoState = TangoPresentController.TangoState.OutOfDate;
            }
            else
            {
                tangoState = TangoPresentController.TangoState.Present;
            }
        }

        public static bool IsTango()
        {
            if (!tangoStateChecked)
            {
                tangoStateChecked = true;
                RefreshTangoState();
            }

            // An out-of-date install still counts as Tango; only NotPresent returns false.
            return tangoState != TangoPresentController.TangoState.NotPresent;
        }
    }
}
