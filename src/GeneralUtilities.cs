using System.Reflection;

/// <summary>
/// Small helpers shared by the old and new code.
/// </summary>
public static class GeneralUtilities
{
	/// <summary>
	/// Copies the public instance fields of source into target, so everything that holds target
	/// sees the new data. Null values in source are skipped, so target keeps what source lacks.
	/// Private fields (cached textures and the like) stay as they are.
	/// </summary>
	public static void Merge<T>(T target, T source)
	{
		if (target == null || source == null)
		{
			return;
		}

		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.IsInitOnly)
			{
				continue;
			}

			object value = field.GetValue(source);
			if (value != null)
			{
				field.SetValue(target, value);
			}
		}
	}
}
