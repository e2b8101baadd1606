using RENVATRA.Controls;

namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// The settings a content format is given when it writes content into a document or slides:
	/// the service format, the stanzas to include and the formatting token of the output.
	/// </summary>
	public class FormattingProperties
	{
		/// <summary>
		/// Formats with ServiceFormat.Default and no stanza selection.
		/// </summary>
		public FormattingProperties()
		{
			this.Format = ServiceFormat.Default;
		}

		/// <summary>
		/// Formats the package with the format of the element that owns it, or the default format
		/// when it has no owner, and with the package's stanza selection.
		/// </summary>
		public FormattingProperties(LiturgyElementPackage lep)
		{
			this.Format = (IServiceFormat)lep.Owner ?? ServiceFormat.Default;
			this.SelectedStanzas = lep.SelectedStanzas;
		}

		public FormattingProperties(ILiturgyElement element, LiturgyElementPackage lep, FormattingToken token)
			: this(lep)
		{
			if (element != null)
			{
				this.Format = element;
			}
			this.FormattingToken = token;
		}

		public IServiceFormat Format { get; set; }

		public FormattingToken FormattingToken { get; set; }

		public SelectedStanzaCollection SelectedStanzas { get; set; }

		/// <summary>
		/// True when the first stanza written must start on a new slide.
		/// </summary>
		public bool SlideBreakBeforeFirstStanza { get; set; }

		/// <summary>
		/// A shallow copy; the stanza selection is shared with this instance.
		/// </summary>
		public FormattingProperties Clone()
		{
			return (FormattingProperties)this.MemberwiseClone();
		}
	}
}
