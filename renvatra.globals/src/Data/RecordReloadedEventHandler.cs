/*
 * Handler type receiving RecordReloadedEventArgs with its sender.
 */
namespace RENVATRA.Data
{
	public delegate void RecordReloadedEventHandler(object sender, RecordReloadedEventArgs e);
}
