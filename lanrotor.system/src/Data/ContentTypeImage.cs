/*
 * Provides one shared icon image per content type, loaded once from compiled XAML artwork
 * resources the first time the class is used. GetImage maps a ContentType to its cached image, so
 * every caller receives the same ImageSource instances.
 */
using System;

namespace LANROTOR.Data
{
	public static class ContentTypeImage
	{
		private static System.Windows.Media.ImageSource biTitle;
		private static System.Windows.Media.ImageSource biText;
		private static System.Windows.Media.ImageSource biMelody;
		private static System.Windows.Media.ImageSource biSetting;
		private static System.Windows.Media.ImageSource biTune;

		static ContentTypeImage()
		{
			// One dictionary is reused: each new Source replaces its contents, so each key is read
			// right after its own file is loaded.
			System.Windows.ResourceDictionary rd = new System.Windows.ResourceDictionary();
			// Pack URI into the compiled resources of the lanrotor.system assembly.
			rd.Source = new Uri(@"pack://application:,,,/lanrotor.system;component/Artwork/title.xaml", UriKind.Absolute);
			biTitle = (System.Windows.Media.ImageSource)rd["title_design"];
			rd.Source = new Uri(@"pack://application:,,,/lanrotor.system;component/Artwork/text.xaml", UriKind.Absolute);
			biText = (System.Windows.Media.ImageSource)rd["text_design"];
			rd.Source = new Uri(@"pack://application:,,,/lanrotor.system;component/Artwork/melody.xaml", UriKind.Absolute);
			biMelody = (System.Windows.Media.ImageSource)rd["melody_design"];
			rd.Source = new Uri(@"pack://application:,,,/lanrotor.system;component/Artwork/setting.xaml", UriKind.Absolute);
			biSetting = (System.Windows.Media.ImageSource)rd["setting_design"];
			rd.Source = new Uri(@"pack://application:,,,/lanrotor.system;component/Artwork/tune6.xaml", UriKind.Absolute);
			biTune = (System.Windows.Media.ImageSource)rd["tune6_design"];
		}

		/// <summary>
		/// Repeated calls for the same type return the same instance loaded by the static
		/// constructor.
		/// </summary>
		public static System.Windows.Media.ImageSource GetImage(ContentType type)
		{
			if (type == ContentType.Title)
				return biTitle;
			if (type == ContentType.Text)
				return biText;
			if (type == ContentType.Melody)
				return biMelody;
			if (type == ContentType.Setting)
				return biSetting;
			if (type == ContentType.Tune)
				return biTune;
			// Any other ContentType value gets no image.
			return null;
		}
	}
}
