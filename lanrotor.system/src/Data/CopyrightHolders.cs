using System;
using System.Runtime.InteropServices;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data;

namespace LANROTOR.Data
{
	public sealed class CopyrightHolders: ModuleRecordsetBase<CopyrightHolder, CopyrightHolders>
	{
		static CopyrightHolders()
		{
			CopyrightHolder.Empty = RecordBase<CopyrightHolder, CopyrightHolders>.CreateDefault();
			CopyrightHolder.Empty.id = Guid.Empty;
			CopyrightHolder.Empty.Name = "None";
			
			CopyrightHolder.PublicDomain = RecordBase<CopyrightHolder, CopyrightHolders>.CreateDefault();
			CopyrightHolder.PublicDomain.id = new Guid("8AB04F0A-B41F-4F80-9692-DC1F8CFAA25F");
			CopyrightHolder.PublicDomain.Name = "Public domain";
		}
		
		/// <summary>
		/// In Empty open mode only name is loaded at init; otherwise position, name and contacts
		/// are loaded.
		/// </summary>
		public CopyrightHolders(ModuleBase module)
			: base(module, (module.OpenMode == ModuleOpenMode.Empty) ?
				new[] { "name" } :
				new[] { "position", "name", "contacts" })
		{
			this.Name = "Copyright Holders";
		}
		
		protected override CopyrightHolder[] GetDefaults()
		{
			return new[] { CopyrightHolder.Empty, CopyrightHolder.PublicDomain };
		}
		
		public override bool BelongsInWordIndex
		{
			get
			{
				return true;
			}
		}
		
		public override ImportPriority ImportPriority
		{
			get { return ImportPriority.Early; }
		}
		
		/// <summary>
		/// The default holders come first when requested. For example, with 3 loaded records and
		/// includeDefault true, the result has 5 entries: Empty, PublicDomain, then the 3 records
		/// in recordset order.
		/// </summary>
		public CopyrightHolder[] GetStandardValues(bool includeDefault)
		{
			int length = Count;
			if (includeDefault)
				length += 2;

			var values = new CopyrightHolder[length];
			int index = 0;

			if (includeDefault)
			{
				values[index++] = CopyrightHolder.Empty;
				values[index++] = CopyrightHolder.PublicDomain;
			}

			foreach (CopyrightHolder holder in this)
				values[index++] = holder;

			return values;
		}
	}
}
