/*
 * Gives module records optional name, position and category fields, detected by scanning the
 * schema in OnInstantiate; every property falls back to a default when its field is absent. It
 * also derives the command a search index should apply from the record's added, deleted and
 * changed state. Name and position changes raise NameChanged and OrderChanged from
 * OnAfterFieldChanged. The field flags stay false until OnInstantiate has run, so until then Name
 * reads "" and setters write nothing.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public abstract class ModuleRecordBase<RecordT, RecordsetT>: RecordBase<RecordT, RecordsetT>, IModuleRecord, IIndexableObject
		where RecordT: ModuleRecordBase<RecordT, RecordsetT>, new()
		where RecordsetT : ModuleRecordsetBase<RecordT, RecordsetT>
	{
		#region Fields
		private Category category;
		private bool hasCategoryField = false;
		private bool hasNameField = false;
		private bool hasOrderField = false;
		private ITreeNode _node;
		/// <summary>
		/// Holds the position in memory when the schema has no "position" field; it is never stored
		/// in the record.
		/// </summary>
		private int _position = 0;
		#endregion

		#region .ctors
		protected ModuleRecordBase()
		{
		}
		#endregion

		#region Public Methods

		protected override void OnInstantiate()
		{
			base.OnInstantiate();

			for (int i = 0; i < this.schema.Length; i++)
			{
				// Matches are exact and case-sensitive, so a field named "Name" does not set the
				// flag.
				if (this.schema[i].name.Equals("categoryID"))
				{
					hasCategoryField = true;
				}
				else if (this.schema[i].name.Equals("name"))
				{
					hasNameField = true;
				}
				else if (this.schema[i].name.Equals("position"))
				{
					hasOrderField = true;
				}
			}
		}

		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			// For a runtime type named X the name becomes "New X"; without a name field the setter
			// discards it.
			this.Name = "New " + this.GetType().Name;
		}

		
		#endregion

		#region Public Events

		public event EventHandler CategoryChanged;
		public event EventHandler NameChanged;
		public event EventHandler OrderChanged;

		#endregion

		#region IIndexableObject Members

		public virtual bool HasIndexChanges
		{
			get
			{
				// True once any changed field needs reindexing; in this class only "name" does.
				foreach(string fieldName in GetChanges())
				{
					if (FieldChangeRequiresReindex(fieldName))
					{
						return true;
					}
				}
				return false;
			}
		}

		public IndexCommand IndexCommand
		{
			get
			{
				// Added wins over deleted, and both win over plain field changes.
				if (IsAdded)
				{
					return IndexCommand.Add;
				}

				if (IsDeleted)
				{
					return IndexCommand.Remove;
				}

				if (HasIndexChanges)
				{
					return IndexCommand.Update;
				}

				return IndexCommand.None;
			}
		}

		#endregion

		#region Public Properties

		[ReadOnly(true), Browsable(false)]
		public IModule Module
		{
			get
			{
				if (this.Recordset != null)
				{
					return this.Recordset.Module;
				}
				else
				{
					return null;
				}
			}
		}

		[Browsable(true)]
		public virtual string Name
		{
			get
			{
				if (this.hasNameField)
				{
					object name = this["name"];
					// Returns null if the field holds a non-string, whereas a schema without a
					// name field gives "".
					return name as string;
				}
				else
				{
					return "";
				}
			}
			set
			{
				if (this.hasNameField)
				{
					if (value == null)
					{
						value = "";
					}

					// Longer names are cut to 150 characters: a 200-character name keeps its first
					// 150.
					if (value.Length > 150)
					{
						value = value.Substring(0, 150);
					}

					this["name"] = value;
				}
			}
		}

		public virtual int Position
		{
			get
			{
				if (this.hasOrderField)
				{
					object obj = this["position"];
					if(obj is int)
					{
						return ((int)obj);
					}
					else
					{
						return 0;
					}
				}
				else
				{
					return _position;
				}
			}
			set
			{
				// Assigning the current value writes nothing.
				if (this.Position != value)
				{
					if (this.hasOrderField)
					{
						this["position"] = value;
					}
					else
					{
						_position = value;
					}
				}
			}
		}

		public virtual Category Category
		{
			get
			{
				if (this.hasCategoryField)
				{
					// The category is looked up once by its Guid in the owning module's categories
					// and cached; Category.Empty is cached when nothing is found, so later changes
					// to "categoryID" are not reread through this getter. The lookup needs the
					// record to belong to a recordset whose module is a ModuleBase.
					if (this.category == null)
					{
						object obj = this["categoryID"];
						if(obj is Guid)
						{
							this.category = ((ModuleBase)this.Module).Categories.Find((Guid)obj);
						}
					}
				}

				if (this.category == null)
				{
					this.category = Category.Empty;
				}

				return this.category;
			}
			set
			{
				if (this.hasCategoryField)
				{
					this.category = value;
					// Null is stored as Guid.Empty; without a category field the assignment is
					// ignored.
					this["categoryID"] = (value == null ? Guid.Empty : value.id);
				}
			}
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return this.Name;
		}

		#endregion

		#region PopulateScriptureIndex and PopulateWordIndex

		public virtual void PopulateScriptureIndex(ScriptureIndex index)
		{
		}

		public virtual void PopulateWordIndex(WordIndex index)
		{
		}

		public virtual string GetPericopesIndicated(iHit hit)
		{
			return "";
		}

		public virtual IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits)
		{
			return new List<string>();
		}

		public virtual bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
		{
			isTemplatePackage = false;
			return false;
		}

		#endregion

		#region EventHandlers

		protected virtual void OnCategoryChanged(EventArgs e)
		{
			if (this.CategoryChanged != null)
			{
				this.CategoryChanged(this, e);
			}
		}

		protected virtual void OnNameChanged(EventArgs e)
		{
			if (this.NameChanged != null)
			{
				this.NameChanged(this, e);
			}
		}

		protected virtual void OnOrderChanged(EventArgs e)
		{
			if (this.OrderChanged != null)
			{
				this.OrderChanged(this, e);
			}
		}
		#endregion

		#region Field Changes

		protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
		{
			switch(e.Field)
			{
				case "name":
					// The change events are raised before the base handler runs.
					this.OnNameChanged(EventArgs.Empty);
					break;
				case "position":
					this.OnOrderChanged(EventArgs.Empty);
					break;
			}
			base.OnAfterFieldChanged (e);
		}

		protected virtual bool FieldChangeRequiresReindex(string fieldName)
		{
			if (fieldName.Equals("name"))
			{
				return true;
			}
			return false;
		}

		#endregion

		#region ModuleRecord Members

		IModuleRecord IModuleRecord.Clone()
		{
			return (IModuleRecord)this.Clone();
		}

		IModule IModuleRecord.Module
		{
			get { return this.Module; }
		}

		ITreeNode IModuleRecord.node
		{
			get { return this._node; }
			set { this._node = value; }
		}


		#endregion
	}
}
