using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ini
{

    /// <summary>
    /// Every call reads and writes the file named by path, so changing the field redirects all
    /// later reads and writes.
    /// </summary>
    public class IniFile   
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The int overloads let 0 stand in for a section or key name; the list readers below use
        /// this to ask for names instead of values.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);


        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath"></PARAM>
        public IniFile(string INIPath)
        {
            // A name without a directory makes the profile API look in the Windows directory, so a
            // full path keeps the file where it is expected.
            path = INIPath;
        }
        /// <summary>
        /// Gets all INI section names.
        /// </summary>
        /// <returns>The Names.</returns>
        public string[] GetSectionNames()
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                // With section 0 the API fills the buffer with every section name, each ending in
                // a null, plus one extra null at the end.
                int size = GetPrivateProfileString(0, "", "", bytes, maxsize, path);

                // When the list does not fit, the API returns maxsize - 2, so a smaller count
                // means the whole list arrived; otherwise the buffer doubles: 500, 1000, 2000.
                if (size < maxsize - 2)
                {
                    // Dropping the last null avoids an empty trailing item: "a\0b\0" with size 4
                    // becomes "a\0b", which splits to "a" and "b". Non-ASCII bytes decode as '?'.
                    string Sections = Encoding.ASCII.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    // With no sections, size is 0 and the result is one empty string, not an empty
                    // array.
                    return Sections.Split(new char[] { '\0' });
                }
            }
        }
        /// <summary>
        /// Gets a section items.
        /// </summary>
        /// <param name="section"> The section to get items from.</param>
        /// <returns> Section items in a string array.</returns>
        public string[] GetEntryNames(string section)
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                // Key 0 asks for every key name in the section, in the same null-separated layout
                // as the section list.
                int size = GetPrivateProfileString(section, 0, "", bytes, maxsize, path);

                if (size < maxsize - 2)
                {
                    string entries = Encoding.ASCII.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    return entries.Split(new char[] { '\0' });
                }
            }
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Delete a Section
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        public void DeleteSection(string Section = null)
        {
            // With a null key the API removes the whole section and ignores the value argument.
            IniWriteValue(Section, null, this.path);
        }
        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <returns></returns>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            // Values longer than 254 characters come back cut short; a missing key returns "".
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();

        }
        }
}
