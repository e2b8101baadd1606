namespace RENVATRA.Controls
{
	/// <summary>
	/// Delegate type for the StopPlay event
	/// </summary>
	public delegate void StopPlayHandler();
}
