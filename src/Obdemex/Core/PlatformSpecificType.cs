namespace Obdemex.Core
{
	/// <summary>
	/// A class that PlatformSpecificClassFactory can pick by platform bits. It is an interface, so
	/// the abstract and virtual members of OperatingSystemInitializer implement it and the factory
	/// reaches the subclasses' overrides.
	/// </summary>
	public interface PlatformSpecificType
	{
		uint GetMustHavePlatformBits();
		uint GetMustNotHavePlatformBits();
		void Initialize();
	}
}
