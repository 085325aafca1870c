using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The old screens' counterpart of RotationListener: RotationManager calls Rotate after each
/// orientation change, and newly made UI calls it through BroadcastMessage("Rotate", true) or
/// "InitRotation". It raises onLandscape or onPortrait for the current screen orientation.
/// </summary>
public class OnScreenRotate : MonoBehaviour
{
	public UnityEvent onLandscape;
	public UnityEvent onPortrait;

	private bool _applied;
	private bool _appliedLandscape;

	/// <summary>
	/// Without force, nothing is raised when this object already shows the current orientation.
	/// Anything that is not landscape counts as portrait.
	/// </summary>
	public void Rotate(bool force)
	{
		bool landscape = Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight;

		if (!force && _applied && landscape == _appliedLandscape)
		{
			return;
		}

		_applied = true;
		_appliedLandscape = landscape;

		if (landscape)
		{
			onLandscape.Invoke();
		}
		else
		{
			onPortrait.Invoke();
		}
	}

	/// <summary>
	/// For newly made UI (toasts, pack buttons): applies the current orientation at once.
	/// </summary>
	public void InitRotation()
	{
		Rotate(true);
	}
}
