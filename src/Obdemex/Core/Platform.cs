namespace Obdemex.Core
{
	/// <summary>
	/// Platform bits. Callers cast to uint and test them as masks (PlatformMethods,
	/// ModuleDescription, the initializers), so each value is its own bit.
	/// </summary>
	[System.Flags]
	public enum Platform
	{
		Android	= 1 << 0,
		iOS		= 1 << 1,
		Tango	= 1 << 2
	}
}
