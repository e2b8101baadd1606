using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A spoken part of a liturgy: its content beside the speaker, shown (by Which) as the
	/// speaker's icon in the LANROTORSymbol font or as the speaker's name followed by a colon
	/// ("Pastor:").
	/// </summary>
	public class Responsorial : CustomListItem
	{
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			"Icon", typeof(ResponsorialIcon), typeof(Responsorial),
			new FrameworkPropertyMetadata(ResponsorialIcon.P, OnLayoutPropertyChanged));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(Responsorial),
			new FrameworkPropertyMetadata("", OnLayoutPropertyChanged));

		public static readonly DependencyProperty WhichProperty = DependencyProperty.Register(
			"Which", typeof(ResponsorialWhich), typeof(Responsorial),
			new FrameworkPropertyMetadata(ResponsorialWhich.Icon, OnLayoutPropertyChanged));

		public Responsorial()
			: this(false)
		{
		}

		public Responsorial(bool renderNow)
			: base(renderNow)
		{
		}

		public ResponsorialIcon Icon
		{
			get { return (ResponsorialIcon)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		/// <summary>
		/// The speaker's name, e.g. "Pastor" or "People".
		/// </summary>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public ResponsorialWhich Which
		{
			get { return (ResponsorialWhich)GetValue(WhichProperty); }
			set { SetValue(WhichProperty, value); }
		}

		protected override Inline CreateMarker()
		{
			if (Which == ResponsorialWhich.Text)
				return new Run((Text ?? "") + ":");

			Run icon = new Run(new ResponsorialIconTypeConverter().ConvertToString(Icon));
			icon.FontFamily = new FontFamily("LANROTORSymbol");
			return icon;
		}
	}
}
