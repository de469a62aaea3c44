/*
 * Static helpers for shell icon lookup, text-encoding lookup by name, and conversion between
 * decimal degrees and a packed degrees-minutes-seconds number. GetSystemIcon calls the native
 * functions declared here, fills SHFILEINFO and then releases the native icon. GetEncodingFromChar
 * only reads the shared encodings table.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FamiliesSync
{
    public class Util
    {
        /// <summary>
        /// Mirrors the native structure layout that SHGetFileInfo fills. The fixed string sizes let
        /// the marshaler size it, so Marshal.SizeOf gives the byte count passed as cbSizeFileInfo.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Keys are upper case because lookups upper-case the requested name first.
        /// </summary>
        private static Dictionary<string, Encoding> encodings = new Dictionary<string, Encoding>() {
            { "ASCII", Encoding.ASCII },
            { "ANSI", Encoding.GetEncoding(1252) },
            { "ANSEL", new AnselEncoding() },
            { "UTF-8", Encoding.UTF8 },
            { "UNICODE", Encoding.Unicode }
        };
        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath,
                    uint dwFileAttributes,
                    ref SHFILEINFO psfi,
                    uint cbSizeFileInfo,
                    uint uFlags);

        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);




        /// <summary>
        /// With toDecimal true, this reads coordinate as packed DDDMMSS: 1234530 gives 123 + 45/60
        /// + 30/3600 ≈ 123.7583. The sign is stripped first and reapplied at the end.
        /// </summary>
        public static double ConvertLatLong(double coordinate, bool toDecimal)
        {
            if (toDecimal)
            {
                double latlong = Math.Abs(coordinate);
                double deg = Math.Floor(latlong / 10000);
                double temp = latlong % 10000;
                double min = Math.Floor(temp / 100);
                double sec = temp % 100;
                deg += min / 60;
                deg += sec / 3600;
                if (coordinate < 0)
                {
                    deg *= -1;
                }
                return deg;
            }
            // The reverse path packs degrees ×10000 plus whole minutes ×100 plus seconds, which
            // keep any fraction. For example, 123.758333 gives about 1234530.
            double magnitude = Math.Abs(coordinate);
            double packed = Math.Floor(magnitude) * 10000;
            double degreeFraction = magnitude - Math.Floor(magnitude);
            double minutes = degreeFraction * 60;
            packed += Math.Floor(minutes) * 100;
            double minuteFraction = minutes - Math.Floor(minutes);
            double seconds = minuteFraction * 60;
            packed += seconds;
            if (coordinate < 0)
            {
                packed *= -1;
            }
            return packed;
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing. An unknown name returns null, and a null
        /// argument throws on ToUpper.
        /// </summary>
        public static Encoding GetEncodingFromChar(string charString)
        {
            if (encodings.ContainsKey(charString.ToUpper()))
            {
                return encodings[charString.ToUpper()];
            }
            else return null;
        }

        public static Bitmap GetSystemIcon(string sFilename)
        {
            SHFILEINFO shfileinfo = new SHFILEINFO();
            SHGetFileInfo(sFilename, 0, ref shfileinfo,(uint) Marshal.SizeOf(shfileinfo), SHGFI_ICON | SHGFI_SMALLICON);
            // Icon.FromHandle does not own the handle, so Clone makes a managed copy before
            // DestroyIcon frees the native one. The copy is disposed after ToBitmap.
            using (Icon icon = (Icon) Icon.FromHandle(shfileinfo.hIcon).Clone())
            {
                // cleanup - you need this to prevent memory leaks
                DestroyIcon(shfileinfo.hIcon);
                return icon.ToBitmap();
            }
        }
    }
}
