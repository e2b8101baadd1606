/*
 * Base recordset for records that belong to a module. It orders by position when the schema has
 * that field, and opens itself on demand for lookups and tree building. After each successful save
 * it updates the module's word and verse indexes, guided by the record's index command and the
 * subclass's BelongsIn flags. ToNodes builds a category tree from the module's categories and
 * hangs each record under its category. A missing table outside the user module is handled by
 * offering the user a repair.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Xsl;
using LANROTOR.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
	public abstract class ModuleRecordsetBase<RecordT, RecordsetT>
		: RecordsetBase<RecordT, RecordsetT>, IModuleRecordset
		where RecordT: ModuleRecordBase<RecordT, RecordsetT>, new()
		where RecordsetT: ModuleRecordsetBase<RecordT, RecordsetT>
	{
		#region private vars
		
		IModule module;
		
		
		#endregion

		#region constructors
		
		/// <summary>
		/// The position check runs after the base constructor; a subclass that sets OrderBy in its
		/// own constructor replaces this default.
		/// </summary>
		protected ModuleRecordsetBase(IModule module, string[] fieldsOnInit)
			:base(module, fieldsOnInit)
		{
			this.module = module;
			
			if (SchemaContains("position"))
				this.OrderBy = " ORDER BY [position] ASC";
			else
				this.OrderBy = "";
		}
		
		#endregion
		
		#region public props

		/// <summary>
		/// Suspends updating the appropriate index when a record is saved
		/// </summary>
		public bool SuspendAutoIndexing
		{
			get { return suspendAutoIndexing; }
			set { suspendAutoIndexing = value; }
		}
		/// <summary>
		/// When true, Save skips every index update, including removals, whatever command the
		/// record carries.
		/// </summary>
		bool suspendAutoIndexing;

		public virtual bool BelongsInVerseIndex
		{
			get { return false; }
		}

		public virtual bool BelongsInWordIndex
		{
			get { return false; }
		}

		public virtual bool HasStaticCategories
		{
			get { return true; }
		}

		public IModule Module
		{
			get { return module; }
		}
		
		#endregion
		
		#region public methods

		public ITreeNodeCollection ToNodes()
		{
			return ToNodes(false, true);
		}

		/// <summary>
		/// Category nodes are built first so that records can find their parent in nodeDictionary.
		/// Default values, when requested, go at the root ahead of the records. A record whose
		/// category is Category.Empty, or not among this table's categories, is placed at the root.
		/// </summary>
		public virtual ITreeNodeCollection ToNodes(bool includeDefaultValues, bool areCategoriesSelectable)
		{
			if (!IsOpen)
				Open();

			var nodes = new TreeNodeCollection();
			ITreeNodeCollection currentNodes = null;
			ITreeNode node;
			IModuleRecord record;
			int i;
			var categories = Module.Categories.GetCategories(this.TableName);
			var nodeDictionary = new Dictionary<Category, ITreeNode>();
			
			for (i = 0; i < categories.Count; i++)
				CreateNodeForCategoryRecursive(
					categories[i], nodes, nodeDictionary, areCategoriesSelectable);
			
			if (includeDefaultValues)
			{
				currentNodes = nodes;
				for (i = 0; i < defaultValues.Length; i++)
				{
					record = (IModuleRecord)defaultValues[i];
					node = new RecordTreeNode(record);
					currentNodes.Add(node);
				}
			}
			
			for (i = 0; i < Count; i++)
			{
				record = (IModuleRecord)this[i];
				
				currentNodes = nodes;
				if (record.Category != Category.Empty &&
					nodeDictionary.ContainsKey(record.Category))
				{
					node = nodeDictionary[record.Category];
					if (node != null)
						currentNodes = node.Nodes;
				}
				node = new RecordTreeNode(record);
				
				currentNodes.Add(node);
			}
			
			return nodes;
		}
		
		/// <summary>
		/// Scans the records in order and stops at the first whose own search succeeds, returning
		/// that record in packageRecord. isTemplatePackage is reset to false, then overwritten by
		/// each record's search, so on failure it holds the value from the last record tried.
		/// </summary>
		public bool TryFindingPackage(Guid id, out bool isTemplatePackage,
			ref Packages.IPackage package, ref IModuleRecord packageRecord)
		{
			isTemplatePackage = false;
			for (int i = 0; i < Count; i++)
			{
				var record = (IModuleRecord)this[i];
				if (record.TryFindingPackage(id, out isTemplatePackage, ref package))
				{
					packageRecord = record;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Opens the recordset first; if it cannot be opened, the lookup returns false instead of
		/// searching an unopened set.
		/// </summary>
		public override bool TryFind(Guid id, ref RecordT result)
		{
			if (!IsOpen)
			{
				if (!TryOpening())
					return false;
			}
			return base.TryFind(id, ref result);
		}
		/// <summary>
		/// Searches across the modules in Globals.Modules rather than this recordset alone.
		/// </summary>
		public static bool TryFindGlobal(Guid id, ref RecordT result)
		{
			return Extensions.TryFinding<RecordT, RecordsetT>(Globals.Modules, id, ref result);
		}
		
		#endregion
		
		#region protected methods
		
		/// <summary>
		/// Takes over only a missing object, and only when the module is null or opened empty and
		/// is not the user module; every other case goes to the base handler. Handled is set at
		/// once, but Resolved is set only after a successful repair. A null module, a failed repair
		/// or a declined repair therefore all leave the exception unresolved.
		/// </summary>
		protected override void HandleException(object sender, DataExceptionEventArgs e)
		{
			if (e.DataException == DataException.ObjectMissing
				&& (module == null || module.OpenMode == ModuleOpenMode.Empty)
				&& !(this.module is UserModule))
			{
				e.Handled = true;
				AppUtilities.AppLog.WriteLine("ModuleRecordsetBase.HandleException: " +
					this.Name + " will not be created automatically because it is not in the User Module.");
				
				if (this.module == null)
				{
					AppUtilities.AppLog.WriteLine("ModuleRecordsetBase.HandleException: " +
						this.TableName + ".Module is null.");
					AppUtilities.AppLog.WriteLine(System.Diagnostics.CallStack.Methods.WithinThisProject);
					
					// The module may be null because ModuleBase.Close() was called.
					MessageBox.Show("Some of the data used by " + AppUtilities.AppTitle +
						" appears to be damaged. Please contact " +
						"Vendor Technical Support at " +
						"support@vendor.example or (555) 010-0100 for further assistance.",
						AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				
				if (MessageBox.Show("Some of the data used by " + AppUtilities.AppTitle +
						" appears to be damaged. " + AppUtilities.AppTitle + " will now attempt " +
						"to repair that data.", AppUtilities.AppTitle,
						MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK) ==
					MessageBoxResult.OK)
				{
					AppUtilities.AppLog.WriteLine("\tattempting to repair module...");
					if (module.RepairInstallation())
					{
						AppUtilities.AppLog.WriteLine("\tsucceeded");
						e.Resolved = true;
					}
					else
					{
						AppUtilities.AppLog.WriteLine("\tfailed");
						MessageBox.Show(AppUtilities.AppTitle + " was unable to repair damaged data. " +
						"Please contact Vendor Technical Support at " +
							"support@vendor.example or (555) 010-0100 for further assistance.", AppUtilities.AppTitle,
							MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
				{
					AppUtilities.AppLog.WriteLine("\tuser chose not to repair module...");
					MessageBox.Show(AppUtilities.AppTitle + " will now close. " +
					"Please contact Vendor Technical Support at " +
						"support@vendor.example or (555) 010-0100 for further assistance.", AppUtilities.AppTitle,
						MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			else
				base.HandleException(sender, e);
		}
		
		#endregion
		
		#region private methods
		
		/// <summary>
		/// Each category node is created once: the dictionary returns an existing node, and
		/// otherwise the parent chain is built first. The node is then added under its parent, or
		/// at the root when the parent is Category.Empty. For example, for C under B under A, A
		/// goes to the root, B under A, then C under B.
		/// </summary>
		private ITreeNode CreateNodeForCategoryRecursive(Category category, ITreeNodeCollection rootNodes,
			Dictionary<Category, ITreeNode> dictionary, bool areCategoriesSelectable)
		{
			if (dictionary.ContainsKey(category))
				return dictionary[category];
			
			ITreeNode node;
			ITreeNodeCollection nodes;
			if (category.Category == Category.Empty)
				nodes = rootNodes;
			else
			{
				var parent = CreateNodeForCategoryRecursive(category.Category, rootNodes, dictionary, areCategoriesSelectable);
				nodes = parent.Nodes;
			}
			node = new RecordTreeNode(category);
			node.IsSelectable = areCategoriesSelectable;
			nodes.Add(node);
			dictionary.Add(category, node);
			
			return node;
		}
		
		/// <summary>
		/// The index command is read before base.Save runs and is replaced by None while
		/// auto-indexing is suspended. If the save returns false or null, that result is returned
		/// and no index is touched. Add, Remove and Update then act on the word index and the
		/// scripture index only where the matching BelongsIn flag is true; any other command does
		/// nothing.
		/// </summary>
		protected override bool? Save(RecordT record, long timestamp)
		{
			var indexCommand = suspendAutoIndexing ? IndexCommand.None : record.IndexCommand;
			bool? result = base.Save(record, timestamp);
			if (result != true)
				return result;
			switch (indexCommand)
			{
				case IndexCommand.Add:
					if (BelongsInWordIndex)
						Module.WordIndex.AddRecordValues(record);
					if (BelongsInVerseIndex)
						Module.ScriptureIndex.AddRecordValues(record);
					break;
				case IndexCommand.Remove:
					if (BelongsInWordIndex)
						Module.WordIndex.RemoveKeysForRecord(record.id);
					if (BelongsInVerseIndex)
						Module.ScriptureIndex.RemoveKeysForRecord(record.id);
					break;
				case IndexCommand.Update:
					if (BelongsInWordIndex)
						Module.WordIndex.UpdateRecordValues(record);
					if (BelongsInVerseIndex)
						Module.ScriptureIndex.UpdateRecordValues(record);
					break;
			}
			
			return true;
		}
		
		#endregion
		
		#region IModuleRecordset Members

		/// <summary>
		/// The explicit interface members expose the typed records as IModuleRecord.
		/// </summary>
		IModuleRecord IModuleRecordset.this[int index]
		{
			get { return (IModuleRecord)base[index]; }
		}

		/// <summary>
		/// result is changed only when the typed lookup succeeds.
		/// </summary>
		bool IModuleRecordset.TryFind(Guid id, ref IModuleRecord result)
		{
			RecordT recordT = default(RecordT);
			if (TryFind(id, ref recordT))
			{
				result = recordT;
				return true;
			}
			return false;
		}

		#endregion
	}
}
