// Stand-in for the in-place editing of VisualHint.SmartPropertyGrid (a commercial property grid that
// no package registry serves): IInPlaceControl and PropInPlaceUpDown, which FSPropertyGrid uses, and
// the drop-down editors that show the stand-in's own in-place controls in the hosted grid.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VisualHint.SmartPropertyGrid.Editors
{
    /// <summary>
    /// A control that edits a value in place.
    /// </summary>
    public interface IInPlaceControl
    {
        /// <summary>
        /// The text box the control edits the value in, or null when it has none.
        /// </summary>
        TextBox TextBox { get; }
    }

    /// <summary>
    /// Up-down control for a number. With RealtimeChange, each step stores the value at once;
    /// without, the value is stored when the control closes.
    /// </summary>
    public class PropInPlaceUpDown : NumericUpDown, IInPlaceControl
    {
        public bool RealtimeChange { get; set; } = true;

        public TextBox TextBox => null;
    }

    /// <summary>
    /// Check boxes for the flags of a [Flags] enum value.
    /// </summary>
    internal class FlagsCheckList : CheckedListBox, IInPlaceControl
    {
        private readonly Type _type;
        private readonly Array _flags;

        public FlagsCheckList(Type type, object value, string[] strings)
        {
            _type = type;
            _flags = Enum.GetValues(type);
            CheckOnClick = true;
            BorderStyle = BorderStyle.None;
            long bits = Convert.ToInt64(value);
            for (int i = 0; i < _flags.Length; i++)
            {
                long flag = Convert.ToInt64(_flags.GetValue(i));
                Items.Add(strings != null ? strings[i] : _flags.GetValue(i).ToString(), (bits & flag) == flag);
            }
            Height = ItemHeight * (Items.Count + 1);
        }

        public object Value
        {
            get
            {
                long bits = 0;
                foreach (int index in CheckedIndices)
                    bits |= Convert.ToInt64(_flags.GetValue(index));
                return Enum.ToObject(_type, bits);
            }
        }

        public TextBox TextBox => null;
    }

    /// <summary>
    /// Edits a value with an in-place control dropped down below the value cell.
    /// </summary>
    internal abstract class InPlaceEditor : UITypeEditor
    {
        private readonly PropertyGrid _grid;

        protected InPlaceEditor(PropertyGrid grid)
        {
            _grid = grid;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));
            using (Control control = CreateControl(context, value))
            {
                _grid.DropDown(control, service);
                return GetValue(context, control);
            }
        }

        protected abstract Control CreateControl(ITypeDescriptorContext context, object value);

        protected abstract object GetValue(ITypeDescriptorContext context, Control control);
    }

    internal class FlagsEditor : InPlaceEditor
    {
        private readonly string[] _strings;

        public FlagsEditor(PropertyGrid grid, string[] strings) : base(grid)
        {
            _strings = strings;
        }

        protected override Control CreateControl(ITypeDescriptorContext context, object value)
        {
            return new FlagsCheckList(context.PropertyDescriptor.PropertyType, value, _strings);
        }

        protected override object GetValue(ITypeDescriptorContext context, Control control)
        {
            return ((FlagsCheckList) control).Value;
        }
    }

    internal class UpDownEditor : InPlaceEditor
    {
        public UpDownEditor(PropertyGrid grid) : base(grid)
        {
        }

        protected override Control CreateControl(ITypeDescriptorContext context, object value)
        {
            PropInPlaceUpDown upDown = new PropInPlaceUpDown { Minimum = int.MinValue, Maximum = int.MaxValue, Value = Convert.ToDecimal(value) };
            upDown.ValueChanged += delegate
            {
                if (upDown.RealtimeChange)
                    context.PropertyDescriptor.SetValue(context.Instance, GetValue(context, upDown));
            };
            return upDown;
        }

        protected override object GetValue(ITypeDescriptorContext context, Control control)
        {
            return Convert.ChangeType(((NumericUpDown) control).Value, context.PropertyDescriptor.PropertyType);
        }
    }
}
