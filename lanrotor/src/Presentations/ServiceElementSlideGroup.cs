using System;
using System.IO;
using System.Windows.Documents;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.IO;
using LANROTOR.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;

namespace LANROTOR.Presentations
{
	public sealed class ServiceElementSlideGroup : SlideGroup
	{
		private ServiceElement		serviceElement;

		/// <summary>
		/// Takes the slide settings from the element's owner.
		/// </summary>
		public ServiceElementSlideGroup(ServiceElement element) : this(element, element.Owner.Settings.SlideSettings) { }

		public ServiceElementSlideGroup(ServiceElement element, SlideSettings slideSettings)
		: base(new ServiceElementXamlProviderProxy(element), GetSlideCaptionStyle(element), element.SlideTextStylesheet, slideSettings)
		{
			this.serviceElement = element;
			this.CacheElementProperties();
		}

		public ServiceElement ServiceElement
		{
			get { return this.serviceElement; }
		}

		public SlideTemplate SlideTemplate
		{
			get { return this.serviceElement.GetSlideTemplate(); }
		}

		private void CacheElementProperties()
		{
			this.BeginInit();
			this.SlideCaptionStyle = GetSlideCaptionStyle(this.serviceElement);
			this.Caption = this.serviceElement.GetCaption(false);
			this.Copyright = this.serviceElement.HasCopyrightInfo ? this.serviceElement.GetCopyrightXaml() : null;
			this.EndInit();
		}

		private static SlideCaptionStyle GetSlideCaptionStyle(ServiceElement serviceElement)
		{
			SlideCaptionStyle captionStyle = serviceElement.GetSlideCaptionStyle();
			// Headings and rites get the huge centred style, rubrics the right-aligned one and
			// captions the large centred one; any other type keeps the style the element reports.
			if (serviceElement.Type.Equals(LiturgyElementTypes.Heading) || serviceElement.Type.Equals(LiturgyElementTypes.Rite)) captionStyle = SlideCaptionStyle.CenteredHuge;
			else if (serviceElement.Type.Equals(LiturgyElementTypes.Rubric)) captionStyle = SlideCaptionStyle.Right;
			else if (serviceElement.Type.Equals(LiturgyElementTypes.Caption)) captionStyle = SlideCaptionStyle.CenteredLarge;
			return captionStyle;
		}

		protected override Slide Append(SlideLayout layout, TextRange captionRange)
		{
			Slide slide = base.Append(layout, captionRange);
			slide.IsContentCopyrighted = this.serviceElement.IsCopyrighted();
			return slide;
		}

		protected override void OnXamlSourceChanged(EventArgs e)
		{
			// The outer BeginInit/EndInit pair wraps both the stylesheet change and the nested
			// pair in CacheElementProperties.
			this.BeginInit();
			this.SlideTextStylesheet = this.serviceElement.SlideTextStylesheet;
			this.CacheElementProperties();
			this.EndInit();
			// The base class runs last, so it sees the refreshed stylesheet and caption.
			base.OnXamlSourceChanged(e);
		}

		/// <summary>
		/// Adapts the element to the two interfaces the base group reads; XamlChanged subscriptions
		/// go directly to the element.
		/// </summary>
		public class ServiceElementXamlProviderProxy: ILiveDocumentNode, IXamlProvider
		{
			private ServiceElement element;

			public ServiceElementXamlProviderProxy(ServiceElement element) {
				this.element = element;
			}
			event EventHandler ILiveDocumentNode.XamlChanged {
				add { ((ILiveDocumentNode) this.element).XamlChanged += value; }
				remove { ((ILiveDocumentNode) this.element).XamlChanged -= value; }
			}

			XdmlPackage IXamlProvider.ToXamlPackage() {
				// The package is filled between BeginChanges and CommitChanges.
				XdmlPackage package = XdmlPackage.Create();
				package.BeginChanges();
				SlideTextStyle body = (SlideTextStyle) (object) this.element.SlideTextStylesheet["Body"];
				package.ForegroundColor = body == null ? Colors.Black : body.Color;
				this.element.WriteContentToXamlPackage(package);
				package.CommitChanges();
				return package;
			}

			XdmlPackage ILiveDocumentNode.ToXamlPackage(FormattingToken token) {
				// The formatting token is ignored, so both interfaces produce the same package.
				return ((IXamlProvider) this).ToXamlPackage();
			}

			public override string ToString() {
				return this.element.ToString();
			}
		}
	}
}
