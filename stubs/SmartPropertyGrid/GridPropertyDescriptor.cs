// Part of the stand-in for VisualHint.SmartPropertyGrid (a commercial property grid that no package
// registry serves): how the stand-in hands its SelectedObject to the framework's
// System.Windows.Forms.PropertyGrid, which draws and edits the rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using VisualHint.SmartPropertyGrid.Editors;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>
    /// The SelectedObject as the hosted grid sees it: only the given properties, in their order.
    /// </summary>
    internal class SortedTypeDescriptor : CustomTypeDescriptor
    {
        private readonly PropertyDescriptorCollection _properties;

        public SortedTypeDescriptor(object target, PropertyDescriptorCollection properties)
            : base(TypeDescriptor.GetProvider(target).GetTypeDescriptor(target))
        {
            _properties = properties;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return _properties;
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return _properties;
        }

        /// <summary>
        /// The descriptor itself: Mono's grid puts the owner it is given in place of its selected
        /// object, and shows that object's own properties the next time it refreshes.
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }

    /// <summary>
    /// A property of the SelectedObject as the hosted grid shows it: under the given category and
    /// label, with the converter and editor its attributes ask for. A new value goes through the
    /// grid, which runs the validators before it stores it.
    /// </summary>
    internal class GridPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyGrid _grid;
        private readonly object _target;
        private readonly string _category;
        private readonly string _label;
        private readonly TypeConverter _converter;
        private readonly UITypeEditor _editor;

        public GridPropertyDescriptor(PropertyGrid grid, object target, PropertyDescriptor inner, string category, string label)
            : base(inner)
        {
            _grid = grid;
            _target = target;
            Inner = inner;
            _category = category;
            _label = label;
            Validators = inner.Attributes.OfType<PropertyValidatorAttribute>()
                .Select(a => (PropertyValidatorBase) Activator.CreateInstance(a.ValidatorType, a.Arguments)).ToList();
            PropertyValueDisplayedAsAttribute displayedAs = (PropertyValueDisplayedAsAttribute) inner.Attributes[typeof(PropertyValueDisplayedAsAttribute)];
            _converter = displayedAs == null ? inner.Converter : new DisplayedAsConverter(inner.Converter, displayedAs.Strings, inner.PropertyType);
            PropertyFeelAttribute feel = (PropertyFeelAttribute) inner.Attributes[typeof(PropertyFeelAttribute)];
            if (feel?.Feel == "checkbox" && inner.PropertyType.IsDefined(typeof(FlagsAttribute), false))
                _editor = new FlagsEditor(grid, displayedAs?.Strings);
            else if (feel?.Feel == "editupdown")
                _editor = new UpDownEditor(grid);
        }

        public PropertyDescriptor Inner { get; }

        public List<PropertyValidatorBase> Validators { get; }

        public override string Category => _category;

        public override string DisplayName => _label;

        public override TypeConverter Converter => _converter;

        public override Type ComponentType => Inner.ComponentType;

        public override bool IsReadOnly => Inner.IsReadOnly;

        public override Type PropertyType => Inner.PropertyType;

        public override object GetEditor(Type editorBaseType)
        {
            return _editor ?? Inner.GetEditor(editorBaseType);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return Inner.GetValue(_target);
        }

        public override void SetValue(object component, object value)
        {
            _grid.StoreValue(this, value);
        }

        /// <summary>
        /// Stores a value that passed the validators.
        /// </summary>
        public void Store(object value)
        {
            Inner.SetValue(_target, value);
        }
    }

    /// <summary>
    /// Shows the values of a bool or enum property as the strings of PropertyValueDisplayedAs, the
    /// i-th string for the i-th standard value. A [Flags] value shows the strings of its flags.
    /// </summary>
    internal class DisplayedAsConverter : TypeConverter
    {
        private readonly TypeConverter _inner;
        private readonly string[] _strings;
        private readonly object[] _values;
        private readonly Type _type;
        private readonly bool _flags;

        public DisplayedAsConverter(TypeConverter inner, string[] strings, Type type)
        {
            _inner = inner;
            _strings = strings;
            _values = inner.GetStandardValues().Cast<object>().ToArray();
            _type = type;
            _flags = type.IsDefined(typeof(FlagsAttribute), false);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return _inner.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null && _flags)
            {
                long bits = 0;
                for (int i = 0; i < _strings.Length; i++)
                    if (text.Contains(_strings[i]))
                        bits |= Convert.ToInt64(_values[i]);
                return Enum.ToObject(_type, bits);
            }
            int index = Array.IndexOf(_strings, text);
            return index < 0 ? _inner.ConvertFrom(context, culture, value) : _values[index];
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && _flags && value != null)
            {
                long bits = Convert.ToInt64(value);
                return string.Join(", ", _strings.Where((s, i) => (bits & Convert.ToInt64(_values[i])) != 0));
            }
            int index = Array.IndexOf(_values, value);
            return destinationType == typeof(string) && index >= 0 ? _strings[index] : _inner.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// A [Flags] value takes several values at once, so it is edited with check boxes, not
        /// picked from a list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return !_flags;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_values);
        }
    }
}
