// Stand-in for VisualHint.SmartPropertyGrid.PropertyGrid (a commercial property grid that no package
// registry serves), with the members FSPropertyGrid uses. It hands the drawing and editing of the
// rows to the framework's System.Windows.Forms.PropertyGrid, which it hosts, and keeps a comments
// area of its own below it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VisualHint.SmartPropertyGrid.Editors;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>
    /// Shows the browsable properties of SelectedObject under their SortedCategory, in SortedProperty
    /// order, and lets the user change them. A new value that a PropertyValidator refuses is not
    /// stored; OnValueValidation reports it.
    /// </summary>
    public class PropertyGrid : UserControl, ISupportInitialize
    {
        public enum ReadOnlyVisuals
        {
            ValueForeColor
        }

        public enum NavigationKeyModes
        {
            SpecialKeys
        }

        [Flags]
        public enum ToolTipModes
        {
            ToolTipsOnLabels = 1,
            ToolTipsOnValues = 2
        }

        public enum TabKeyNavigationModes
        {
            AdvancedMode
        }

        /// <summary>
        /// ErrorUIState: a refused value leaves the property as it was, and the grid reports it.
        /// </summary>
        public enum ValueNotValidBehaviorModes
        {
            ErrorUIState
        }

        public delegate void InPlaceCtrlCreatedEventHandler(object sender, InPlaceCtrlCreatedEventArgs e);

        /// <summary>
        /// Raised after a new value of a property is stored.
        /// </summary>
        public class PropertyChangedEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The hosted grid, which edits the values in place in its text box.
        /// </summary>
        private class HostedGrid : System.Windows.Forms.PropertyGrid, IInPlaceControl
        {
            public TextBox TextBox => Descendants(this).OfType<TextBox>().FirstOrDefault(t => t.Visible);
        }

        /// <summary>
        /// Mono's grid orders categories and rows by label, whatever the order of the properties it
        /// is given. Zero-width spaces before a label sort it earlier and do not show, so labels get
        /// as many of them as rows follow them.
        /// </summary>
        private const char SortMark = '\u200B';

        private readonly HostedGrid _grid = new HostedGrid();
        private readonly Panel _comments = new Panel();
        private readonly Label _commentsTitle = new Label();
        private readonly Label _commentsText = new Label();
        private readonly Splitter _commentsSplitter = new Splitter();
        private readonly List<Property> _rows = new List<Property>();
        private object _selectedObject;
        private bool _commentsVisibility = true;
        private double _labelColumnWidthRatio = 0.5;
        private Control _inPlaceControl;
        private string _expandedState = "";

        public event InPlaceCtrlCreatedEventHandler InPlaceCtrlCreated;

        public PropertyGrid()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            _grid.HelpVisible = false;
            _grid.PropertySort = PropertySort.Categorized;
            _grid.SelectedGridItemChanged += delegate { SelectedGridItemChanged(); };
            foreach (Control child in Descendants(_grid))
            {
                child.MouseUp += delegate { CheckExpanded(); };
                child.KeyUp += delegate { CheckExpanded(); };
            }
            _commentsTitle.Dock = DockStyle.Top;
            _commentsTitle.Font = new Font(Font, FontStyle.Bold);
            _commentsTitle.Height = _commentsTitle.Font.Height + 4;
            _commentsText.Dock = DockStyle.Fill;
            _comments.Controls.Add(_commentsText);
            _comments.Controls.Add(_commentsTitle);
            _comments.Dock = DockStyle.Bottom;
            _comments.Padding = new Padding(4);
            _commentsSplitter.Dock = DockStyle.Bottom;
            Controls.Add(_grid);
            Controls.Add(_commentsSplitter);
            Controls.Add(_comments);
            _inPlaceControl = _grid;
        }

        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                _selectedObject = value;
                _rows.Clear();
                _grid.SelectedObject = value == null ? null : new SortedTypeDescriptor(value, CreateRows(value));
                _expandedState = ExpandedState();
                OnSelectedObjectChanged(new SelectedObjectChangedEventArgs());
                // Mono's grid selects its first row without telling.
                SelectedGridItemChanged();
            }
        }

        /// <summary>
        /// The first row; see PropertyEnumerator.
        /// </summary>
        public PropertyEnumerator FirstProperty => new PropertyEnumerator(_rows, 0);

        /// <summary>
        /// The control that edits the selected value: a control dropped down by an editor while it
        /// is open, otherwise the hosted grid with its text box.
        /// </summary>
        public Control InPlaceControl => _inPlaceControl;

        public ValueNotValidBehaviorModes ValueNotValidBehaviorMode { get; set; } = ValueNotValidBehaviorModes.ErrorUIState;

        public int CommentsHeight
        {
            get
            {
                return _comments.Height;
            }
            set
            {
                _comments.Height = value;
            }
        }

        public Color CommentsBackColor
        {
            get
            {
                return _comments.BackColor;
            }
            set
            {
                _comments.BackColor = value;
            }
        }

        public bool CommentsVisibility
        {
            get
            {
                return _commentsVisibility;
            }
            set
            {
                _commentsVisibility = value;
                _comments.Visible = value;
                _commentsSplitter.Visible = value;
            }
        }

        /// <summary>
        /// Share of the width given to the label column.
        /// </summary>
        public double LabelColumnWidthRatio
        {
            get
            {
                return _labelColumnWidthRatio;
            }
            set
            {
                _labelColumnWidthRatio = value;
                // Mono's grid view keeps this share in its internal SplitterPercent.
                foreach (Control view in Descendants(_grid))
                    view.GetType().GetProperty("SplitterPercent", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(view, value);
                _grid.Invalidate(true);
            }
        }

        /// <summary>
        /// Carried as metadata only, as are the other modes below.
        /// </summary>
        public Color ReadOnlyForeColor { get; set; }

        public ReadOnlyVisuals ReadOnlyVisual { get; set; }

        public NavigationKeyModes NavigationKeyMode { get; set; }

        public ToolTipModes ToolTipMode { get; set; }

        public TabKeyNavigationModes TabKeyNavigationMode { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected virtual void OnSelectedObjectChanged(SelectedObjectChangedEventArgs e)
        {
        }

        protected virtual void OnPropertyCreated(PropertyCreatedEventArgs e)
        {
        }

        protected virtual void OnPropertySelected(PropertySelectedEventArgs e)
        {
        }

        protected virtual void OnPropertyExpanded(PropertyExpandedEventArgs e)
        {
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
        }

        protected virtual void OnValueValidation(ValueValidationEventArgs e)
        {
        }

        protected virtual void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
        {
        }

        /// <summary>
        /// Runs the validators of the property on a new value. A refused value is reported and not
        /// stored.
        /// </summary>
        internal void StoreValue(GridPropertyDescriptor descriptor, object value)
        {
            int row = _rows.FindIndex(r => r.Value != null && r.Value.Descriptor == descriptor);
            foreach (PropertyValidatorBase validator in descriptor.Validators)
            {
                if (!validator.Check(value, true))
                {
                    OnValueValidation(new ValueValidationEventArgs(new PropertyEnumerator(_rows, row), PropertyValue.ValueValidationResult.ErrorFromProperty, validator.Message));
                    return;
                }
            }
            descriptor.Store(value);
            OnPropertyChanged(new PropertyChangedEventArgs());
        }

        /// <summary>
        /// Shows an editor's control below the value cell until the editor closes it; meanwhile it is
        /// the InPlaceControl.
        /// </summary>
        internal void DropDown(Control control, IWindowsFormsEditorService service)
        {
            InPlaceCtrlCreated?.Invoke(this, new InPlaceCtrlCreatedEventArgs(control));
            control.VisibleChanged += delegate
            {
                if (control.Visible)
                    OnInPlaceCtrlVisible(new InPlaceCtrlVisibleEventArgs(control));
            };
            _inPlaceControl = control;
            service.DropDownControl(control);
            _inPlaceControl = _grid;
        }

        /// <summary>
        /// Lists a category row followed by its property rows, categories by SortedCategory order and
        /// properties by SortedProperty order, and returns the properties for the hosted grid.
        /// </summary>
        private PropertyDescriptorCollection CreateRows(object target)
        {
            List<IGrouping<string, PropertyDescriptor>> categories = TypeDescriptor.GetProperties(target, new Attribute[] { BrowsableAttribute.Yes })
                .Cast<PropertyDescriptor>()
                .GroupBy(p => ((SortedCategoryAttribute) p.Attributes[typeof(SortedCategoryAttribute)])?.Category ?? p.Category)
                .OrderBy(g => ((SortedCategoryAttribute) g.First().Attributes[typeof(SortedCategoryAttribute)])?.Order ?? int.MaxValue)
                .ToList();
            List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
            for (int c = 0; c < categories.Count; c++)
            {
                string category = new string(SortMark, categories.Count - 1 - c) + categories[c].Key;
                _rows.Add(new Property(categories[c].Key, null));
                List<PropertyDescriptor> properties = categories[c]
                    .OrderBy(p => ((SortedPropertyAttribute) p.Attributes[typeof(SortedPropertyAttribute)])?.Order ?? int.MaxValue)
                    .ToList();
                for (int p = 0; p < properties.Count; p++)
                {
                    string label = new string(SortMark, properties.Count - 1 - p) + properties[p].DisplayName;
                    GridPropertyDescriptor descriptor = new GridPropertyDescriptor(this, target, properties[p], category, label);
                    _rows.Add(new Property(properties[p].DisplayName, descriptor));
                    shown.Add(descriptor);
                }
            }
            for (int i = 0; i < _rows.Count; i++)
                OnPropertyCreated(new PropertyCreatedEventArgs(new PropertyEnumerator(_rows, i)));
            return new PropertyDescriptorCollection(shown.ToArray());
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>
        /// Shows the selected row in the comments area.
        /// </summary>
        private void SelectedGridItemChanged()
        {
            GridItem item = _grid.SelectedGridItem;
            GridPropertyDescriptor descriptor = item?.PropertyDescriptor as GridPropertyDescriptor;
            _commentsTitle.Text = descriptor != null ? descriptor.Inner.DisplayName : item?.Label.TrimStart(SortMark);
            _commentsText.Text = descriptor?.Description;
            OnPropertySelected(new PropertySelectedEventArgs());
        }

        /// <summary>
        /// The hosted grid tells no one when the user expands or collapses a category, so its
        /// categories are looked at after each click and key.
        /// </summary>
        private void CheckExpanded()
        {
            string state = ExpandedState();
            if (state != _expandedState)
            {
                _expandedState = state;
                OnPropertyExpanded(new PropertyExpandedEventArgs());
            }
        }

        private string ExpandedState()
        {
            GridItem root = _grid.SelectedGridItem;
            while (root?.Parent != null)
                root = root.Parent;
            return root == null ? "" : string.Join(",", root.GridItems.Cast<GridItem>().Select(i => i.Expanded));
        }
    }
}
