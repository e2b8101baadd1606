namespace RENVATRA.Xml
{
	/// <summary>
	/// Role of a token: opening tag, closing tag, self-closing tag or text.
	/// </summary>
	public enum TagGate
	{
		Open,
		Close,
		StandAlone,
		Text
	}
}
