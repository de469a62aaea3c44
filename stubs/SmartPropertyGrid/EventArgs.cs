// Stand-in for the event arguments of VisualHint.SmartPropertyGrid (a commercial property grid that
// no package registry serves) that FSPropertyGrid receives in its overrides and handlers.
using System;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    public class SelectedObjectChangedEventArgs : EventArgs
    {
    }

    public class PropertyExpandedEventArgs : EventArgs
    {
    }

    public class PropertySelectedEventArgs : EventArgs
    {
    }

    public class PropertyCreatedEventArgs : EventArgs
    {
        public PropertyCreatedEventArgs(PropertyEnumerator propertyEnum)
        {
            PropertyEnum = propertyEnum;
        }

        public PropertyEnumerator PropertyEnum { get; }
    }

    /// <summary>
    /// Raised when a new value of a property is refused.
    /// </summary>
    public class ValueValidationEventArgs : EventArgs
    {
        public ValueValidationEventArgs(PropertyEnumerator propertyEnum, PropertyValue.ValueValidationResult result, string message)
        {
            PropertyEnum = propertyEnum;
            ValueValidationResult = result;
            Message = message;
        }

        public PropertyEnumerator PropertyEnum { get; }

        public PropertyValue.ValueValidationResult ValueValidationResult { get; }

        public string Message { get; }
    }

    public class InPlaceCtrlVisibleEventArgs : EventArgs
    {
        public InPlaceCtrlVisibleEventArgs(Control inPlaceCtrl)
        {
            InPlaceCtrl = inPlaceCtrl;
        }

        public Control InPlaceCtrl { get; }
    }

    public class InPlaceCtrlCreatedEventArgs : EventArgs
    {
        public InPlaceCtrlCreatedEventArgs(Control inPlaceCtrl)
        {
            InPlaceCtrl = inPlaceCtrl;
        }

        public Control InPlaceCtrl { get; }
    }
}
