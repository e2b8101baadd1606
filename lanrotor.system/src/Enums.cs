using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR.Data.Indexing;
namespace LANROTOR
{
	/// <summary>
	/// Designates the key of the source in either its scale or minor form.
	/// </summary>
	[TypeConverter(typeof(KeySignatureConverter))]
	public enum KeySignature
	{
		/// <summary>
		/// No key.
		/// </summary>
		Empty,

		/// <summary>
		/// C Major.
		/// </summary>
		C,

		/// <summary>
		/// G Major.
		/// </summary>
		G,

		/// <summary>
		/// D Major.
		/// </summary>
		D,

		/// <summary>
		/// A Major.
		/// </summary>
		A,

		/// <summary>
		/// E Major.
		/// </summary>
		E,

		/// <summary>
		/// B Major.
		/// </summary>
		B,

		/// <summary>
		/// F# Major.
		/// </summary>
		Fsharp,

		/// <summary>
		/// C# Major.
		/// </summary>
		Csharp,

		/// <summary>
		/// F Major.
		/// </summary>
		F,

		/// <summary>
		/// B♭ Major.
		/// </summary>
		Bflat,

		/// <summary>
		/// E♭ Major
		/// </summary>
		Eflat,

		/// <summary>
		/// A♭ Major
		/// </summary>
		Aflat,

		/// <summary>
		/// D♭ Major
		/// </summary>
		Dflat,

		/// <summary>
		/// G♭ Major
		/// </summary>
		Gflat,

		/// <summary>
		/// C♭ Major
		/// </summary>
		Cflat,

		/// <summary>
		/// Minor key.
		/// </summary>
		a,

		/// <summary>
		/// Minor key.
		/// </summary>
		e,

		/// <summary>
		/// Minor key.
		/// </summary>
		b,

		/// <summary>
		/// Minor key.
		/// </summary>
		fsharp,

		/// <summary>
		/// Minor key.
		/// </summary>
		csharp,

		/// <summary>
		/// Minor key.
		/// </summary>
		gsharp,

		/// <summary>
		/// Minor key.
		/// </summary>
		dsharp,

		/// <summary>
		/// Minor key.
		/// </summary>
		asharp,

		/// <summary>
		/// Minor key.
		/// </summary>
		d,

		/// <summary>
		/// Minor key.
		/// </summary>
		g,

		/// <summary>
		/// Minor key.
		/// </summary>
		c,

		/// <summary>
		/// Minor key.
		/// </summary>
		f,

		/// <summary>
		/// Minor key.
		/// </summary>
		bflat,

		/// <summary>
		/// Minor key.
		/// </summary>
		eflat,

		/// <summary>
		/// Minor key.
		/// </summary>
		aflat
	}
}
namespace LANROTOR.Data
{
	/// <summary>
	/// Chooses whether a caption shows the element name, the package name, both or neither.
	/// </summary>
	public enum CaptionNameSource
	{
		None,
		ElementName,
		PackageName,
		Both
	}
	/// <summary>
	/// Default defers to the element's own setting instead of forcing the caption on or off.
	/// </summary>
	public enum CaptionVisibility
	{
		/// <summary>
		/// Show the element's caption
		/// </summary>
		Show,
		/// <summary>
		/// Hide the element's caption
		/// </summary>
		Hide,
		/// <summary>
		/// Use the element's default value
		/// </summary>
		Default
	}

	/// <summary>
	/// Designates the source of an element's content.
	/// </summary>
	public enum ContentSource
	{
		/// <summary>
		/// Content is hard-coded in ML.
		/// </summary>
		Static,

		/// <summary>
		/// The hymn of the day based on the service date.
		/// </summary>
		Hymn,

		/// <summary>
		/// From the lectionary.
		/// </summary>
		LectionarySupplied = 3,

