/*
 * Shows and hides the help tips panel, adding a back-button entry on open. A help button click
 * goes out as a private notification whose handler logs an analytics event, and the help button is
 * hidden while recording runs.
 */
using Obdemex.Android;
using Obdemex.Capture;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.UI;
using UnityEngine;

namespace Obdemex.General
{
    public class HelpTips : IModule
    {
        // #### Objects ####
        public CanvasGroupAnimator helpTipsUI;
        public CanvasGroupAnimator helpTipsButton;

        // #### Notifications ####
        readonly static Notification LOG_EVENT_HELP_BUTTON_CLICKED = NotificationManager.Key();

        protected void Start()
        {
            // The key is private, so only OnHelpButtonClicked triggers this logging.
            NotificationManager.Register(LOG_EVENT_HELP_BUTTON_CLICKED, delegate () {
                GAUtility.LogEvent(new EventHitBuilder()
                    .SetEventCategory("UI")
                    .SetEventAction("HelpIcon")
                    .SetEventLabel("Clicked")
                    .SetEventValue(0L));
            });

            NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, delegate ()
            {
                // Uses gameObject.SetActive directly rather than the animator, so the button
                // vanishes at once.
                this.helpTipsButton.gameObject.SetActive(false);
            });
            NotificationManager.Register(Capture.CaptureManager.RECORDING_STOPPED, delegate ()
            {
                this.helpTipsButton.gameObject.SetActive(true);
            });
            // Shows the button at start.
            helpTipsButton.SetActive(true);
        }

        public void OnHelpButtonClicked()
        {
            NotificationManager.Invoke(LOG_EVENT_HELP_BUTTON_CLICKED);
        }

        public void OpenHelp()
        {
            helpTipsUI.SetActive(true);
            BackButtonManager.AddToBackStack("HelpTips.OpenHelp", CloseHelp);
        }

        public void CloseHelp()
        {
            helpTipsUI.SetActive(false);
            BackButtonManager.ClearFromBackStack("HelpTips");
        }
    }

}
