/*
 * Gives iOS versions of the capture operations. Each one only writes a debug log line naming
 * itself, and SaveRecording calls neither of the callbacks it receives.
 */
using Obdemex.General;
using UnityEngine;

namespace Obdemex.Capture
{
	public class iOSCaptureUtility : CaptureUtility
	{
		private void Start()
		{}

		public override void CaptureImage()
		{
			LogUtility.D("iOS: unimplemented method - CaptureImage");
		}

		public override void StartRecording()
		{
			LogUtility.D("iOS: unimplemented method - StartRecording");
		}
		
		public override void PauseRecording()
		{
			LogUtility.D("iOS: unimplemented method - PauseRecording");
		}
		
		public override void SaveRecording(System.Action onSuccess, System.Action onFail)
		{
			LogUtility.D("iOS: unimplemented method - SaveRecording");
		}

		public override void CancelRecording()
		{
			LogUtility.D("iOS: unimplemented method - CancelRecording");
		}

		public override void UndoRecording()
		{
			LogUtility.D("iOS: unimplemented method - UndoRecording");
		}
	}
}
