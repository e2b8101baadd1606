using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using RENVATRA.Data;
using RENVATRA.Controls;
using RENVATRA.Documents;
using LANROTOR.Data.Indexing;
namespace LANROTOR.Data
{
	public delegate void PackageCancelEventHandler(object sender, PackageCancelEventArgs e);
	public delegate void ServiceElementEventHandler(object sender, ServiceElementEventArgs e);
	/// <summary>
	/// Unlike the other handlers, the sender here is typed as a Service.
	/// </summary>
	public delegate void StaticPackageCancelEventHandler(Service sender, StaticPackageCancelEventArgs e);
}
namespace LANROTOR.Data.BibleML
{
	public enum ContextualizationMode
	{
		/// <summary>
		/// Ignores BML contextualization tokens
		/// </summary>
		Off,

		/// <summary>
		/// Renders BML contextualization tokens as context requires or as specified by BML
		/// </summary>
		On,

		/// <summary>
		/// Renders only the specified BML contextualization token
		/// </summary>
		Specific
	}
}
namespace LANROTOR.Data.Packages
{
	/// <summary>
	/// Content is stored per ContentName as raw bytes; names keep an order that MoveName changes.
	/// </summary>
	public interface IContentPackage : LANROTOR.Data.Packages.IPackage, RENVATRA.Data.IXmlObject, System.ComponentModel.INotifyPropertyChanged, RENVATRA.Data.IAttachableObject
	{
		LANROTOR.Data.AuthorCollection Authors { get; }
		LANROTOR.Data.CopyrightCollection Copyrights { get; }
		LANROTOR.Data.StanzaCollection Stanzas { get; set; }
		event System.EventHandler StanzasChanged;
		bool AllowsChangingContentNames { get; }
		bool AllowsEditingAuthors { get; }
		bool AllowsEditingCopyrights { get; }
		bool AllowsEditingStanzas { get; }
		System.Nullable<int> PageNumber { get; set; }
		bool AddContent(LANROTOR.Data.ContentName name);
		void DeleteValues();
		LANROTOR.Data.AuthorCollection GetAuthors(LANROTOR.Data.ContentName name);
		LANROTOR.Data.CopyrightCollection GetCopyrights(LANROTOR.Data.ContentName name);
		bool IsCopyrighted(LANROTOR.Data.ContentName name);
		/// <summary>
		/// Indices are positions in the content-name list; moving one shifts the names between
		/// them.
		/// </summary>
		void MoveName(int iOld, int iNew);
		void RemoveContent(LANROTOR.Data.ContentName name);
		void SetContent(LANROTOR.Data.ContentName name, byte[] value);
		int GetContentSize(LANROTOR.Data.ContentName name);
	}
	public interface IPackage : RENVATRA.Data.IXmlObject,  System.ComponentModel.INotifyPropertyChanged, RENVATRA.Data.IAttachableObject, RENVATRA.Data.INotifyRecordFieldChanged, LANROTOR.Data.IIndexableObject
	{
		IModule AttachedModule { get; }
		bool HasChanges { get; }
		bool IsEmpty { get; }
		ILiturgyElement LiturgyElement { get; }
		string Name { get; set; }
		Guid PackageID { get; }
		IPackage Clone();
		AssociatedRecordCollection GetAssociatedRecords();
		IList<ContentName> QueryContentNames();
		void SetLiturgyElement(ILiturgyElement owner);
		/// <summary>
		/// The return value tells whether anything was written for the given name.
		/// </summary>
		bool WriteToXamlPackage(XdmlPackage package, ContentName name, LANROTOR.Data.Formats.FormattingProperties properties);
		byte[] GetContent(ContentName name);
	}
	public interface IPackageProvider
	{
		IContentPackage Package { get; }
	}
	public interface IProperPackage : IPackage
	{
		/// <summary>
		/// Gets or sets the passage.  Readings, collects, and readings with pregesimal 
		/// prayers do not use a pericope.
		/// </summary>
		Pericope Pericope { get; set; }

		/// <summary>
		/// Gets or sets the reference for readings without pericopes, like Occasional Readings,
		/// Readings for Special Use, or Independent Baptism Readings.
		/// </summary>
		string Reference { get; set; }

		/// <summary>
		/// Gets or sets the year this package should be used.  Applies only to pericopic readings.
		/// </summary>
		int Year { get; set; }

		/// <summary>
		/// If true, this package was or is included in a service by the service editor (or autopanner).
		/// If false, the user requested this package to be included specifically.
		/// </summary>
		bool WasSuppliedByService { get; set; }
	}
}
namespace LANROTOR.Data.Search
{
	public interface ISearchResult
	{
		List<iHit> AllHits { get; }
		string Group { get; }
		IModule Module { get; }
		LANROTOR.Data.Packages.IPackage Package { get; }
		string RecordsetName { get; }
		IModuleRecord Record { get; }
		string Title { get; }
		Index<string, iHit> WixHits { get; }
		object CreateTooltip();
		string GetXamlIndicated(iHitContext context);
		void MergeHits(ISearchResult result);
		/// <summary>
		/// Results are ranked by this score; MergeHits folds another result's hits into this one.
		/// </summary>
		int GetScore();
	}
}
