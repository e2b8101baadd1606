using RENVATRA.Data;

namespace RENVATRA.Documents
{
	/// <summary>
	/// The print styles of a document, one per PrintStyleNames entry. A new sheet is empty.
	/// </summary>
	public class PrintTextStylesheet : TextStylesheet
	{
		/// <summary>
		/// The style of that name, or null when the sheet has none.
		/// </summary>
		public PrintTextStyle this[PrintStyleNames name]
		{
			get { return this[name.ToString()] as PrintTextStyle; }
			set { this[name.ToString()] = value; }
		}

		public override TextStylesheet Clone()
		{
			PrintTextStylesheet result = new PrintTextStylesheet();
			CopyTo(result);
			return result;
		}

		protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
		{
			if (typeName.Equals(typeof(PrintTextStyle).Name))
			{
				PrintTextStyle style = new PrintTextStyle();
				Add(style);
				newObject = style;
				return true;
			}
			return base.TryAppendingType(typeName, context, out newObject);
		}
	}
}
