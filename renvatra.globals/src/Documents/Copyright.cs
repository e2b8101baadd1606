namespace RENVATRA.Documents
{
	public class Copyright : StyledSpanBase
	{
		public const string XamlOpen = "<RENVATRA.Documents:Copyright xmlns:RENVATRA.Documents=\"clr-namespace:RENVATRA.Documents;assembly=renvatra.globals\" Tag=\"Copyright\">";
		public const string XamlClose = "</RENVATRA.Documents:Copyright>";

		public Copyright()
			: base()
		{
		}
	}
}
