// Stands in for the Tango SDK's AndroidHelper (the Tango core package checks).
using System;

/// <summary>
/// The device has Tango core when the setting OBDEMEX_TANGO is 1; otherwise there is none.
/// </summary>
public partial class AndroidHelper
{
	public static bool IsTangoCorePresent()
	{
		return Environment.GetEnvironmentVariable("OBDEMEX_TANGO") == "1";
	}

	/// <summary>
	/// A present Tango core is always up to date.
	/// </summary>
	public static bool IsTangoCoreUpToDate()
	{
		return IsTangoCorePresent();
	}
}
