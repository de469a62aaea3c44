using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Skybound.VisualTips;
using Skybound.VisualTips.Rendering;
using VisualHint.SmartPropertyGrid;
using VisualHint.SmartPropertyGrid.Editors;
using PropertyGrid = VisualHint.SmartPropertyGrid.PropertyGrid;

namespace FamiliesSync
{
	/// <summary>
	/// Property grid with a custom look and validation error tips.
	/// </summary>
	public partial class FSPropertyGrid : VisualHint.SmartPropertyGrid.PropertyGrid
	{
		const int WM_KEYDOWN = 0x100;

		/// <summary>
		/// Holds designer components; it is disposed only when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private VisualTipProvider _helpVtp = new VisualTipProvider();
		private VisualTip _helpVisualTip = new VisualTip();
		private VisualTipProvider _errorVtp = new VisualTipProvider();
		private VisualTip _errorVisualTip = new VisualTip();

		public FSPropertyGrid()
		{
			InitializeComponent();

			this.CommentsBackColor = Color.FromKnownColor(KnownColor.Info);
			this.CommentsHeight = 80;
			this.CommentsVisibility = true;
			this.ReadOnlyForeColor = System.Drawing.Color.SteelBlue;
			this.ReadOnlyVisual = VisualHint.SmartPropertyGrid.PropertyGrid.ReadOnlyVisuals.ValueForeColor;
			this.NavigationKeyMode = PropertyGrid.NavigationKeyModes.SpecialKeys;
			this.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ToolTipsOnLabels | VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ToolTipsOnValues;
			// help tip
			VisualTipOfficeRenderer renderer = new VisualTipOfficeRenderer();
			renderer.Preset = VisualTipOfficePreset.DeepBlue;
			renderer.BackgroundEffect = VisualTipOfficeBackgroundEffect.Gleam;
			_helpVtp.Renderer = renderer;
			_helpVtp.DisplayMode = VisualTipDisplayMode.Single;
			// error tip
			_errorVisualTip.Image = global::Families.Properties.Resources.Warning;
			// The error tip gets its own renderer, so its style never changes the help tip.
			renderer = new VisualTipOfficeRenderer();
			renderer.Preset = VisualTipOfficePreset.Brown;
			renderer.BackgroundEffect = VisualTipOfficeBackgroundEffect.None;
			_errorVtp.Renderer = renderer;
			// Several error tips may share one location, unlike the help tip, which shows one at a
			// time.
			_errorVtp.DisplayMode = VisualTipDisplayMode.MultipleSameLocation;
		}

		/// <summary>
		/// Chains to the default constructor, so tips and styling are set up before the control
		/// joins the container.
		/// </summary>
		public FSPropertyGrid(IContainer container) : this()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
		}

		/// <summary>
		/// When the SelectedObject changes...
		/// </summary>
		protected override void OnSelectedObjectChanged(SelectedObjectChangedEventArgs e)
		{
			base.OnSelectedObjectChanged (e);
			if (SelectedObject != null)
			{
				// Adjust the  column width to fit the label text
				AdjustLabelColumn();
			}
		}

