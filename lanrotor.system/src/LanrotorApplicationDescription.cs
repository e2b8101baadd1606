/*
 * Renders the application description as an HTML table of bold-labelled rows: name and version,
 * one row per module showing its state as a local time, then the server path and the
 * authentication setting.
 */
using System;
using System.Text;

namespace LANROTOR
{
	public class LanrotorApplicationDescription : RENVATRA.ApplicationDescription
	{
		public LanrotorApplicationDescription()
		{
		}

		public override string ToHtml()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=0 cellspacing=0 border=0>");
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Application: </span></td><td>");
			sb.Append(this.Name + " " + this.Version);
			sb.Append("</td></tr>");
			// Module rows follow the order of Globals.Modules, and there are none when it is
			// empty.
			foreach (Data.IModule module in LANROTOR.Globals.Modules)
			{
			   sb.Append("<tr valign=\"top\">");
			   sb.Append("<td><span style=\"font-weight:bold\">");
			   sb.Append(module.Name);
			   sb.Append(": </span></td><td>");
			   // The state is read as a date-time and shown in local time as abbreviated month,
			   // day, year and a 12-hour clock with AM/PM.
			   sb.Append(RENVATRA.Data.DataUtilities.ReadState(module.State).ToLocalTime().ToString("MMM d, yyyy h:mm tt"));
			   sb.Append("</td></tr>");
			}
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Server: </span></td><td>");
			sb.Append(Globals.Preferences.ServerPath);
			sb.Append("</td></tr>");
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Authentication: </span></td><td>");
			sb.Append(Globals.Preferences.SqlAuthentication);
			sb.Append("</td></tr>");
			sb.Append("</table>");
			return sb.ToString();
		}
	}
}
