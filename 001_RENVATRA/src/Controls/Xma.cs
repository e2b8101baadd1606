using System;

namespace RENVATRA.Controls
{
	/// <summary>
	/// Marks a property that is written to and read from XML as an attribute of the object's
	/// element. With Create, reading creates the value's object from its type name rather than
	/// setting a value into the existing one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmaAttribute : Attribute
	{
		public bool Create { get; set; }
	}

	/// <summary>
	/// Marks a member that takes part in the XML form of the object (its collections, its default
	/// property) without being an attribute itself.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class XmAttribute : Attribute
	{
	}

	/// <summary>
	/// Where an HtmlAttribute puts a property's element relative to the object's own content.
	/// </summary>
	public enum X
	{
		Before,
		After
	}

	/// <summary>
	/// Says how a property shows in the HTML form of the object: inside an element named Tag,
	/// placed before or after the object's own content.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class HtmlAttribute : Attribute
	{
		public string Tag { get; set; }

		public X Position { get; set; }
	}
}
