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
		public static readonly LiturgicalColor None = new LiturgicalColor("None", Colors.Transparent);
		public static readonly LiturgicalColor White_Christmas = new LiturgicalColor("White", Colors.White);
		public static readonly LiturgicalColor Blue = new LiturgicalColor("Blue", Colors.Blue);
		public static readonly LiturgicalColor Green = new LiturgicalColor("Green", Colors.Green);
		public static readonly LiturgicalColor Purple = new LiturgicalColor("Purple", Colors.Purple);
		public static readonly LiturgicalColor Red = new LiturgicalColor("Red", Colors.Red);
		public static readonly LiturgicalColor Scarlet = new LiturgicalColor("Scarlet", Color.FromRgb(0x8B, 0x00, 0x00));
		public static readonly LiturgicalColor Rose = new LiturgicalColor("Rose", Color.FromRgb(0xE3, 0x84, 0x9B));
		public static readonly LiturgicalColor Black = new LiturgicalColor("Black", Colors.Black);
		public static readonly LiturgicalColor Gold = new LiturgicalColor("Gold", Colors.Gold);

		private static readonly LiturgicalColor[] all = { None, White_Christmas, Blue, Green, Purple, Red, Scarlet, Rose, Black, Gold };

		private readonly string name;
		private readonly Color color;

		private LiturgicalColor(string name, Color color)
		{
			this.name = name;
			this.color = color;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The colour to paint it with; None is transparent.
		/// </summary>
		public Color Color
		{
			get { return color; }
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

		private Brush brush;

		/// <summary>
		/// A frozen brush of the colour (usable on any thread); made on first use or by
		/// Instantiate.
		/// </summary>
		public Brush Brush
		{
			get
			{
				if (brush == null)
				{
					SolidColorBrush b = new SolidColorBrush(color);
					b.Freeze();
					brush = b;
				}
				return brush;
			}
		}

		/// <summary>
		/// Makes every colour's brush; App.InitializeUI calls it on the UI thread at start.
		/// </summary>
		public static void Instantiate()
		{
			foreach (LiturgicalColor c in all)
			{
				Brush b = c.Brush;
			}
		}
	}
}
