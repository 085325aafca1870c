/*
 * Converts between HSV and Unity RGB colours, with hue in degrees and saturation, value and
 * channels in 0–1. ColorToHSV reports hue -1 for black and grey, where hue has no meaning.
 */
using UnityEngine;

public class ColorUtilities
{
	public static Color ColorFromHSV(float h, float s, float v, float a = 1f)
	{
		if (s == 0f)
		{
			return new Color(v, v, v, a);
		}
		// Hue is split into six 60-degree sectors. For example, h=90 gives sector 1 with fraction
		// 0.5, so green stays at v and red falls halfway from v towards the lowest level.
		float sectorPosition = h / 60f;
		int sector = (int)sectorPosition;
		float fraction = sectorPosition - sector;
		float lowest = v * (1f - s);
		float falling = v * (1f - s * fraction);
		float rising = v * (1f - s * (1f - fraction));
		Color color = new Color(0f, 0f, 0f, a);
		switch (sector)
		{
			case 0:
			{
				color.r = v;
				color.g = rising;
				color.b = lowest;
				break;
			}
			case 1:
			{
				color.r = falling;
				color.g = v;
				color.b = lowest;
				break;
			}
			case 2:
			{
				color.r = lowest;
				color.g = v;
				color.b = rising;
				break;
			}
			case 3:
			{
				color.r = lowest;
				color.g = falling;
				color.b = v;
				break;
			}
			case 4:
			{
				color.r = rising;
				color.g = lowest;
				color.b = v;
				break;
			}
			// Sector 5 lands here, as does any other sector number, such as 6 for h=360.
			default:
			{
				color.r = v;
				color.g = lowest;
				color.b = falling;
				break;
			}
		}
		return color;
	}

	public static void ColorToHSV(Color color, out float h, out float s, out float v)
	{
		float min = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
		float max = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
		float delta = max - min;
		v = max;
		// Black has no defined saturation or hue, so both are zeroed or flagged before delta is
		// divided by max.
		if (!Mathf.Approximately(max, 0f))
		{
			s = delta / max;
		}
		else
		{
			s = 0f;
			h = -1f;
			return;
		}
		// Grey levels have delta near zero, so hue is flagged as -1 rather than divided by zero.
		if (Mathf.Approximately(min, max))
		{
			v = max;
			s = 0f;
			h = -1f;
			return;
		}
		// Hue is first computed in sector units, with red, green and blue peaks at 0, 2 and 4. For
		// example, yellow (1,1,0) takes the red branch, giving 1, then 60 degrees.
		if (color.r == max)
		{
			h = (color.g - color.b) / delta;
		}
		else if (color.g == max)
		{
			h = 2f + (color.b - color.r) / delta;
		}
		else
		{
			h = 4f + (color.r - color.g) / delta;
		}
		h = h * 60f;
		// Colours between blue and red give a negative result in the red branch, and wrapping
		// keeps hue in 0–360.
		if (h < 0f)
		{
			h = h + 360f;
		}
	}
}
