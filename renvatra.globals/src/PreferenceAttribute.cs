using System;

namespace RENVATRA
{
	/// <summary>
	/// Marks a property whose value is a user preference rather than part of the object's data.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class PreferenceAttribute : Attribute
	{
	}
}
