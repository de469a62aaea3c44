using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Resources;
namespace FamiliesSync
{
    public class SR
    {
        private ResourceManager _rm;

        private SR(string resourceName)
        {
            _rm = new ResourceManager(resourceName, this.GetType().Assembly);
        }

        private ResourceManager Resources
        {
            get { return _rm; }
        }

        #region static members

        // Map resource name (basename of .resx file, for now) to loader object.
        static ConcurrentDictionary<string, SR> _loaders = new ConcurrentDictionary<string, SR>();

        private static SR GetLoader(string resourceName)
        {
            if (!_loaders.ContainsKey(resourceName))
            {
                lock (_lock)
                {
                    // Checked again under the lock so callers racing past the first check create
                    // only one loader per name.
                    if (!_loaders.ContainsKey(resourceName))
                    {
                        // Not yet loaded.
                        _loaders[resourceName] = new SR(resourceName);
                    }
                }
            }
            return _loaders[resourceName];
        }

        public static string GetString(string name)
        {
            // A null culture makes ResourceManager use the current UI culture.
            return GetString((CultureInfo)null, name);
        }

        public static string GetString(string name, int maxCharactersInLine)
        {
            string s = GetString((CultureInfo)null, name);

            // Break the string by character '\n'
            string[] sArr = s.Split('\n');
            // Now split each line in pieces not longer than
            // 'maxCharactersInLine'
            StringBuilder formattedString = new StringBuilder();
            for (int i = 0; i < sArr.Length; i++)
            {
                string line = sArr[i].Trim();
                if (line.Length <= maxCharactersInLine)
                {
                    // no splitting here
                    formattedString.AppendLine(line);
                }
                else
                {
                    StringBuilder sb1 = new StringBuilder();
                    string[] lineArr = line.Split(' ');
                    foreach (string str in lineArr)
                    {
                        // A new line starts only when the current one already has text, so a word
                        // longer than maxCharactersInLine stays whole on its own line. With a
                        // limit of 10, "aaa bbbb cc" gives "aaa bbbb" and "cc", since adding " cc"
                        // would make 11.
                        if (sb1.Length > 0 && (sb1.Length + 1 + str.Length) > maxCharactersInLine)
                        {
                            formattedString.AppendLine(sb1.ToString());
                            sb1.Length = 0;
                        }
                        if (sb1.Length > 0)
                        {
                            sb1.Append(" ");
                        }
                        sb1.Append(str);
                    }
                    if (sb1.Length > 0)
                    {
                        formattedString.AppendLine(sb1.ToString());
                    }
                }
            }

            // Drops the line break left by the last AppendLine.
            return formattedString.ToString().TrimEnd();
        }

        public static string GetString(CultureInfo culture, string name)
        {
            // Null or empty names return "" without loading either table.
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            var file1 = GetLoader("FamiliesSync.Families");
            var file2 = GetLoader("FamiliesSync.FamiliesSync");

            string res = null;
            // Families is searched before FamiliesSync. If neither has the key, the key itself is
            // returned.
            res = file1.Resources.GetString(name, culture);
            if (res == null)
            {
                res = file2.Resources.GetString(name, culture);
            }
            
            if (res == null)
            {
                res = name;
            }
            return res;
        }

        /// <summary>
        /// Use this to give male or female version, if it exists, separated by a
        /// slash "/". The convention is that they are given in the order "male/female".
        /// If the female version is missing that is okay. If there is no female
        /// version return the male version.
        /// </summary>
        public static string GetForGender(string name, bool male)
        {
            var s = GetString(name).Trim();
            var arr = s.Split('/');
            // Without a slash the whole text serves both genders. Parts after the second are
            // ignored. "actor/actress" gives "actress" for female.
            if (arr.Length < 2)
            {
                return arr[0].Trim();
            }
            return arr[male ? 0 : 1].Trim();
        }

        static object _lock = new object();

        #endregion
    }
}
