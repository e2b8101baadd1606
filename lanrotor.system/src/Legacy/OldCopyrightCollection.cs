using System;
using System.Linq;

using LANROTOR.Data;
using LANROTOR.Data.Packages;
using RENVATRA.Data;

namespace LANROTOR.Legacy {
	public sealed class OldCopyrightCollection : OldCreditBaseCollection<OldCopyright> {
		public OldCopyrightCollection()
			: base() {
		}

		public OldCopyrightCollection(IContentPackage package)
			: base(package) {
		}

		public void Merge (OldCopyrightCollection value) {
			bool b;
			OldCopyright a, credit;
			Stanza stanza;
			SelectedStanzaCollection stanzas, creditStanzas;
			
			// Each incoming credit updates every existing entry with the same holder ID and
			// origin, and is added itself only when none match.
			for(int i = 0; i < value.Count; i++) {
				credit = value[i];
				b = true;
				for(int j = 0; j < this.Count; j++) {
					a = this[j];
					if (a.copyrightHolderID.Equals(credit.copyrightHolderID) && a.Origin.Equals(credit.Origin)) {
						// The types are OR-ed together, so Tune (0x2) merged with Setting (0x4)
						// gives Music (0x6).
						a.Type |= credit.Type;
						stanzas = a.SelectedStanzas;
						creditStanzas = credit.SelectedStanzas;
						for(int k = 0; k < creditStanzas.Count; k++) {
							stanza = creditStanzas[k];
							if (!stanzas.Contains(stanza))
								stanzas.Add(stanza);
						}
						b = false;
					}
				}
				if (b)
					this.Add(credit);
			}
		}

		public static new OldCopyrightCollection PreLoad(string bytes) {
			OldCopyrightCollection result = XmlObjectSerializer.ParseObject<OldCopyrightCollection>(bytes, null);
			
			// A failed or empty parse yields an empty collection, never null.
			if (result == null)
				return new OldCopyrightCollection();
			
			return result;
		}

		public static new string PreSave(OldCopyrightCollection authors) {
			return XmlObjectSerializer.WriteObject(authors);
		}
	}
}
