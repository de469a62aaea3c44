// Stand-in for the property rows of VisualHint.SmartPropertyGrid (a commercial property grid that no
// package registry serves): Property, PropertyValue and PropertyEnumerator, with the members
// FSPropertyGrid uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>
    /// A row of the grid: a category, or a property of the SelectedObject with its Value.
    /// </summary>
    public class Property
    {
        internal Property(string displayName, PropertyDescriptor descriptor)
        {
            DisplayName = displayName;
            if (descriptor != null)
            {
                Value = new PropertyValue(descriptor);
                Comments = descriptor.Description;
            }
        }

        public string DisplayName { get; }

        /// <summary>
        /// The description shown in the comments area; null for a category.
        /// </summary>
        public string Comments { get; }

        /// <summary>
        /// Null for a category.
        /// </summary>
        public PropertyValue Value { get; }

        /// <summary>
        /// Colour of the label cell; carried as metadata only.
        /// </summary>
        public Color BackColor { get; set; }
    }

    /// <summary>
    /// The value of a property row.
    /// </summary>
    public class PropertyValue
    {
        /// <summary>
        /// Outcome of a validation; the Error bits tell where the value was refused.
        /// </summary>
        [Flags]
        public enum ValueValidationResult
        {
            FormatError = 1,
            ErrorFromControl = 2,
            ErrorFromProperty = 4
        }

        internal PropertyValue(PropertyDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        internal PropertyDescriptor Descriptor { get; }

        /// <summary>
        /// The value as the grid shows it.
        /// </summary>
        public string DisplayString
        {
            get
            {
                return Descriptor.Converter.ConvertToString(Descriptor.GetValue(null));
            }
        }

        /// <summary>
        /// Colour of the value cell; carried as metadata only.
        /// </summary>
        public Color BackColor { get; set; }
    }

    /// <summary>
    /// A position among the rows of the grid, in the order they are shown. RightBound is the
    /// position after the last row.
    /// </summary>
    public class PropertyEnumerator
    {
        private readonly IList<Property> _rows;
        private int _index;

        internal PropertyEnumerator(IList<Property> rows, int index)
        {
            _rows = rows;
            _index = index;
        }

        public Property Property
        {
            get
            {
                return _rows[_index];
            }
        }

        public PropertyEnumerator RightBound
        {
            get
            {
                return new PropertyEnumerator(_rows, _rows.Count);
            }
        }

        public void MoveNext()
        {
            _index++;
        }

        public static bool operator ==(PropertyEnumerator a, PropertyEnumerator b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(PropertyEnumerator a, PropertyEnumerator b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            PropertyEnumerator other = obj as PropertyEnumerator;
            return other != null && other._rows == _rows && other._index == _index;
        }

        public override int GetHashCode()
        {
            return _index;
        }
    }
}
