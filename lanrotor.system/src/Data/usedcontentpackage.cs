using System.Collections.Generic;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    public class UsedContentPackage
    {
        public IContentPackage Package { get; set; }
        public ContentName ContentName { get; set; }
        public SelectedStanzaCollection SelectedStanzas { get; set; }
        public IList<Copyright> UsedCopyrights { get; set; }

        public override string ToString()
        {
            return Package.ToString();
        }
    }
}
