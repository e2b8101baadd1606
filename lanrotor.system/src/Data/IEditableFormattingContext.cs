namespace LANROTOR.Data
{
	/// <summary>
	/// The default formatting choices a service format sheet shows and saves: which content and
	/// which caption each kind of element gets, and the options for Scripture and hymn text.
	/// </summary>
	public interface IEditableFormattingContext
	{
		ContentType DefaultContentTypeForHymns { get; set; }
		ContentType DefaultContentTypeForReadings { get; set; }
		ContentType DefaultContentTypeForPropers { get; set; }
		ContentType DefaultContentTypeForLiturgies { get; set; }
		CaptionNameSource DefaultCaptionNameForHymns { get; set; }
		CaptionNameSource DefaultCaptionNameForReadings { get; set; }
		CaptionNameSource DefaultCaptionNameForPropers { get; set; }
		CaptionNameSource DefaultCaptionNameForLiturgies { get; set; }
		bool IncludeChantPointing { get; set; }
		bool IncludeHeadings { get; set; }
		bool IncludeStanzaNumbers { get; set; }
		bool IncludeVerseNumbers { get; set; }
		bool IncludeWordsOfChristInRed { get; set; }
	}
}
