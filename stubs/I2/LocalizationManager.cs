// Stands in for I2 Localization's LocalizationManager.
namespace I2.Loc
{
	public static class LocalizationManager
	{
		/// <summary>
		/// The language the texts are shown in, by name ("English").
		/// </summary>
		public static string CurrentLanguage { get; set; }
	}
}
