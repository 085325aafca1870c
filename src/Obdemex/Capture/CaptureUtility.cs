/*
 * Defines the operations that CaptureManager calls on a platform capture module; each subclass
 * keeps its progress in the protected _state, which starts as NONE.
 */
using UnityEngine;

namespace Obdemex.Capture
{
	public abstract class CaptureUtility : Obdemex.Core.Modules.IModule
	{
		protected enum State
		{
			STARTING,
			CAPTURING,
			CAPTURING_IMAGE,

			STOPPING,
			NONE
		}

		public static readonly string DIRECTORY_NAME		= "Obdemex";
		public static readonly string FILENAME_PREFIX	= "ObdemexMix";

		protected State _state = State.NONE;

		public abstract void CaptureImage();

		public abstract void StartRecording();
		public abstract void PauseRecording();
		public abstract void SaveRecording(System.Action onSuccess, System.Action onFail);

		public abstract void CancelRecording();
		public abstract void UndoRecording();
	}
}
