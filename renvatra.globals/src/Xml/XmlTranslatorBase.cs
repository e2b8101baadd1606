using System.Collections.ObjectModel;

namespace RENVATRA.Xml
{
	/// <summary>
	/// Translates markup tag by tag into an inner writer. By default every tag and every text is
	/// passed on unchanged; derived classes override TranslateTag and TranslateText to change,
	/// drop or add markup.
	/// </summary>
	public abstract class XmlTranslatorBase<T> : IXmlTranslator where T : IXmlWriter
	{
		private readonly T writer;

		protected XmlTranslatorBase(T writer)
		{
			this.writer = writer;
		}

		/// <summary>
		/// The writer that receives the translated markup.
		/// </summary>
		public T Writer { get { return writer; } }

		IXmlWriter IXmlTranslator.Writer { get { return writer; } }

		public bool IsEmpty { get { return writer.IsEmpty; } }

		public ReadOnlyCollection<XmlTag> OpenTagStack { get { return writer.OpenTagStack; } }

		public virtual void BeginWrite()
		{
			writer.BeginWrite();
		}

		public virtual string EndWrite()
		{
			return writer.EndWrite();
		}

		public bool AppendText(string text)
		{
			return TranslateText(text);
		}

		public TranslateTagAction AppendTag(XmlTag tag)
		{
			return TranslateTag(tag);
		}

		/// <summary>
		/// Runs the whole markup through the translator and returns what the writer made of it.
		/// </summary>
		public string Translate(string xml)
		{
			BeginWrite();
			Preparse(xml);
			this.AppendXml(xml);
			return EndWrite();
		}

		/// <summary>
		/// Called with the whole markup before translation starts, to gather what the
		/// translation needs to know in advance.
		/// </summary>
		protected virtual void Preparse(string xml)
		{
		}

		protected virtual TranslateTagAction TranslateTag(XmlTag tag)
		{
			return writer.AppendTag(tag);
		}

		protected virtual bool TranslateText(string text)
		{
			return writer.AppendText(text);
		}
	}
}
