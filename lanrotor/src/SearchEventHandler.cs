/*
 * Sender-and-arguments handler signature for search events, carrying SearchEventArgs.
 */
#region


#endregion

namespace LANROTOR
{
	public delegate void SearchEventHandler(object sender, SearchEventArgs e);
}
