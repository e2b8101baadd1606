using System;

namespace RENVATRA.Data
{
	/// <summary>
	/// Marks a property that an IXmlObject writes as an XML attribute. With Create, reading
	/// creates the value's object from its type name rather than setting it into the existing one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmaAttribute : Attribute
	{
		public bool Create { get; set; }
	}

	/// <summary>
	/// Marks a member that takes part in an IXmlObject's XML form (its collections, property
	/// objects or default property).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class XmAttribute : Attribute
	{
	}

	/// <summary>
	/// Where an HtmlAttribute's element goes relative to the object's children.
	/// </summary>
	public enum HtmlPosition
	{
		Before,
		After,
	}

	/// <summary>
	/// Marks a property shown in the object's HTML form, inside an element named by Tag, before
	/// or after the object's children.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class HtmlAttribute : Attribute
	{
		public string Tag { get; set; }
		public HtmlPosition Position { get; set; }
	}
}
