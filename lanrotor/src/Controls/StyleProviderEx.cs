using System.Windows;
using System.Windows.Data;
using RENVATRA.Documents;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The style provider of the bulletin: besides the print text styles it carries the scale at
	/// which music is drawn, inherited by everything inside it (the paper's music scale, or the
	/// scale that fits the widest music into the page when the paper scales music itself). The
	/// music images (ScalableImage) inside take it as their Scale.
	/// </summary>
	public class StyleProviderEx : StyleProvider
	{
		public static readonly DependencyProperty MusicScaleProperty = DependencyProperty.RegisterAttached(
			"MusicScale", typeof(double), typeof(StyleProviderEx),
			new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

		public StyleProviderEx()
		{
			Style music = new Style(typeof(ScalableImage));
			music.Setters.Add(new Setter(ScalableImage.ScaleProperty, new Binding { RelativeSource = RelativeSource.Self, Path = new PropertyPath(MusicScaleProperty) }));
			Resources.Add(typeof(ScalableImage), music);
		}

		public double MusicScale
		{
			get { return (double)GetValue(MusicScaleProperty); }
			set { SetValue(MusicScaleProperty, value); }
		}
	}
}
