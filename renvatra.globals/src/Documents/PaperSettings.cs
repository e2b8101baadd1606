using System.Windows;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Paper size and margins in inches, whether each sheet is folded into two pages, and how
	/// music is scaled. Defaults are US Letter (8.5 x 11), 1 inch margins, not folded, music at
	/// 100% and scaled automatically.
	/// </summary>
	public class PaperSettings : XmlObjectBase
	{
		private Size size = new Size(8.5, 11);
		private Thickness margins = new Thickness(1);
		private bool isFolded;
		private double musicScale = 1.0;
		private bool autoScaleMusic = true;

		public Size Size
		{
			get { return size; }
			set { if (!size.Equals(value)) { size = value; OnPropertyChanged("Size"); OnPropertyChanged("ContentWidth"); } }
		}

		public Thickness Margins
		{
			get { return margins; }
			set { if (!margins.Equals(value)) { margins = value; OnPropertyChanged("Margins"); OnPropertyChanged("ContentWidth"); } }
		}

		/// <summary>
		/// A folded sheet is printed as two pages side by side, each half the paper width.
		/// </summary>
		public bool IsFolded
		{
			get { return isFolded; }
			set { if (isFolded != value) { isFolded = value; OnPropertyChanged("IsFolded"); OnPropertyChanged("ContentWidth"); } }
		}

		/// <summary>
		/// A fraction: 0.85 prints music at 85%.
		/// </summary>
		public double MusicScale
		{
			get { return musicScale; }
			set { if (musicScale != value) { musicScale = value; OnPropertyChanged("MusicScale"); } }
		}

		public bool AutoScaleMusic
		{
			get { return autoScaleMusic; }
			set { if (autoScaleMusic != value) { autoScaleMusic = value; OnPropertyChanged("AutoScaleMusic"); } }
		}

		/// <summary>
		/// The width between the margins of one page, in inches: a folded 11 inch sheet with 1 inch
		/// margins gives 3.5.
		/// </summary>
		public double ContentWidth
		{
			get { return (isFolded ? size.Width / 2 : size.Width) - margins.Left - margins.Right; }
		}

		/// <summary>
		/// Copies the fields directly, so the clone raises no change notices.
		/// </summary>
		public PaperSettings Clone()
		{
			PaperSettings result = new PaperSettings();
			result.size = size;
			result.margins = margins;
			result.isFolded = isFolded;
			result.musicScale = musicScale;
			result.autoScaleMusic = autoScaleMusic;
			return result;
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection result = base.ToAttributes();
			result.AddAttribute("Size", DataUtilities.PreSaveSize(size));
			result.AddAttribute("Margins", DataUtilities.PreSaveThickness(margins));
			result.AddAttribute("IsFolded", isFolded);
			result.AddAttribute("MusicScale", musicScale.ToString(System.Globalization.CultureInfo.InvariantCulture));
			result.AddAttribute("AutoScaleMusic", autoScaleMusic);
			return result;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Size": size = DataUtilities.PreLoadSize(attribute.Value); return true;
				case "Margins": margins = DataUtilities.PreLoadThickness(attribute.Value); return true;
				case "IsFolded": return attribute.TryParseBoolean(ref isFolded);
				case "MusicScale":
					return double.TryParse(attribute.Value, System.Globalization.NumberStyles.Float,
						System.Globalization.CultureInfo.InvariantCulture, out musicScale);
				case "AutoScaleMusic": return attribute.TryParseBoolean(ref autoScaleMusic);
			}
			return base.TryReadingAttribute(attribute);
		}
	}
}
