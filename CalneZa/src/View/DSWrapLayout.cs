/*
 * Places the visible children left to right in rows that wrap when the next child would pass the
 * available width. Arrange does the work for both passes: OnMeasure calls it without a callback to
 * get the size used, and LayoutChildren calls it with a callback that moves each bound by the
 * layout's origin. Changing either spacing invalidates the layout.
 */
using System;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// Places its children left to right and starts a new row when the next child does not fit.
	/// </summary>
	public class DSWrapLayout : Layout<Xamarin.Forms.View>
	{
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(
			nameof(RowSpacing), typeof(double), typeof(DSWrapLayout), 0.0, propertyChanged: (b, o, n) => ((DSWrapLayout)b).InvalidateLayout());

		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(
			nameof(ColumnSpacing), typeof(double), typeof(DSWrapLayout), 0.0, propertyChanged: (b, o, n) => ((DSWrapLayout)b).InvalidateLayout());

		public double RowSpacing
		{
			get { return (double)GetValue(RowSpacingProperty); }
			set { SetValue(RowSpacingProperty, value); }
		}

		public double ColumnSpacing
		{
			get { return (double)GetValue(ColumnSpacingProperty); }
			set { SetValue(ColumnSpacingProperty, value); }
		}

		/// <summary>
		/// Walks the children as they would be placed and reports each one's bounds; answers the
		/// total size used.
		/// </summary>
		private Size Arrange(double width, Action<Xamarin.Forms.View, Rectangle> place)
		{
			double x = 0, y = 0, rowHeight = 0, usedWidth = 0;
			foreach (var child in Children)
			{
				if (!child.IsVisible)
					continue;
				var size = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
				// The x > 0 test gives a child wider than the whole width a row of its own instead
				// of an empty row before it. Example: with width 100, no spacing and children 60
				// and 50 wide, the second would end at 110, so it wraps to x 0.
				if (x > 0 && x + size.Width > width)
				{
					x = 0;
					y += rowHeight + RowSpacing;
					rowHeight = 0;
				}
				place?.Invoke(child, new Rectangle(x, y, size.Width, size.Height));
				// Taken before the column spacing is added, so the used width never counts
				// trailing spacing.
				usedWidth = Math.Max(usedWidth, x + size.Width);
				x += size.Width + ColumnSpacing;
				rowHeight = Math.Max(rowHeight, size.Height);
			}
			// The last row adds its height with no spacing below it; with no visible child the
			// size is 0 by 0.
			return new Size(usedWidth, y + rowHeight);
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var size = Arrange(widthConstraint, null);
			return new SizeRequest(size);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			Arrange(width, (child, bounds) => LayoutChildIntoBoundingRegion(child, new Rectangle(bounds.X + x, bounds.Y + y, bounds.Width, bounds.Height)));
		}
	}
}
