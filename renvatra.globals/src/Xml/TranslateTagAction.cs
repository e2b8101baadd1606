namespace RENVATRA.Xml
{
	/// <remarks>AppendText only cares about Continue or Fail, skipping a nonexistent
	/// tag not possible</remarks>
	public enum TranslateTagAction
	{
		/// <summary>
		/// SkipTagAndContent drops the tag and everything inside it; text can only Continue or
		/// Fail.
		/// </summary>
		Continue,
		SkipTagAndContent,
		Fail
	}
}
