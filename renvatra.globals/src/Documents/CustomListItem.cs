using System.Windows;
using System.Windows.Documents;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A list item of the program's documents: a marker (a bullet here, a speaker in
	/// Responsorial) beside its content blocks. Blocks holds the content; VisualBlocks holds what
	/// is shown, built from the marker and the content according to RenderMode: a two-column
	/// table (marker cell, content cell) or a marker paragraph with the content indented below
	/// it. Like SmallCaps, the layout is built once the item is loaded, or at once by
	/// ForceOnLoadInitialization; Destroying stops any further rebuild.
	/// </summary>
	public class CustomListItem : Section
	{
		/// <summary>
		/// Width of the marker column, and the content's indent, in device-independent pixels.
		/// </summary>
		protected const double MarkerWidth = 48.0;

		public static readonly DependencyProperty RenderModeProperty = DependencyProperty.Register(
			"RenderMode", typeof(ResponsorialRenderMode), typeof(CustomListItem),
			new FrameworkPropertyMetadata(ResponsorialRenderMode.Tables, OnLayoutPropertyChanged));

		private readonly Section content = new Section();
		private bool isLoaded;
		public bool Destroying = false;

		public CustomListItem()
			: this(false)
		{
		}

		/// <param name="renderNow">True builds the layout at once; false waits for Loaded or
		/// ForceOnLoadInitialization.</param>
		public CustomListItem(bool renderNow)
		{
			Loaded += CustomListItem_Loaded;
			if (renderNow)
				ForceOnLoadInitialization();
		}

		/// <summary>
		/// The content blocks of the item.
		/// </summary>
		public new BlockCollection Blocks
		{
			get { return content.Blocks; }
		}

		/// <summary>
		/// The blocks shown for the item: the marker and the content, laid out by RenderMode.
		/// </summary>
		public BlockCollection VisualBlocks
		{
			get { return base.Blocks; }
		}

		public ResponsorialRenderMode RenderMode
		{
			get { return (ResponsorialRenderMode)GetValue(RenderModeProperty); }
			set { SetValue(RenderModeProperty, value); }
		}

		/// <summary>
		/// Builds the layout now, as the Loaded event would.
		/// </summary>
		public void ForceOnLoadInitialization()
		{
			isLoaded = true;
			Render();
		}

		/// <summary>
		/// Lays the item out again once its font or colour were changed from outside, so the
		/// marker and content take the new values.
		/// </summary>
		public void Rerender()
		{
			if (isLoaded)
				Render();
		}

		/// <summary>
		/// What stands beside the content.
		/// </summary>
		protected virtual Inline CreateMarker()
		{
			return new Run("\u2022");
		}

		protected static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CustomListItem item = (CustomListItem)d;
			if (item.isLoaded)
				item.Render();
		}

		private void CustomListItem_Loaded(object sender, RoutedEventArgs e)
		{
			if (!isLoaded)
				ForceOnLoadInitialization();
		}

		private void Render()
		{
			if (Destroying)
				return;

			// The content is taken out of the old layout first, since a block has one parent.
			TableCell oldCell = content.Parent as TableCell;
			if (oldCell != null)
				oldCell.Blocks.Remove(content);
			else if (content.Parent == this)
				base.Blocks.Remove(content);
			base.Blocks.Clear();

			if (RenderMode == ResponsorialRenderMode.Indentation || RenderMode == ResponsorialRenderMode.Text)
			{
				base.Blocks.Add(new Paragraph(CreateMarker()));
				content.Margin = new Thickness(RenderMode == ResponsorialRenderMode.Text ? 0 : MarkerWidth, 0, 0, 0);
				base.Blocks.Add(content);
			}
			else
			{
				content.ClearValue(Block.MarginProperty);
				Table table = new Table();
				table.Columns.Add(new TableColumn() { Width = new GridLength(MarkerWidth) });
				table.Columns.Add(new TableColumn());
				TableRow row = new TableRow();
				row.Cells.Add(new TableCell(new Paragraph(CreateMarker())));
				TableCell contentCell = new TableCell();
				contentCell.Blocks.Add(content);
				row.Cells.Add(contentCell);
				TableRowGroup group = new TableRowGroup();
				group.Rows.Add(row);
				table.RowGroups.Add(group);
				base.Blocks.Add(table);
			}
		}
	}
}
