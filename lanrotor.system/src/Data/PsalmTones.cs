/*
 * Psalm tone recordset whose field list is name alone for an Empty-mode module and position then
 * name otherwise; PsalmTone.Empty is its single default.
 */
using RENVATRA.Data;

namespace LANROTOR.Data {
	public sealed class PsalmTones : ModuleRecordsetBase<PsalmTone, PsalmTones> {
		public PsalmTones(ModuleBase module) : base(module, module.OpenMode == ModuleOpenMode.Empty ? new string[] { "name" } : new string[] { "position", "name" }) {
			Name = "Psalm Tones";
		}
		protected override PsalmTone[] GetDefaults() {
			return new[] { PsalmTone.Empty };
		}
	}
}
