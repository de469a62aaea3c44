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
            string text = GetString((CultureInfo)null, name);

            // Break the string by character '\n'
            string[] lines = text.Split('\n');
            // Now split each line in pieces not longer than
            // 'maxCharactersInLine'
            StringBuilder formattedString = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length <= maxCharactersInLine)
                {
                    // no splitting here
                    formattedString.AppendLine(line);
                }
                else
                {
                    StringBuilder currentLine = new StringBuilder();
                    string[] words = line.Split(' ');
                    foreach (string word in words)
                    {
                        // A new line starts only when the current one already has text, so a word
                        // longer than maxCharactersInLine stays whole on its own line. With a
                        // limit of 10, "aaa bbbb cc" gives "aaa bbbb" and "cc", since adding " cc"
                        // would make 11.
                        if (currentLine.Length > 0 && (currentLine.Length + 1 + word.Length) > maxCharactersInLine)
                        {
                            formattedString.AppendLine(currentLine.ToString());
                            currentLine.Length = 0;
                        }
                        if (currentLine.Length > 0)
                        {
                            currentLine.Append(" ");
                        }
                        currentLine.Append(word);
                    }
                    if (currentLine.Length > 0)
                    {
                        formattedString.AppendLine(currentLine.ToString());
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

            var familiesLoader = GetLoader("FamiliesSync.Families");
            var familiesSyncLoader = GetLoader("FamiliesSync.FamiliesSync");

            // Families is searched before FamiliesSync. If neither has the key, the key itself is
            // returned.
            string text = familiesLoader.Resources.GetString(name, culture);
            if (text == null)
            {
                text = familiesSyncLoader.Resources.GetString(name, culture);
            }
            
            if (text == null)
            {
                text = name;
            }
            return text;
        }

        /// <summary>
        /// Use this to give male or female version, if it exists, separated by a
        /// slash "/". The convention is that they are given in the order "male/female".
        /// If the female version is missing that is okay. If there is no female
        /// version return the male version.
        /// </summary>
        public static string GetForGender(string name, bool male)
        {
            var text = GetString(name).Trim();
            var parts = text.Split('/');
            // Without a slash the whole text serves both genders. Parts after the second are
            // ignored. "actor/actress" gives "actress" for female.
            if (parts.Length < 2)
            {
                return parts[0].Trim();
            }
            return parts[male ? 0 : 1].Trim();
        }

        static object _lock = new object();

        #endregion
    }
}
