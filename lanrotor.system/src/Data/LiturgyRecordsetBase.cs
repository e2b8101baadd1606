/*
 * Recordset base for liturgy records. It only adds element, collection and module type parameters
 * as constraints, and passes the module and initial fields straight to ModuleRecordsetBase.
 */
namespace LANROTOR.Data
{
	public abstract class LiturgyRecordsetBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT>
		: ModuleRecordsetBase<RecordT, RecordsetT>
		where ElementT : LiturgyElementBase<CollectionT, ElementT>, new()
		where RecordT : ModuleRecordBase<RecordT, RecordsetT>, new()
		where RecordsetT : ModuleRecordsetBase<RecordT, RecordsetT>
		where CollectionT : LiturgyElementCollectionBase<CollectionT, ElementT>, new()
		where ModuleT : ModuleBase
	{
		protected LiturgyRecordsetBase(ModuleT module, string[] fieldsOnInit)
			:base(module, fieldsOnInit)
		{
		}
	}
}
