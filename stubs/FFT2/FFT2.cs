// Stands in for the FFT2 class: an in-place radix-2 FFT on separate real and imaginary arrays.
using System;

public class FFT2
{
	private int n;
	private int[] reversed;
	private double[] cosTable;
	private double[] sinTable;

	/// <summary>
	/// Prepares a transform of 2^logN points.
	/// </summary>
	public void init(uint logN)
	{
		n = 1 << (int)logN;
		reversed = new int[n];
		for (int i = 0; i < n; i++)
		{
			int r = 0;
			for (int bit = 0; bit < (int)logN; bit++)
			{
				r |= ((i >> bit) & 1) << ((int)logN - 1 - bit);
			}
			reversed[i] = r;
		}
		cosTable = new double[n / 2];
		sinTable = new double[n / 2];
		for (int k = 0; k < n / 2; k++)
		{
			cosTable[k] = Math.Cos(2 * Math.PI * k / n);
			sinTable[k] = Math.Sin(2 * Math.PI * k / n);
		}
	}

	/// <summary>
	/// Transforms the first 2^logN values of both arrays in place. The forward transform is
	/// unscaled; the inverse one divides by the point count, so inverse(forward(x)) is x.
	/// </summary>
	public void run(double[] xRe, double[] xIm, bool inverse)
	{
		for (int i = 0; i < n; i++)
		{
			int j = reversed[i];
			if (j > i)
			{
				double t = xRe[i]; xRe[i] = xRe[j]; xRe[j] = t;
				t = xIm[i]; xIm[i] = xIm[j]; xIm[j] = t;
			}
		}

		// Forward uses the twiddle e^(-2 pi i k / size), inverse its conjugate.
		double sign = inverse ? 1.0 : -1.0;
		for (int size = 2; size <= n; size <<= 1)
		{
			int half = size >> 1;
			int step = n / size;
			for (int start = 0; start < n; start += size)
			{
				for (int k = 0; k < half; k++)
				{
					double wRe = cosTable[k * step];
					double wIm = sign * sinTable[k * step];
					int a = start + k;
					int b = a + half;
					double bRe = xRe[b] * wRe - xIm[b] * wIm;
					double bIm = xRe[b] * wIm + xIm[b] * wRe;
					xRe[b] = xRe[a] - bRe;
					xIm[b] = xIm[a] - bIm;
					xRe[a] += bRe;
					xIm[a] += bIm;
				}
			}
		}

		if (inverse)
		{
			double scale = 1.0 / n;
			for (int i = 0; i < n; i++)
			{
				xRe[i] *= scale;
				xIm[i] *= scale;
			}
		}
	}
}
