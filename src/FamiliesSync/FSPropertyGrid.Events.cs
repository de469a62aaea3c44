using System;
using System.Drawing;
using System.Windows.Forms;
using VisualHint.SmartPropertyGrid;

namespace FamiliesSync
{
	/// <summary>
	/// Handlers and layout helpers of the grid.
	/// </summary>
	public partial class FSPropertyGrid
	{
		/// <summary>
		/// Room left of the labels, where the grid draws its margin.
		/// </summary>
		const int LabelIndent = 20;

		/// <summary>
		/// The in-place control writes in the grid's font, as the rows do.
		/// </summary>
		private void FSPropertyGrid_InPlaceCtrlCreated(object sender, InPlaceCtrlCreatedEventArgs e)
		{
			e.InPlaceCtrl.Font = this.Font;
		}

		/// <summary>
		/// Gives the label column the width of the longest label, leaving at least 100 pixels to
		/// the values.
		/// </summary>
		private void AdjustLabelColumn()
		{
			int labelSize = 0;
			for (PropertyEnumerator prop = this.FirstProperty; prop != prop.RightBound; prop.MoveNext())
				labelSize = Math.Max(labelSize, TextRenderer.MeasureText(prop.Property.DisplayName, this.Font).Width);
			int width = this.ClientSize.Width;
			if (width > 0)
				this.LabelColumnWidthRatio = Math.Min(labelSize + LabelIndent, Math.Max(width - 100, 0)) / (double) width;
		}

		/// <summary>
		/// Sizes the comments area to the longest description at the current width, below a title
		/// line; with growOnly it only ever grows.
		/// </summary>
		private void AdjustComments(bool growOnly)
		{
			int height = 0;
			Size proposed = new Size(Math.Max(this.ClientSize.Width - 8, 1), 0);
			for (PropertyEnumerator prop = this.FirstProperty; prop != prop.RightBound; prop.MoveNext())
				height = Math.Max(height, TextRenderer.MeasureText(prop.Property.Comments ?? "", this.Font, proposed, TextFormatFlags.WordBreak).Height);
			height += 2 * this.Font.Height + 8;
			if (!growOnly || height > this.CommentsHeight)
				this.CommentsHeight = height;
		}
	}
}