		/// <summary>
		/// Adjust label column when grid is resized
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			AdjustLabelColumn();
		}

		/// <summary>
		/// Detect newly showed sub-properties to adjust the label column
		/// </summary>
		protected override void OnPropertyExpanded(PropertyExpandedEventArgs e)
		{
			base.OnPropertyExpanded (e);
			if (SelectedObject != null)
			{
				// Adjust the  column width to fit the label text
				AdjustLabelColumn();
			}
		}

		/// <summary>
		/// When a property is created
		/// </summary>
		protected override void OnPropertyCreated(PropertyCreatedEventArgs e)
		{
			// Customize the label cells
			e.PropertyEnum.Property.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
			// Customize the value cells
			if (e.PropertyEnum.Property.Value != null) 
				e.PropertyEnum.Property.Value.BackColor = Color.FromKnownColor(KnownColor.Window);
			// The colours are set before the base call, so handlers of the base event already see
			// them.
			base.OnPropertyCreated (e);
		}

		/// <summary>
		/// this event occurs after a property is selected : user can update
		/// comments headerr etc..
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnPropertySelected(PropertySelectedEventArgs e)
		{
			base.OnPropertySelected (e);
			// Any failure while adjusting the comments area is ignored, so selection itself never
			// fails.
			try
			{
				AdjustComments(true);
			} 
			catch 
			{
			}
		}

		/// <summary>
		/// Adjust the label column when a property is changed : label for objects changes depending on
		/// the ToString method.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged (e);
			// Adjust the  column width to fit the label text
			AdjustLabelColumn();
		}


		/// <summary>
		/// OnValueValidation : error tooltip
		/// </summary>
		protected override void OnValueValidation(ValueValidationEventArgs e)
		{
			// Shows a tip only when the result carries a control or property error bit, the grid
			// is set to keep the error UI state, and no error tip is already showing, so repeated
			// validation of the same bad value does not stack balloons.
			if (((e.ValueValidationResult & (PropertyValue.ValueValidationResult.ErrorFromControl | PropertyValue.ValueValidationResult.ErrorFromProperty)) != 0)
				&& (ValueNotValidBehaviorMode == ValueNotValidBehaviorModes.ErrorUIState) && (!(_errorVtp.IsTipDisplayed)))
			{
				string message = e.Message;
				// Only an exact FormatError result replaces the message; a result that combines
				// FormatError with other bits keeps the message from the event.
				if (e.ValueValidationResult == PropertyValue.ValueValidationResult.FormatError )
					message = "InvalidFormat";

				// get error dialog
				Control tipControl = (InPlaceControl as IInPlaceControl)?.TextBox; // Useful for ToggleEditor
				if (tipControl == null)
					tipControl = InPlaceControl;

				if (tipControl != null)
				{
					// prepare the error message
					_errorVisualTip.Text = message;
					// Builds a regular-style copy of the tip font once, so the error text is never
					// shown bold or italic.
					if (_errorVisualTip.Font.Style != FontStyle.Regular)
						_errorVisualTip.Font = new Font(_errorVisualTip.Font, FontStyle.Regular);
					_errorVisualTip.Title = e.PropertyEnum.Property.DisplayName;
					// relates the property to the tip
					_errorVtp.SetVisualTip(e.PropertyEnum, _errorVisualTip);

					// The bounds come from the in-place control's client rectangle but are mapped
					// to screen coordinates through the chosen control.
					Rectangle controlBounds = tipControl.RectangleToScreen(InPlaceControl.ClientRectangle);
					_errorVtp.ShowTip(_errorVisualTip, controlBounds, tipControl, VisualTipDisplayOptions.DisplayArrow | VisualTipDisplayOptions.Show | VisualTipDisplayOptions.Animate | VisualTipDisplayOptions.DisplayArrowNE | VisualTipDisplayOptions.DisplayArrowSE);
				}
			}
			base.OnValueValidation (e);
		}

		/// <summary>
		/// OnInPlaceCtrlVisible
		/// </summary>
		protected override void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
		{
			PropInPlaceUpDown upDown = e.InPlaceCtrl as PropInPlaceUpDown;
			if (upDown != null)
			{
				// avoid crash when move mouse over the numeric up-down
				upDown.RealtimeChange = false;
			}
			base.OnInPlaceCtrlVisible(e);
		}

		protected override bool ProcessCmdKey(ref Message m, Keys keys)
		{
			return base.ProcessCmdKey(ref m, keys);
		}

		/// <summary>
		/// Size the control according to its contents (vertical size is handle by DOCK property and
		/// the Comments visibility property).
		/// </summary>
		public void AutoSize()
		{
			int labelSize = 0;
			int valueSize = 0;

			// gets the sizes of label and value columns
			VisualHint.SmartPropertyGrid.PropertyEnumerator prop = this.FirstProperty;
			// The walk runs from the first property up to its right bound, so an empty grid leaves
			// both widths at zero.
			while (prop != prop.RightBound)
			{
				Size textSize = TextRenderer.MeasureText(prop.Property.DisplayName, this.Font);
				if (textSize.Width > labelSize)
					labelSize = textSize.Width;
				if (prop.Property.Value != null)
				{
					textSize = TextRenderer.MeasureText(prop.Property.Value.DisplayString, this.Font);
					if (textSize.Width > valueSize)
						valueSize = textSize.Width;
				}
				prop.MoveNext();
			}
			// The value column gets at least 100 pixels, so short or missing values still leave
			// room to edit.
			if (valueSize < 100)
				valueSize = 100;
			// The extra 4 pixels go to the control border. For example, labels 60 wide and values
			// 140 wide give a width of 204 and a ratio of 60/200 = 0.3.
			this.Width = labelSize +  valueSize + 4;
			// The sum is never zero here, because valueSize is at least 100.
			this.LabelColumnWidthRatio = ((double) labelSize) / ((double) (labelSize + valueSize));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize) (this)).BeginInit();
			this.SuspendLayout();
			this.CommentsHeight = 80;
			this.CommentsVisibility = true;
			this.ReadOnlyVisual = VisualHint.SmartPropertyGrid.PropertyGrid.ReadOnlyVisuals.ValueForeColor;
			this.TabKeyNavigationMode = VisualHint.SmartPropertyGrid.PropertyGrid.TabKeyNavigationModes.AdvancedMode;
			this.InPlaceCtrlCreated += new VisualHint.SmartPropertyGrid.PropertyGrid.InPlaceCtrlCreatedEventHandler(this.FSPropertyGrid_InPlaceCtrlCreated);
			((System.ComponentModel.ISupportInitialize) (this)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
