using System;
using LANROTOR.Controls;

namespace LANROTOR.Data
{
	/// <summary>
	/// An element of a liturgy, rite or common element: the template from which service elements
	/// are made (see ServiceElement.FromLiturgyElement).
	/// </summary>
	public sealed class LiturgyElement : LiturgyElementBase<LiturgyElementCollection, LiturgyElement>
	{
		public LiturgyElement() : base()
		{
		}

		/// <summary>
		/// Converts a service element back into a liturgy element. The package the service element
		/// shows becomes the single suggested package and is selected; children are left to the
		/// caller.
		/// </summary>
		public static LiturgyElement FromServiceElement(LiturgyElementCollection owner, ServiceElement serviceElement)
		{
			LiturgyElement element = new LiturgyElement();
			CopyValues(serviceElement, element, false);
			if (serviceElement.TemplatePackage != null)
				element.TemplatePackage = serviceElement.TemplatePackage.Clone();
			LiturgyElementPackage selected = serviceElement.SelectedPackage;
			if (selected != null)
			{
				element.SuggestedPackages.Add(selected.Clone());
				element.SelectedPackageIndex = 0;
			}
			return element;
		}

		public override string ToString()
		{
			return Name;
		}

		protected override System.Windows.UIElement CreateVisual()
		{
			return new LiturgyElementVisual(this);
		}
	}
}
