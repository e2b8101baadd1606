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
	}
}
