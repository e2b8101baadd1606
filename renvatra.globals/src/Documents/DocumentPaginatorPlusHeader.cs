/*
 * Wraps another paginator and, when a header string is set, draws it at the top right of each
 * page. In the header, {p} becomes the one-based page number and {pp} becomes the page count.
 * Paging queries and the page size pass through to the wrapped paginator.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RENVATRA.Documents
{
	public class DocumentPaginatorPlusHeader : DocumentPaginator
	{
		private DocumentPaginator paginator;

		private Typeface typeface;
		private string header;

		public DocumentPaginatorPlusHeader(DocumentPaginator paginator, Size pageSize) : this(paginator, pageSize, "") { }
		public DocumentPaginatorPlusHeader(DocumentPaginator paginator, Size pageSize, string header)
		{
			this.paginator = paginator;
			// The wrapped paginator lays out its pages at this size.
			this.paginator.PageSize = pageSize;

			this.FontSize = 10;
			this.Typeface = new Typeface("Courier New");
			this.header = header;
		}

		public double FontSize { get; set; }
		public string Header
		{
			get { return this.header; }
			set { this.header = value; }
		}

		public override bool IsPageCountValid
		{
			get { return this.paginator.IsPageCountValid; }
		}

		public override int PageCount
		{
			get { return this.paginator.PageCount; }
		}

		public override Size PageSize
		{
			get { return this.paginator.PageSize; }
			set { this.paginator.PageSize = value; }
		}

		public override IDocumentPaginatorSource Source
		{
			get { return this.paginator.Source; }
		}

		public Typeface Typeface
		{
			get { return this.typeface; }
			set { this.typeface = value; }
		}

		public override DocumentPage GetPage(int pageNumber)
		{
			DocumentPage page = paginator.GetPage(pageNumber);
			// An empty or null header returns the inner page unchanged.
			if (string.IsNullOrEmpty(this.Header))
				return page;

			ContainerVisual newPage = new ContainerVisual();

			DrawingVisual header = new DrawingVisual();

			using (DrawingContext ctx = header.RenderOpen())
			{
				// For page index 2 of 10, "Page {p} of {pp}" becomes "Page 3 of 10"; {p} does not
				// match inside {pp}.
				String outputtext = 
				 this.header.Replace("{p}", (pageNumber + 1).ToString()).Replace("{pp}", paginator.PageCount.ToString());

				FormattedText text = new FormattedText(
				 outputtext,
						System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.Typeface, FontSize, Brushes.Black);
				text.TextAlignment = TextAlignment.Right;

				// The right edge of the text sits 48 units from the page's right edge and its top
				// sits 48 units down; for an 816-wide page and 100-wide text, x is 668.
				ctx.DrawText(text, new Point(this.PageSize.Width - (48 + text.Width), 48));
			}

			ContainerVisual child = new ContainerVisual();
			child.Children.Add(page.Visual);
			newPage.Children.Add(child);
			// The header is added after the page so it is drawn on top.
			newPage.Children.Add(header);

			return new DocumentPage(newPage, this.PageSize, page.BleedBox, page.ContentBox);
		}
	}
}
