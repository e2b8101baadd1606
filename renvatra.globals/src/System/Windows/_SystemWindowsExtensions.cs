using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows
{
	/// <summary>
	/// Helpers for dependency objects: their locally set values and their parents in the logical
	/// and visual trees.
	/// </summary>
	public static class _SystemWindowsExtensions
	{
		/// <summary>
		/// The values set locally on the object, in the order WPF enumerates them.
		/// </summary>
		public static List<LocalValueEntry> GetLocalProperties(this DependencyObject o)
		{
			List<LocalValueEntry> properties = new List<LocalValueEntry>();
			LocalValueEnumerator enumerator = o.GetLocalValueEnumerator();
			while (enumerator.MoveNext())
				properties.Add(enumerator.Current);
			return properties;
		}

		/// <summary>
		/// The value the property has around the object, i.e. without its local value: the
		/// logical parent's value, or the property's default when there is no parent.
		/// </summary>
		public static object GetInheritedValue(this DependencyObject o, LocalValueEntry entry)
		{
			DependencyObject parent = LogicalTreeHelper.GetParent(o);
			if (parent != null)
				return parent.GetValue(entry.Property);
			return entry.Property.GetMetadata(o.GetType()).DefaultValue;
		}

		/// <summary>
		/// The nearest logical ancestor of type T, or null.
		/// </summary>
		public static T FindLogicalParent<T>(this DependencyObject o) where T : DependencyObject
		{
			for (DependencyObject parent = LogicalTreeHelper.GetParent(o); parent != null; parent = LogicalTreeHelper.GetParent(parent))
			{
				T found = parent as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The nearest visual ancestor of type T, or null; the object itself is not counted.
		/// </summary>
		public static T FindVisualParent<T>(this DependencyObject o) where T : DependencyObject
		{
			for (DependencyObject parent = o == null ? null : VisualTreeHelper.GetParent(o); parent != null; parent = VisualTreeHelper.GetParent(parent))
			{
				T found = parent as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The first visual descendant of type T, looked for depth first, or null; the object
		/// itself is not counted.
		/// </summary>
		public static T FindVisualChild<T>(this DependencyObject o) where T : DependencyObject
		{
			int count = o == null ? 0 : VisualTreeHelper.GetChildrenCount(o);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(o, i);
				T found = child as T ?? child.FindVisualChild<T>();
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// True when the visual is a T or stands inside one; false for null.
		/// </summary>
		public static bool IsInVisualTreeOf<T>(this Visual visual) where T : DependencyObject
		{
			return visual is T || (visual != null && visual.FindVisualParent<T>() != null);
		}

		/// <summary>
		/// The straight-line distance between two points.
		/// </summary>
		public static double GetDistanceFrom(this Point point, Point other)
		{
			return (point - other).Length;
		}
	}
}
