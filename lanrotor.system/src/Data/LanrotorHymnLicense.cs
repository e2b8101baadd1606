using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public sealed class LanrotorHymnLicense : ModuleIndexBase<PackageReference, Guid>
    {
        private static RecordFieldSchema[] schema = new RecordFieldSchema[]
        {
            new RecordFieldSchema("package", typeof(string), 150, false, false),
            new RecordFieldSchema("copyrights", typeof(string))
        };

        public LanrotorHymnLicense(ModuleBase module)
            : base(module, schema, "LanrotorHymnLicense", "package", "copyrights")
        {
        }

        protected override PackageReference PreLoadKey(object value)
        {
            return PackageReference.PreLoad(value as string);
        }

        protected override object PreSaveKey(PackageReference value)
        {
            return PackageReference.PreSave(value);
        }

        protected override List<Guid> PreLoadValue(object value)
        {
            string[] v = DataUtilities.PreLoadStringsForAttribute(value as string);
            List<Guid> result = new List<Guid>();
            for (int i = 0; i < v.Length; i++)
            {
                // Each stored piece must parse as a GUID; new Guid accepts the N format that
                // PreSaveValue writes.
                result.Add(new Guid(v[i]));
            }
            return result;
        }

        protected override object PreSaveValue(List<Guid> value)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < value.Count; i++)
            {
                // Example: two GUIDs save as 32 hex digits, a bar, then 32 more hex digits; an
                // empty list saves as an empty string.
                if (i > 0) result.Append("|");
                result.Append(value[i].ToString("N"));
            }
            return result.ToString();
        }
    }
}
