using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENVATRA
{
	/// <summary>
	/// A list of T that raises CollectionChanged when its contents change.
	/// </summary>
	public interface IAssimilatingCollection<T> : IList<T>, ICollection<T>, IEnumerable<T>
	{
		event CollectionChangedEventHandler CollectionChanged;
	}

	/// <summary>
	/// A collection that assimilates each item it takes in and unassimilates each item it lets
	/// go, then reports the change through CollectionChanged. Derived classes hook items up in
	/// Assimilate and let go of them in Unassimilate.
	/// </summary>
	public class AssimilatingCollection<T> : Collection<T>, IAssimilatingCollection<T>, IAssimilatingCollection
	{
		#region Events

		public event CollectionChangedEventHandler CollectionChanged;

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called for each item that enters the collection.
		/// </summary>
		protected virtual void Assimilate(T item)
		{
		}

		/// <summary>
		/// Called for each item that leaves the collection.
		/// </summary>
		protected virtual void Unassimilate(T item)
		{
		}

		protected virtual void OnCollectionChanged(CollectionChangedEventArgs e)
		{
			if (CollectionChanged != null) CollectionChanged(this, e);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			Assimilate(item);
			OnCollectionChanged(CollectionChangeType.Added, index, item, null);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			base.RemoveItem(index);
			Unassimilate(item);
			OnCollectionChanged(CollectionChangeType.Removed, index, item, null);
		}

		protected override void SetItem(int index, T item)
		{
			T oldItem = this[index];
			base.SetItem(index, item);
			Unassimilate(oldItem);
			Assimilate(item);
			OnCollectionChanged(CollectionChangeType.Replaced, index, item, oldItem);
		}

		/// <summary>
		/// Every item is let go and reported as removed, last first, in one notice.
		/// </summary>
		protected override void ClearItems()
		{
			var items = new List<T>(this);
			base.ClearItems();
			if (items.Count == 0) return;

			var changes = new List<CollectionChange>(items.Count);
			for (int i = items.Count - 1; i >= 0; i--)
			{
				Unassimilate(items[i]);
				changes.Add(new CollectionChange(CollectionChangeType.Removed, i, items[i]));
			}
			OnCollectionChanged(new CollectionChangedEventArgs(this, changes));
		}

		#endregion

		#region Private Methods

		private void OnCollectionChanged(CollectionChangeType type, int index, object item, object oldItem)
		{
			var changes = new List<CollectionChange>(1) { new CollectionChange(type, index, item, oldItem) };
			OnCollectionChanged(new CollectionChangedEventArgs(this, changes));
		}

		#endregion
	}
}
