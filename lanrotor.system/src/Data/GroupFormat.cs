/*
 * Holds display settings for one group of service content: caption source, caption visibility,
 * content type, subcaption and visibility. Each setter raises a property change only when the new
 * value differs. Instances round-trip through XML: PreLoad and PreSave are the string entry
 * points, and ToAttributes and TryReadingAttribute map each field to an attribute of the same
 * name.
 */
using System;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data {
	public sealed class GroupFormat : XmlObjectBase {
		/// <summary>
		/// Only this id is written to XML; the ContentType object is looked up from it on the first
		/// read of ContentType and then cached in contentType.
		/// </summary>
		private Guid contentTypeId = ContentType.Text.id;
		private CaptionNameSource captionName = CaptionNameSource.ElementName;
		private CaptionVisibility captionVisibility = CaptionVisibility.Default;
		private bool isVisible = true;
		private string subcaption = "";
		private ContentType contentType;

		public CaptionNameSource CaptionName {
			get { return captionName; }
			set {
				if(this.captionName != value) {
					this.captionName = value;
					OnPropertyChanged("CaptionName");
				}
			}
		}
		public CaptionVisibility CaptionVisibility {
			get { return captionVisibility; }
			set {
				if(this.captionVisibility != value) {
					this.captionVisibility = value;
					OnPropertyChanged("CaptionVisibility");
				}
			}
		}
		public ContentType ContentType {
			get {
				if(contentType == null)
					contentType = Globals.FindContentType(contentTypeId);
				return contentType;
			}
			set {
				if(value == null)
					throw new ArgumentNullException();
				// The id is updated along with the object, so ToAttributes writes the new type;
				// null was refused just above.
				if(this.contentType != value) {
					this.contentType = value;
					this.contentTypeId = value.id;
					OnPropertyChanged("ContentType");
				}
			}
		}
		public string Subcaption {
			get { return subcaption; }
			set {
				if(this.subcaption != value) {
					this.subcaption = value;
					OnPropertyChanged("Subcaption");
				}
			}
		}
		public bool IsVisible {
			get { return isVisible; }
			set {
				if(this.isVisible != value) {
					this.isVisible = value;
					OnPropertyChanged("IsVisible");
				}
			}
		}

		public static GroupFormat PreLoad(string value) {
			var import = XmlObjectSerializer.ParseObject<GroupFormat>(value, null);
			// A null parse result is replaced by a default instance, so PreLoad never returns
			// null.
			if(import == null)
				import = new GroupFormat();
			return import;
		}
		public static string PreSave(GroupFormat value) {
			return XmlObjectSerializer.WriteObject(value);
		}
		protected override XmlAttributeCollection ToAttributes() {
			var array = base.ToAttributes();
			array.AddAttribute("CaptionName", captionName);
			array.AddAttribute("CaptionVisibility", captionVisibility);
			array.AddAttribute("ContentType", this.contentTypeId);
			array.AddAttribute("Subcaption", subcaption);
			array.AddAttribute("IsVisible", isVisible);
			return array;
		}
		protected override bool TryReadingAttribute(XmlAttribute attribute) {
			// Each case reports whether its parser succeeded; Subcaption is taken verbatim and
			// always accepted, and unknown names go to the base class.
			switch(attribute.Name) {
				case "CaptionName": return attribute.TryParseEnum(ref captionName);
				case "CaptionVisibility": return attribute.TryParseEnum(ref captionVisibility);
				case "ContentType": return attribute.TryParseGuid(ref contentTypeId);
				case "Subcaption": subcaption = attribute.Value; return true;
				case "IsVisible": return attribute.TryParseBoolean(ref isVisible);
			}
			return base.TryReadingAttribute(attribute);
		}
	}
}
