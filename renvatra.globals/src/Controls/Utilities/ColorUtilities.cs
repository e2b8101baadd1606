using System;

namespace RENVATRA.Controls.Utilities
{
	/// <summary>
	/// A colour as hue (0-360 degrees), saturation and value (0-1).
	/// </summary>
	public struct HsvColor
	{
		public double H;
		public double S;
		public double V;
	}

	public static class ColorUtilities
	{
		/// <summary>
		/// Converts 8-bit red, green and blue to hue, saturation and value.
		/// </summary>
		public static HsvColor ConvertRgbToHsv(byte r, byte g, byte b)
		{
			double red = r / 255.0, green = g / 255.0, blue = b / 255.0;
			double max = Math.Max(red, Math.Max(green, blue));
			double min = Math.Min(red, Math.Min(green, blue));
			double delta = max - min;
			HsvColor hsv = new HsvColor();
			hsv.V = max;
			hsv.S = max == 0 ? 0 : delta / max;
			if (delta == 0)
				hsv.H = 0;
			else if (max == red)
				hsv.H = 60 * (((green - blue) / delta + 6) % 6);
			else if (max == green)
				hsv.H = 60 * ((blue - red) / delta + 2);
			else
				hsv.H = 60 * ((red - green) / delta + 4);
			return hsv;
		}
	}
}
