/*
 * Holds the stanzas chosen from a StanzaCollection, which is kept by reference as AllStanzas. It
 * formats the selection as compact number ranges and compares selections ignoring order. It saves
 * and loads a selection as a list of Guids in the 32-digit "N" form. Every collection change is
 * also reported as a RecordFieldChanged event, under the field name given through SetFieldName.
 */
using System;

using RENVATRA;
using RENVATRA.Data;
using static RENVATRA.AppUtilities;



namespace LANROTOR.Data
{
    public sealed class SelectedStanzaCollection : AssimilatingCollection<Stanza>, INotifyRecordFieldChanged
    {
        StanzaCollection originalStanzas;

        public SelectedStanzaCollection(StanzaCollection stanzas)
        {
            this.originalStanzas = stanzas;
        }

        public StanzaCollection AllStanzas
        {
            get { return originalStanzas; }
        }

        public bool AllStanzasSelected
        {
            // Only counts are compared; which stanzas are selected is not checked.
            get { return this.Count >= originalStanzas.Count; }
        }

        public override string ToString()
        {
            return ToString(null);
        }

        public string ToString(SelectedStanzaCollection selectedStanzas)
        {
            // Returns an empty string when this selection equals the given one.
            if (selectedStanzas != null && CollectionUtilities.CompareCollections(this, selectedStanzas))
                return "";

            string output = "";
            string sep = "";
            // last is the start of the current run and end is its latest number. A value of 0
            // means the current stanza has no numeric number, so no run is open.
            int last = 0, end = 0, cardinal;
            foreach (Stanza stanza in this)
            {
                // A non-numeric number counts as 0. It is printed as written and never joins a
                // range.
                cardinal = stanza.Number.IsNumber() ? int.Parse(stanza.Number) : 0;
                if (last > 0)
                {
                    // A consecutive number extends the run. With numbers "1","2","3","5": "1" is
                    // written, the run extends to 3, then at 5 "–3" and ", 5" are added, giving
                    // "1–3, 5".
                    if (cardinal == end + 1)
                    {
                        end = cardinal;
                        continue;
                    }
                    else
                    {
                        if (last != end)
                            output += '\u2013' + end.ToString();
                    }
                }
                last = end = cardinal;
                // The printed text is stanza.Number, while the range end uses the parsed integer.
                // Output follows the collection order, not number order.
                output += sep + stanza.Number;
                sep = ", ";
            }
            // Closes a run that is still open after the last stanza.
            if (last > 0 && last != end)
                output += '\u2013' + end.ToString();
            return output;
        }

        public bool Equals(SelectedStanzaCollection stanzas)
        {
            if (stanzas == null) return false;
            if (this.Count != stanzas.Count) return false;
            // Order is ignored: with equal counts, each stanza here only has to be contained in
            // the other collection.
            for (int i = 0; i < this.Count; i++)
                if (!stanzas.Contains(this[i])) return false;
            return true;
        }

        public Stanza Find(Guid id)
        {
            Stanza q;
            for (int i = 0; i < Count; i++)
            {
                q = this[i];
                if (q.Id.Equals(id)) return q;
            }
            return null;
        }

        public bool Contains(Guid id)
        {
            return Find(id) != null;
        }

        public static SelectedStanzaCollection PreLoad(
            StanzaCollection stanzas, string value)
        {
            SelectedStanzaCollection chosenStanzas = new SelectedStanzaCollection(stanzas);
            Guid q;
            Stanza stanza;
            foreach (string guid in DataUtilities.PreLoadStringsForAttribute(value))
            {
                // Only 32-character strings, the "N" format that PreSave writes, are parsed; any
                // other string is logged and skipped.
                if (guid.Length == 32)
                {
                    q = new Guid(guid);
                    // The Guid must resolve within the given stanzas; an unknown one is logged and
                    // dropped.
                    stanza = stanzas.Find(q);
                    if (stanza == null)
                    {
                        AppLog.WriteLine("SelectedStanzaCollection.PreLoadSelectedStanzas: \"" +
                            guid + "\" was not the Guid of a stanza in the given collection.");
                    }
                    else chosenStanzas.Add(stanza);
                }
                else AppLog.WriteLine("SelectedStanzaCollection.PreLoadSelectedStanzas: \"" +
                    guid + "\" is not recognizable as a Guid.");
            }
            return chosenStanzas;
        }

        public static string PreSave(SelectedStanzaCollection value)
        {
            // Null and empty selections both save as an empty string.
            if (IsNullOrEmpty(value)) return "";
            string[] guids = new string[value.Count];
            for (int i = 0; i < value.Count; i++)
                guids[i] = value[i].Id.ToString("N");
            return DataUtilities.PreSaveStringsForAttribute(guids);
        }

        public static bool IsNullOrEmpty(SelectedStanzaCollection value)
        {
            return value == null || value.Count == 0;
        }

        public SelectedStanzaCollection Clone()
        {
            // Shallow copy: the clone shares the same AllStanzas and the same Stanza objects.
            SelectedStanzaCollection output = new SelectedStanzaCollection(originalStanzas);
            for (int i = 0; i < this.Count; i++)
                output.Add(this[i]);
            return output;
        }

        public Stanza GetRefrain()
        {
            Stanza s;
            for (int i = 0; i < Count; i++)
            {
                s = this[i];
                // Returns the first refrain in selection order, or null if none is selected.
                if (s.IsRefrain) return s;
            }
            return null;
        }

        /// <summary>
        /// Shared by the private _changed event and the interface event, so both add to one
        /// delegate list.
        /// </summary>
        RecordFieldChangedEventHandler recordFieldChanged;
        event RecordFieldChangedEventHandler _changed
        {
            add { recordFieldChanged += value; }
            remove { recordFieldChanged -= value; }
        }

        /// <summary>
        /// Stays empty until SetFieldName is called.
        /// </summary>
        string fieldName = "";

        protected override void OnCollectionChanged(CollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // Raised after the base notification, once for each collection change.
            if (recordFieldChanged != null) recordFieldChanged(this, new RecordFieldChangedEventArgs(fieldName));
        }

        #region INotifyRecordFieldChanged Members

        void INotifyRecordFieldChanged.SetFieldName(string field)
        {
            fieldName = field;
        }

        event RecordFieldChangedEventHandler INotifyRecordFieldChanged.RecordFieldChanged
        {
            add { recordFieldChanged += value; }
            remove { recordFieldChanged -= value; }
        }

        #endregion INotifyRecordFieldChanged Members
    }
}
