/*
 * Carries collection change notifications. The event arguments hold the collection and a list of
 * changes, and each change records its type, index, item and an optional previous item. All
 * properties have private setters, so their values are fixed once constructed.
 */
namespace RENVATRA {
	using System;
	using System.Collections.Generic;

	public class CollectionChangedEventArgs : EventArgs {
		public CollectionChangedEventArgs(IAssimilatingCollection collection, List<CollectionChange> changes) {
			this.Collection = collection;
			// The list is stored as passed, not copied, so later edits to it show through.
			this.Changes = changes;
    }

    public List<CollectionChange> Changes {
      get;
      private set;
    }

    public IAssimilatingCollection Collection {
      get;
      private set;
    }
  }

	public class CollectionChange {
	  public CollectionChange(CollectionChangeType type, int index, object item)
			: this(type, index, item, null) {
    }

		public CollectionChange(CollectionChangeType type, int index, object item, object oldItem) {
			this.Type = type;
			this.Item = item;
			this.Index = index;
			this.OldItem = oldItem;
    }

    public int Index {
      get;
      private set;
    }

    public object OldItem {
      get;
      private set;
    }

    public object Item {
      get;
      private set;
    }

    public CollectionChangeType Type {
      get;
      private set;
    }
  }
}
