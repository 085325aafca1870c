using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills an Image from 0 to 1 over a given time, for the recording-length bar. When the time runs
/// out it stops and raises onProgressFinished with true, so it can end the recording
/// (CaptureManager.PauseRecording(bool)).
/// </summary>
public class ProgressBar : MonoBehaviour
{
	public Image fillImage;
	public BoolEvent onProgressFinished;

	private float _duration;
	private float _elapsed;
	private bool _running;

	/// <summary>
	/// Starts from the time already elapsed (from empty unless given).
	/// </summary>
	public void StartProgress(float seconds, float elapsed = 0f)
	{
		_duration = seconds;
		_elapsed = elapsed;
		_running = true;
		SetFill(elapsed / seconds);
	}

	/// <summary>
	/// Stops and empties the bar without raising onProgressFinished.
	/// </summary>
	public void StopProgress()
	{
		_running = false;
		_elapsed = 0f;
		SetFill(0f);
	}

	void Update()
	{
		if (!_running)
		{
			return;
		}

		_elapsed += Time.deltaTime;

		if (_elapsed >= _duration)
		{
			_running = false;
			SetFill(1f);
			if (onProgressFinished != null)
			{
				onProgressFinished.Invoke(true);
			}
			return;
		}

		SetFill(_elapsed / _duration);
	}

	private void SetFill(float amount)
	{
		if (fillImage != null)
		{
			fillImage.fillAmount = amount;
		}
	}
}
