/*
 * A LineBreak subclass that adds no members to its base.
 */
using System.Windows;
using System.Windows.Documents;

namespace RENVATRA.Documents
{
	public class PageBreak : LineBreak
	{
		public PageBreak() : base() { }
	}
}
