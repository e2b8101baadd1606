using System;

namespace LANROTOR.Data
{
	/// <summary>
	/// The elements of a service; made from a liturgy's elements by Convert.
	/// </summary>
	public sealed class ServiceElementCollection : LiturgyElementCollectionBase<ServiceElementCollection, ServiceElement>
	{
		public ServiceElementCollection()
		{
		}

		/// <summary>
		/// Raised on the root collection when the content of any element in the tree changes (a
		/// new package or a text/music switch).
		/// </summary>
		public event ServiceElementEventHandler AfterElementContentChanged;

		/// <summary>
		/// Builds service elements from another owner's (a liturgy's or rite's) elements.
		/// </summary>
		public ServiceElementCollection(ILiturgyElementCollection elements)
		{
			LiturgyElementCollection liturgyElements = elements as LiturgyElementCollection;
			if (liturgyElements != null)
				Convert(liturgyElements, ServiceElement.FromLiturgyElement);
		}

		/// <summary>
		/// Appends one service element per liturgy element. A converter that returns null drops
		/// that element (and its children).
		/// </summary>
		public void Convert(LiturgyElementCollection liturgyElements, Func<LiturgyElement, ServiceElement> converter)
		{
			foreach (LiturgyElement liturgyElement in liturgyElements)
			{
				ServiceElement element = converter(liturgyElement);
				if (element != null)
					Add(element);
			}
		}
	
		/// <summary>
		/// Reloads the lectionary-supplied packages of every element in the tree, for example
		/// after the service's holiday or location changed.
		/// </summary>
		public void ReloadLectionaryData()
		{
			foreach (ServiceElement element in this)
			{
				element.LoadLectionaryData(element.Owner);
				element.Elements.ReloadLectionaryData();
			}
		}

		protected override void Assimilate(ServiceElement element)
		{
			base.Assimilate(element);
			element.AfterPackageChanged += element_ContentChanged;
			element.TextMusicChanged += element_ContentChanged;
		}

		protected override void Unassimilate(ServiceElement element)
		{
			element.AfterPackageChanged -= element_ContentChanged;
			element.TextMusicChanged -= element_ContentChanged;
			base.Unassimilate(element);
		}

		/// <summary>
		/// The event bubbles up to the root collection; only a collection with no parent family
		/// raises it to its own subscribers.
		/// </summary>
		internal void OnAfterElementContentChanged(ServiceElementEventArgs e)
		{
			if (Parent != null && Parent.Family != null)
				Parent.Family.OnAfterElementContentChanged(e);
			else if (AfterElementContentChanged != null)
				AfterElementContentChanged(this, e);
		}

		private void element_ContentChanged(object sender, EventArgs e)
		{
			OnAfterElementContentChanged(new ServiceElementEventArgs((ServiceElement)sender));
		}
	}
}
