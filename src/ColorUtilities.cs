using UnityEngine;

public class ColorUtilities
{
	public ColorUtilities()
	{
	}

	/// <summary>
	/// h is in degrees, s and v in 0..1. Each 60° is one sector. h=90, s=1, v=1 gives sector 1,
	/// fraction 0.5, and RGB (0.5, 1, 0).
	/// </summary>
	public static Color ColorFromHSV(float h, float s, float v, float a = 1f)
	{
		// With zero saturation the result is grey and hue is ignored.
		if (s == 0f)
		{
			return new Color(v, v, v, a);
		}
		float single = h / 60f;
		int num = (int)single;
		float single1 = single - (float)num;
		float single2 = v * (1f - s);
		float single3 = v * (1f - s * single1);
		float single4 = v * (1f - s * (1f - single1));
		Color color = new Color(0f, 0f, 0f, a);
		switch (num)
		{
			case 0:
			{
				color.r = v;
				color.g = single4;
				color.b = single2;
				break;
			}
			case 1:
			{
				color.r = single3;
				color.g = v;
				color.b = single2;
				break;
			}
			case 2:
			{
				color.r = single2;
				color.g = v;
				color.b = single4;
				break;
			}
			case 3:
			{
				color.r = single2;
				color.g = single3;
				color.b = v;
				break;
			}
			case 4:
			{
				color.r = single4;
				color.g = single2;
				color.b = v;
				break;
			}
			default:
			{
				color.r = v;
				color.g = single2;
				color.b = single3;
				break;
			}
		}
		return color;
	}

	/// <summary>
	/// Returns h in degrees in [0, 360), s and v in 0..1. Black or grey gives h = -1 and s = 0.
	/// </summary>
	public static void ColorToHSV(Color color, out float h, out float s, out float v)
	{
		float single = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
		float single1 = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
		float single2 = single1 - single;
		v = single1;
		if (!Mathf.Approximately(single1, 0f))
		{
			s = single2 / single1;
		}
		else
		{
			s = 0f;
			h = -1f;
			return;
		}
		if (Mathf.Approximately(single, single1))
		{
			v = single1;
			s = 0f;
			h = -1f;
			return;
		}
		if (color.r == single1)
		{
			h = (color.g - color.b) / single2;
		}
		else if (color.g == single1)
		{
			h = 2f + (color.b - color.r) / single2;
		}
		else
		{
			h = 4f + (color.r - color.g) / single2;
		}
		// Pure green has g as max, so h = 2 and 2 × 60 = 120°.
		h = h * 60f;
		if (h < 0f)
		{
			h = h + 360f;
		}
	}
}
