using System.Drawing;

namespace Families.Properties
{
    /// <summary>
    /// Images of the program; each is a blank placeholder made in code.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The image of the validation error tip: a blank 16 x 16 placeholder.
        /// </summary>
        internal static Bitmap Warning
        {
            get
            {
                return new Bitmap(16, 16);
            }
        }
    }
}