		/// <summary>
		/// An empty placeholder.
		/// </summary>
		None,
		/// <summary>
		/// a user-defined collect
		/// </summary>
		Collect,	// NOTE: numbers skip 2 b/c it could get confused with the Boolean value 1.
		/// <summary>
		/// Negative so it stays clear of every stored content source value.
		/// </summary>
		NotRendered = -1
	}
	public interface ICopyrightProvider
	{
		UsedContentPackageCollection GetUsedContentPackages();
		PermissionCollection Permissions { get; }
	}
	public enum HolidayType
	{
		/// <summary>
		/// liturgical calendar season (need not be abbreviated with "Weekday in ...")
		/// </summary>
		Seasonal,

		/// <summary>
		/// festival or commemoration
		/// </summary>
		Festival,	// festival or commemoration

		/// <summary>
		/// occasion outside the liturgical cycle
		/// </summary>
		Occasion,

		/// <summary>
		/// secular holiday or observance.
		/// </summary>
		Secular
	}
	/// <summary>
	/// Records and packages build scripture and word indexes through this and map search hits back
	/// to text.
	/// </summary>
	public interface IIndexableObject
	{
		void PopulateScriptureIndex(ScriptureIndex index);
		void PopulateWordIndex(WordIndex index);
		string GetPericopesIndicated(iHit hit);
		IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits);
	}
	/// <summary>
	/// The element exposes both the selected package and the template package; UseTemplatePackage
	/// tells which of them is in force.
	/// </summary>
	public interface ILiturgyElement : IContent, ILiveDocumentNode, ITreeNode, INotifyPropertyChanged, IServiceFormat
	{
		CommonElement CommonElement { get; set; }
		LiturgyElementPackage ActualSelectedPackage { get; }
		LiturgyElementPackage ActualTemplatePackage { get; }
		ILiturgyElementCollection Elements { get; }
		bool ExpectsContent { get; }
		ContentName GetActualContentName(LiturgyElementPackage package);
		/// <summary>
		/// Reports through isTemplatePackage whether the match was the template rather than the
		/// selected package.
		/// </summary>
		bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref Data.Packages.IPackage package);
		bool? HideCaption { get; set; }
		bool IsInOption { get; }
		bool IsInRite { get; }
		bool IsInSubheading { get; }
		bool IsOption { get; }
		bool IsOptionGroup { get; }
		bool IsOptionSelected { get; set; }
		string ProperName { get; set; }
		string Name { get; set; }
		ILiturgyElementOwner Owner { get; }
		void PopulateScriptureIndex(ScriptureIndex index);
		void PopulateWordIndex(WordIndex index);
		bool RefersToValidCommonElement { get; }
		Season[] SeasonsToHide { get; set; }
		ContentName SelectedContentName { get; set; }
		LiturgyElementPackage SelectedPackage { get; set; }
		int SelectedPackageIndex { get; set; }
		SharedRole SharedRole { get; set; }
		Guid SharedRoleID { get; set; }
		bool SilentRemoval { get; set; }
		bool OverrideDefaultSubcaption { get; set; }
		string CustomSubcaption { get; set; }
		LiturgyElementPackageCollection SuggestedPackages { get; }
		LiturgyElementPackage TemplatePackage { get; set; }
		LiturgyElementType Type { get; set; }
		bool UseTemplatePackage { get; }
		ServiceFormat ServiceFormat { get; }
		LiturgyElementType FunctionalType { get; }
	}
	public interface ILiturgyElementCollection : ITreeNodeCollection, IAssimilatingCollection<ITreeNode>
	{
		ILiturgyElementOwner Owner { get; }
	}
	public interface ILiturgyElementOwner : IModuleRecord, IContent, ICopyrightProvider
	{
		ILiturgyElement NewElement();
		ILiturgyElementCollection elements { get; }
		ServiceFormat ServiceFormat { get; }
		Stylesheet Stylesheet { get; set; }
		string notes { get; set; }
	}
	public interface IModule : IDatabase
	{
		Categories Categories { get; }
		ContentPackageValues ContentPackageValues { get; }
		ContentTypes ContentTypes { get; }
		bool HasProperties { get; }
		Guid ID { get; }
		bool IsReadOnly { get; }
		ModuleScriptureIndex ScriptureIndex { get; }
		ModuleWordIndex WordIndex { get; }
		ModuleOpenMode OpenMode { get; }
		string Username { get; }
		void EditProperties();
		void RegenerateIndices();
		bool RepairInstallation();
		/// <summary>
		/// Searches one recordset by name; result is set only when true is returned.
		/// </summary>
		bool TryFindingRecord(string recordsetName, Guid recordID, ref IModuleRecord result);
	}
	public interface IModuleCollection : IEnumerable
	{
		void Delete(IModule module);
		IModule New(string name, Guid id);
		IModule this[int index] { get; set; }
	}
	public interface IModuleRecord : IRecord, IExportable, IIndexableObject
	{
		event EventHandler NameChanged;
		event EventHandler CategoryChanged;
		Category Category { get; set; }
		IModuleRecord Clone();
		int Position { get; set; }
		string Name { get; set; }
		ITreeNode node { get; set; }
		IModule Module { get; }
		bool TryFindingPackage(Guid packageID, out bool isTemplatePackage, ref Data.Packages.IPackage package);
	}
	public interface IModuleRecordset : RENVATRA.Data.IRecordset, IModuleTable
	{
		IModuleRecord this[int index] { get; }
		ITreeNodeCollection ToNodes();
		bool HasStaticCategories { get; }
		bool BelongsInWordIndex { get; }
		bool BelongsInVerseIndex { get; }
		bool SuspendAutoIndexing { get; set; }
		bool TryFindingPackage(Guid packageID, out bool isTemplatePackage,
			ref Data.Packages.IPackage package, ref IModuleRecord packageRecord);
		bool TryFind(Guid recordID, ref IModuleRecord result);
	}
	public interface IModuleTable : RENVATRA.Data.ITable
	{
		IModule Module { get; }
	}
	public interface IServiceFormat
	{
		bool IncludeChantPointing { get; }
		bool IncludeHeadings { get; }
		bool IncludeSelahs { get; }
		bool IncludeStanzaNumbers { get; }
		bool IncludeVerseNumbers { get; }
		bool IncludeWordsOfChristInRed { get; }
		GroupFormat HymnFormat { get; }
		GroupFormat LiturgyFormat { get; }
		GroupFormat ProperFormat { get; }
		GroupFormat ReadingFormat { get; }
	}
	/// <summary>
	/// None means no pending index change for a node.
	/// </summary>
	public enum IndexCommand
	{
		/// <summary>
		/// Add a node to the index.
		/// </summary>
		Add,

		/// <summary>
		/// Remove a node from the index.
		/// </summary>
		Remove,

		/// <summary>
		/// Update a node within the index.
		/// </summary>
		Update,

		/// <summary>
		/// No command.
		/// </summary>
		None
	}
	/// <summary>
	/// Builder makes distributed modules; Editor edits a user's own module.
	/// </summary>
	public enum ModuleOpenMode
	{
		/// <summary>
		/// Creating a module for distribution.
		/// </summary>
		Builder,

		/// <summary>
		/// Editing a user's module.
		/// </summary>
		Editor,

		/// <summary>
		/// Opened only to list what it holds; recordsets load only the fields lists show.
		/// </summary>
		Empty
	}
	public enum ObjectReferenceType
	{
		PackageReference,
		RecordReference,
	}
	public enum PermissionType
	{
		None,
		Public,
		Auto,
		License,
		Individual
	}
	public enum ServiceFormatRepresentation
	{
		/// <summary>
		/// The service format should be used to create a printed bulletin.
		/// </summary>
		Bulletin,

		/// <summary>
		/// The service format should be used to create a presentation.
		/// </summary>
		Presentation
	}
	/// <summary>
	/// A type converter maps these values to and from text, so renaming members changes that text.
	/// </summary>
	[TypeConverter(typeof(SuggestionTypeTypeConverter))]
	public enum SuggestionType
	{
		HymnOfTheDay,
		OtherHymnForDay,
		OtherSuggested,
		UserSuggested
	}
	public enum UsedFormat
	{
		Unknown,
		DirectPrint,
		SaveForPrint,
		SaveForDisplay,
		Clipboard,
		Other
	}
}
