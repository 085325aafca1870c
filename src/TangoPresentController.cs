/// <summary>
/// Tells whether the device has a usable Tango core. The old screens use anything other than
/// Present to fall back to plain-camera placement.
/// </summary>
public static class TangoPresentController
{
	public enum TangoState
	{
		NotPresent,
		OutOfDate,
		Present
	}

	/// <summary>
	/// Asks the Tango SDK on each call.
	/// </summary>
	public static TangoState GetTangoState()
	{
		if (!AndroidHelper.IsTangoCorePresent())
		{
			return TangoState.NotPresent;
		}

		if (!AndroidHelper.IsTangoCoreUpToDate())
		{
			return TangoState.OutOfDate;
		}

		return TangoState.Present;
	}
}
