namespace RENVATRA.Xml
{
	/// <summary>
	/// Role of a token: opening tag, closing tag, self-closing tag or text. Empty is an element
	/// written as an opening and closing pair with nothing between them.
	/// </summary>
	public enum TagGate
	{
		Open,
		Close,
		StandAlone,
		Text,
		Empty
	}
}
