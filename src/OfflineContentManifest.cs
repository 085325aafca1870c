/// <summary>
/// The "Prepackaged" resource that OnboardScreen reads before unpacking the bundled holograms.
/// </summary>
public class OfflineContentManifest
{
	/// <summary>
	/// How many files the bundled packs hold in all. It scales the unpack progress bar.
	/// </summary>
	public long totalFileCount;
}
