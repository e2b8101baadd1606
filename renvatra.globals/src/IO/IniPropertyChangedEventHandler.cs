/*
 * Handler type receiving IniPropertyChangedEventArgs with its sender.
 */
namespace RENVATRA.IO
{
	public delegate void IniPropertyChangedEventHandler(object sender, IniPropertyChangedEventArgs e);
}
