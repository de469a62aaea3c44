/*
 * Rejects a zero device-type flags value by setting an error message; null counts as valid and any
 * non-zero combination passes.
 */
using System.Windows.Forms;
using VisualHint.SmartPropertyGrid;

namespace FamiliesSync
{
    public class PropertyValidatorNoCheckInvalid : PropertyValidatorBase
    {
        public override bool Check(object value, bool modify)
        {
            Message = "";
            if (value == null)
                return true;
            if (((Settings.DeviceType) value) == 0)
                Message = "You must check at least one item";
            return Message.Length == 0;
        }
    }
}
