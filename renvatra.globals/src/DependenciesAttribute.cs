using System;

namespace RENVATRA
{
	/// <summary>
	/// Names the properties whose values the marked property depends on, so a change to any of
	/// them is a change to the marked property too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class DependenciesAttribute : Attribute
	{
		public DependenciesAttribute(params string[] propertyNames)
		{
			this.PropertyNames = propertyNames ?? new string[0];
		}

		public string[] PropertyNames { get; private set; }
	}
}
