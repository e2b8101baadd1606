using System;
using System.Windows.Media;

namespace LANROTOR.Data
{
	/// <summary>
	/// A colour of the church year (paraments and vestments). The colours are shared instances,
	/// so they compare by reference; they are stored by name (ToString) and read back by Parse.
	/// </summary>
	public sealed class LiturgicalColor
	{
		public static readonly LiturgicalColor None = new LiturgicalColor("None");
		public static readonly LiturgicalColor White_Christmas = new LiturgicalColor("White");
		public static readonly LiturgicalColor Blue = new LiturgicalColor("Blue");
		public static readonly LiturgicalColor Green = new LiturgicalColor("Green");
		public static readonly LiturgicalColor Purple = new LiturgicalColor("Purple");
		public static readonly LiturgicalColor Red = new LiturgicalColor("Red");
		public static readonly LiturgicalColor Scarlet = new LiturgicalColor("Scarlet");
		public static readonly LiturgicalColor Rose = new LiturgicalColor("Rose");
		public static readonly LiturgicalColor Black = new LiturgicalColor("Black");
		public static readonly LiturgicalColor Gold = new LiturgicalColor("Gold");

		private static readonly LiturgicalColor[] all = { None, White_Christmas, Blue, Green, Purple, Red, Scarlet, Rose, Black, Gold };

		private readonly string name;
		// Held as object so that loading this type does not load PresentationCore (the data
		// model is also used where WPF is absent); only Brush and Instantiate touch WPF types.
		private object brush;

		private LiturgicalColor(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The brush the colour is painted with; null until Instantiate has run.
		/// </summary>
		public Brush Brush
		{
			get { return (Brush)brush; }
		}

		/// <summary>
		/// The colour of Brush; computed from it, so it too needs Instantiate to have run.
		/// </summary>
		public Color color
		{
			get { return ((SolidColorBrush)Brush).Color; }
		}

		/// <summary>
		/// Makes the (frozen) brushes of all colours; the program calls it once on the UI thread
		/// at start-up. None paints nothing.
		/// </summary>
		public static void Instantiate()
		{
			foreach (LiturgicalColor c in all)
			{
				Color color;
				if (c == None)
					color = Colors.Transparent;
				else if (c == Scarlet)
					color = Color.FromRgb(0xFF, 0x24, 0x00);
				else if (c == Rose)
					color = Color.FromRgb(0xE0, 0x7A, 0x9A);
				else
					color = (Color)ColorConverter.ConvertFromString(c.name);
				SolidColorBrush b = new SolidColorBrush(color);
				b.Freeze();
				c.brush = b;
			}
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Finds a colour by name, ignoring case and surrounding spaces ("violet" reads as
		/// Purple). Null, empty or unknown names give None.
		/// </summary>
		public static LiturgicalColor Parse(string value)
		{
			if (string.IsNullOrEmpty(value))
				return None;
			value = value.Trim();
			if (value.Equals("Violet", StringComparison.OrdinalIgnoreCase))
				return Purple;
			foreach (LiturgicalColor c in all)
			{
				if (c.name.Equals(value, StringComparison.OrdinalIgnoreCase))
					return c;
			}
			return None;
		}
	}
}
