using RENVATRA.Xml;

namespace LANROTOR.Data
{
	/// <summary>
	/// Turns flow-document XAML into plain text: the text of its runs, with a line break for each
	/// LineBreak element and after each paragraph. All other markup is dropped.
	/// </summary>
	public class XamlToTextTranslator : XmlTranslatorBase<TextWriter>
	{
		public XamlToTextTranslator()
			: base(new TextWriter())
		{
		}

		protected override TranslateTagAction TranslateTag(XmlTag tag)
		{
			switch (tag.Name)
			{
				case "LineBreak":
					if (tag.Gate != TagGate.Close)
						TranslateText("\r\n");
					return TranslateTagAction.Continue;

				case "Paragraph":
					if (tag.Gate == TagGate.Close)
						TranslateText("\r\n");
					return TranslateTagAction.Continue;
			}
			return base.TranslateTag(tag);
		}
	}
}
