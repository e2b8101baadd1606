using System;
using System.Collections.Generic;
using RENVATRA.Controls;
using RENVATRA.Documents;

namespace LANROTOR.Data
{
	/// <summary>
	/// The acknowledgments that close a service's bulletin: one line per copyright of the content
	/// the service uses (each different line once, in service order). It follows the service, so
	/// it reports a change whenever the service does.
	/// </summary>
	public sealed class ServiceAcknowledgments : ILiveDocumentNode
	{
		private readonly Service service;
		private event EventHandler xamlChanged;

		public ServiceAcknowledgments(Service service)
		{
			if (service == null)
				throw new ArgumentNullException("service");
			this.service = service;
		}

		public event EventHandler XamlChanged
		{
			add
			{
				if (xamlChanged == null)
					((ILiveDocumentNode)service).XamlChanged += service_XamlChanged;
				xamlChanged += value;
			}
			remove
			{
				xamlChanged -= value;
				if (xamlChanged == null)
					((ILiveDocumentNode)service).XamlChanged -= service_XamlChanged;
			}
		}

		/// <summary>
		/// The copyright lines, without repeats; an empty list when nothing used is copyrighted.
		/// </summary>
		public List<string> GetLines()
		{
			List<string> lines = new List<string>();
			foreach (Copyright copyright in service.GetUsedCopyrights())
			{
				string line = copyright.ToString(true, null);
				if (line.Length > 0 && !lines.Contains(line))
					lines.Add(line);
			}
			return lines;
		}

		public XdmlPackage ToXamlPackage(FormattingToken token)
		{
			XdmlPackage package = XdmlPackage.Create(true);
			package.BeginChanges();
			List<string> lines = GetLines();
			if (lines.Count > 0)
			{
				package.AppendXaml("<Caption><Paragraph><Run>Acknowledgments</Run></Paragraph></Caption>");
				package.AppendXaml("<Body>");
				foreach (string line in lines)
				{
					package.AppendXaml("<Paragraph><Copyright><Run>");
					package.AppendXaml(line);
					package.AppendXaml("</Run></Copyright></Paragraph>");
				}
				package.AppendXaml("</Body>");
			}
			package.CommitChanges();
			return package;
		}

		public XdmlPackage ToXamlPackage()
		{
			return ToXamlPackage(null);
		}

		private void service_XamlChanged(object sender, EventArgs e)
		{
			if (xamlChanged != null)
				xamlChanged(this, e);
		}
	}
}
