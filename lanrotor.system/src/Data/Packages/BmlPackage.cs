using System.Windows.Markup;
using RENVATRA.Data;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Packages;
using System.Windows;

namespace LANROTOR.Data.Packages
{
    public class BmlPackage : ContentPackageBase<BmlPackage>
    {
        ContentName onlyContentName;

        public BmlPackage()
            : base()
        {
            onlyContentName = new ContentName(ContentType.Text, ContentFormats.Bml, "Text");
        }

        public static BmlPackage Create(string name, string xaml)
        {
            // Create() builds the package through the base class; the name and text are set
            // afterwards.
            BmlPackage package = Create();
            package.Name = name;
            package.Bml = xaml;
            return package;
        }

        public override bool AllowsChangingContentNames
        {
            get { return false; }
        }

        public override bool AllowsEditingAuthors
        {
            get { return false; }
        }

        public override bool AllowsEditingCopyrights
        {
            get { return false; }
        }

        public string Bml
        {
            // The text is stored after passing through DataUtilities.PreSaveString and is passed
            // through PreLoadString again on every read.
            get { return DataUtilities.PreLoadString(GetContent(onlyContentName)); }
            set { SetContent(onlyContentName, DataUtilities.PreSaveString(value)); }
        }

        protected override void AddDefaultContentTypes()
        {
            base.AddDefaultContentTypes();
            AddContent(onlyContentName);
        }
    }
}
