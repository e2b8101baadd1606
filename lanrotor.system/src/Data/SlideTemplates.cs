/*
 * Recordset of slide templates with a name field list, seeded with the Empty, Basic and Iron
 * templates.
 */
using RENVATRA.Data;

namespace LANROTOR.Data {
	public sealed class SlideTemplates : ModuleRecordsetBase<SlideTemplate, SlideTemplates> {
		public SlideTemplates(UserModule user) : base(user, new string[] { "name" }) {
			Name = "Slide Templates";
		}
		protected override SlideTemplate[] GetDefaults() {
			return new[] { SlideTemplate.Empty, SlideTemplate.Basic, SlideTemplate.Iron };
		}
	}
}
