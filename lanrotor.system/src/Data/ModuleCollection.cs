/*
 * Base for a typed list of modules of one kind, with lookups by name or ID. Subclasses create
 * modules in New, which must call CreateModule to register the module globally and Add to list it
 * here. Delete reverses both steps after the module deletes itself. The IModuleCollection members
 * cast to T, so a module of another type throws InvalidCastException.
 */
namespace LANROTOR.Data
{
	using RENVATRA;
	using RENVATRA.Data;
	using System;
	using System.Collections.Generic;
	using System.Windows;

	public abstract class ModuleCollection<T> : IModuleCollection, IEnumerable<T>
		where T : ModuleBase
	{
		#region Fields
		readonly List<T> list = new List<T>();
		#endregion

		#region Public :: Properties
		public T this[int index]
		{
			get { return list[index]; }
			set { list[index] = value; }
		}
		public int Count
		{
			get { return list.Count; }
		}
		#endregion

		#region Public :: Methods
		/// <summary>
		/// Linear scan that compares IDs.
		/// </summary>
		public bool Contains(Guid id)
		{
			T module;
			for (int i = 0; i < Count; ++i)
			{
				module = this[i];
				if (module.ID.Equals(id))
				{
					return true;
				}
			}
			return false;
		}

		public virtual void Delete(T module)
		{
			// The module deletes itself first, then it is removed from this list and from the
			// global open-module list.
			module.Delete();
			Remove(module);
			Globals.openModules.Remove(module);
		}

		/// <summary>
		/// Method returns null if no module exists with the supplied name.
		/// </summary>
		public T Find(string name)
		{
			foreach (T module in this)
			{
				// Exact, case-sensitive match; the first module in list order wins.
				if (module.Name.Equals(name))
				{
					return module;
				}
			}
			return null;
		}

		/// <summary>
		/// Method returns null if no module exists with the supplied ID.
		/// </summary>
		public T Find(Guid id)
		{
			foreach (T module in this)
			{
				if (module.ID.Equals(id))
				{
					return module;
				}
			}
			return null;
		}
		#endregion

		#region Protected :: Methods
		protected internal void Add(T module)
		{
			list.Add(module);
		}

		protected internal void Insert(int index, T module)
		{
			list.Insert(index, module);
		}

		private void Remove(T module)
		{
			list.Remove(module);
		}

		protected internal void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Sets the module's state string and registers it as open. It does not add the module to
		/// this list, and it always returns true.
		/// </summary>
		protected bool CreateModule(T module)
		{
			module.SetStateString(DataUtilities.GetState());

			Globals.openModules.Add(module);

			return true;
		}
		#endregion

		#region Abstract Methods
		
		/// <summary>
		/// Method must call Add
		/// </summary>
		public abstract T New(string name, Guid id);

		#endregion

		#region IModuleCollection Members
		void IModuleCollection.Delete(IModule module)
		{
			Delete((T)module);
		}

		IModule IModuleCollection.New(string name, Guid id)
		{
			return New(name, id);
		}

		IModule IModuleCollection.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}
		#endregion

		#region IEnumerable<T> Members
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion

		#region IEnumerable Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion
	}
}
