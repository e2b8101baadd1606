namespace LANROTOR.Data.Packages {
   using RENVATRA;
   using RENVATRA.Data;
   using LANROTOR.Data.Formats;

	public class TextPackage : ContentPackageBase<TextPackage> {

      private ContentName onlyContentName;

		public TextPackage() {
         // Each package builds its own instance of this single content name, which
         // AddDefaultContentTypes registers.
         onlyContentName = new ContentName(ContentType.Text, ContentFormats.Text, "Text");
		}

		public static TextPackage Create(string name, string xaml) {
         TextPackage package = TextPackage.Create();
         package.Name = name;
         package.Xaml = xaml;
			return package;
		}

      public override bool AllowsChangingContentNames {
         get { return false; }
      }

      public override bool AllowsEditingAuthors {
         get { return false; }
      }

      public override bool AllowsEditingCopyrights {
         get { return false; }
      }

      public string Xaml {
         // The XAML passes through DataUtilities.PreLoadString on read and PreSaveString on write.
         get { return DataUtilities.PreLoadString(GetContent(onlyContentName)); }
         set { SetContent(onlyContentName, DataUtilities.PreSaveString(value)); }
      }

      protected override void AddDefaultContentTypes() {
			base.AddDefaultContentTypes();
			AddContent(onlyContentName);
		}
	}
}
