/*
 * Wraps a LiturgyElementPackage as document content, adding a chosen content name and a set of
 * permissions, and renders it into an XdmlPackage as a caption followed by a body. Setting
 * ContentName or Permissions, or any Changed event from the current permission collection, raises
 * the explicitly implemented XamlChanged event. Equality, hashing and ToString all defer to the
 * wrapped package. The explicit conversions move between the two types with null mapped to null.
 */
using System;
using RENVATRA;
using RENVATRA.Documents;
using LANROTOR.Data.Packages;
using RENVATRA.Xml;

namespace LANROTOR.Data {
	public sealed class LiturgyElementPackageEx : IContent {
		LiturgyElementPackage lep;
		ContentName contentName;
		private event EventHandler et;
		PermissionCollection permissions;

		public LiturgyElementPackageEx(IPackage package): this(new LiturgyElementPackage(package)) {
		}

		public LiturgyElementPackageEx(LiturgyElementPackage lep) {
			if (lep == null) {
				throw new ArgumentNullException("lep");
			}
			this.lep = lep;
			// The content name starts as the package's name for ContentType.Text, and the new
			// permission collection is hooked from the start.
			this.contentName = this.lep.GetContentName(ContentType.Text);
			this.permissions = new PermissionCollection();
			this.permissions.Changed += this.permissions_Changed;
		}

		event EventHandler RENVATRA.Controls.ILiveDocumentNode.XamlChanged {
			add {
				this.et += value;
			}
			remove {
				this.et -= value;
			}
		}

		public ContentName ContentName {
			get {
				return this.contentName;
			}
			set {
				if (this.contentName != value) {
					this.contentName = value;
					OnXamlChanged(EventArgs.Empty);
				}
			}
		}

		public IPackage Package {
			get {
				return this.lep.Package;
			}
		}

		public LiturgyElementPackage LiturgyElementPackage {
			get {
				return this.lep;
			}
		}

		public PermissionCollection Permissions {
			get {
				return this.permissions;
			}
			set {
				if (this.permissions != value) {
					// The old collection is unhooked so its later changes no longer raise
					// XamlChanged here. Null is accepted and leaves nothing hooked.
					if (this.permissions != null) {
						this.permissions.Changed -= this.permissions_Changed;
					}
					this.permissions = value;
					if (this.permissions != null) {
						this.permissions.Changed += this.permissions_Changed;
					}
					OnXamlChanged(EventArgs.Empty);
				}
			}
		}

		public RENVATRA.Documents.XdmlPackage ToXamlPackage(RENVATRA.Controls.FormattingToken token) {
			RENVATRA.Documents.XdmlPackage xamlPackage = RENVATRA.Documents.XdmlPackage.Create(true);
			xamlPackage.BeginChanges();
			this.WriteToXamlPackage(xamlPackage);
			xamlPackage.CommitChanges();
			return xamlPackage;
		}

		public RENVATRA.Documents.XdmlPackage ToXamlPackage() {
			return this.ToXamlPackage(null);
		}

		public void WriteToXamlPackage(RENVATRA.Documents.XdmlPackage xamlPackage) {
			string name = this.lep.Name;
			// The caption style may be missing, in which case the name is written without its text
			// transformations.
			RENVATRA.Documents.PrintTextStyle style = Globals.Preferences.Stylesheet.Values[RENVATRA.Documents.PrintStyleNames.Caption];
			xamlPackage.AppendXaml("<Caption>");
			xamlPackage.AppendXaml("<Paragraph>");
			// Reading packages get an extra figure holding the escaped passage text before the
			// name run.
			if (this.lep.Package is ReadingPackage) {
				var re = (ReadingPackage) this.lep.Package;
				var passage = re.Pericope.WellFormatedPassage;
				xamlPackage.AppendXaml("<Figure><Paragraph>");
				xamlPackage.AppendXaml("<Subcaption>");
				// Escape turns characters such as < and & into entities so the text cannot break
				// the surrounding XAML markup.
				xamlPackage.AppendXaml(System.Security.SecurityElement.Escape(passage));
				xamlPackage.AppendXaml("</Subcaption>");
				xamlPackage.AppendXaml("</Paragraph></Figure>");
			}
			xamlPackage.AppendXaml("<Run>");
			xamlPackage.AppendXaml(
				System.Security.SecurityElement.Escape(style == null ? name : style.ApplyTextTransformations(name))
			);
			xamlPackage.AppendXaml("</Run></Paragraph>");
			xamlPackage.AppendXaml("</Caption>");

			xamlPackage.AppendXaml("<Body>");
			Formats.FormattingProperties p = new Formats.FormattingProperties();
			p.SelectedStanzas = this.lep.SelectedStanzas;
			bool appended = xamlPackage.Append(this.Package, this.contentName, p);
			if (appended) {
				CopyrightCollection c = this.lep.GetUsedCopyrights(this.contentName);
				if (c.Count > 0) {
					xamlPackage.AppendXaml("<Paragraph><Copyright><LineBreak/>");
					xamlPackage.AppendXaml(c.ToXaml(this.lep.SelectedStanzas, this.Permissions, true));
					xamlPackage.AppendXaml("</Copyright></Paragraph>");
				}
			}
			xamlPackage.AppendXaml("<Paragraph></Paragraph>");
			xamlPackage.AppendXaml("</Body>");
		}

		public UsedContentPackageCollection GetUsedContentPackages() {
			UsedContentPackageCollection c = new UsedContentPackageCollection();
			this.lep.GetUsedContentPackages(c, this.contentName);
			return c;
		}

		public override string ToString() {
			return this.lep.ToString();
		}

		/// <summary>
		/// Two wrappers around equal packages are equal even when their content names or
		/// permissions differ.
		/// </summary>
		public override bool Equals(object obj) {
			LiturgyElementPackageEx lepx = obj as LiturgyElementPackageEx;
			if (lepx == null) {
				return false;
			}
			return this.lep.Equals(lepx.lep);
		}

		public override int GetHashCode() {
			return this.lep.GetHashCode();
		}

		public static explicit operator LiturgyElementPackage(LiturgyElementPackageEx value) {
			if (value == null) {
				return null;
			} else {
				return value.lep;
			}
		}
	
		/// <summary>
		/// Each conversion builds a new wrapper, so it starts with the Text content name and a new
		/// permission collection rather than any earlier wrapper's settings.
		/// </summary>
		public static explicit operator LiturgyElementPackageEx(LiturgyElementPackage value) {
			if (value == null) {
				return null;
			} else {
				return new LiturgyElementPackageEx(value);
			}
		}

		private void OnXamlChanged(EventArgs e) {
			if (this.et != null) {
				this.et(this, e);
			}
		}

		private void permissions_Changed(object sender, EventArgs e) {
			this.OnXamlChanged(e);
		}
	}
}
