// Stands in for the Tango SDK's AndroidHelper (the Tango core package checks).
using System;

/// <summary>
/// The device has Tango core when the setting OBDEMEX_TANGO is 1 (or nofloor: a Tango device that
/// sees no floor); otherwise there is none.
/// </summary>
public partial class AndroidHelper
{
	public static bool IsTangoCorePresent()
	{
		string tango = Environment.GetEnvironmentVariable("OBDEMEX_TANGO");
		return tango == "1" || tango == "nofloor";
	}

	/// <summary>
	/// A present Tango core is always up to date.
	/// </summary>
	public static bool IsTangoCoreUpToDate()
	{
		return IsTangoCorePresent();
	}
}
