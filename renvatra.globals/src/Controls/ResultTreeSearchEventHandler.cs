/*
 * Handler type receiving ResultTreeSearchEventArgs with its sender.
 */
using System.Security.Permissions;

namespace RENVATRA.Controls
{
	public delegate void ResultTreeSearchEventHandler(object sender, ResultTreeSearchEventArgs e);

}
