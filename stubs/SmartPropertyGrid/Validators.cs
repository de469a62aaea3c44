// Stand-in for the property validators of VisualHint.SmartPropertyGrid (a commercial property grid
// that no package registry serves): the base class PropertyValidatorNoCheckInvalid derives from,
// and the range validator Settings.cs names.
using System.Collections;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>
    /// Checks a new value of a property. When Check returns false, the grid does not store the value
    /// and reports Message.
    /// </summary>
    public abstract class PropertyValidatorBase
    {
        /// <summary>
        /// Why the last checked value was refused.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// True when value may be stored; modify is true when the check precedes storing it.
        /// </summary>
        public abstract bool Check(object value, bool modify);
    }

    /// <summary>
    /// Accepts values from a minimum to a maximum, both included.
    /// </summary>
    public class PropertyValidatorMinMax : PropertyValidatorBase
    {
        private readonly object _minimum;
        private readonly object _maximum;

        public PropertyValidatorMinMax(object minimum, object maximum)
        {
            _minimum = minimum;
            _maximum = maximum;
        }

        public override bool Check(object value, bool modify)
        {
            Message = "";
            if (Comparer.Default.Compare(value, _minimum) < 0 || Comparer.Default.Compare(value, _maximum) > 0)
                Message = "The value must be between " + _minimum + " and " + _maximum;
            return Message.Length == 0;
        }
    }
}
