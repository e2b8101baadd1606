/*
 * Defines what a content format must provide: converting stored bytes to objects and back,
 * rendering bytes as XDML, and reporting which features it supports.
 */
using RENVATRA.Documents;
namespace LANROTOR.Data.Formats
{
	public interface IContentFormat
	{
		void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties);
		string DisplayName { get; }
		bool HasImages { get; }
		string InternalName { get; }
		bool HasVisualContent { get; }
		bool SupportsStanzas { get; }
		string ToXdml(byte[] content, FormattingProperties properties);
		object Read(byte[] bytes);
		byte[] Write(object obj);
	}
}
