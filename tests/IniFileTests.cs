/*
 * Checks that IniFile writes Settings.ini values, reads them back and lists section and key names
 * in the order they were first written. xUnit builds a new instance for each test, so each test
 * gets its own empty file under a fresh GUID name, and Dispose deletes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Ini;
using Xunit;

namespace TandemRadio.Tests
{
    // Settings.ini as SettingsWnd keeps it, through IniFile and the kernel32 stand-in.
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A GUID name means no two tests share a file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
        private readonly IniFile ini;

        public IniFileTests()
        {
            ini = new IniFile(path);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void WrittenValuesReadBack()
        {
            ini.IniWriteValue("Settings", "Tray", "true");
            // This write replaces the one above, so Tray reads back as "false".
            ini.IniWriteValue("Settings", "Tray", "false");
            ini.IniWriteValue("Updates", "SkipUpdate", "day");

            Assert.Equal("false", ini.IniReadValue("Settings", "Tray"));
            Assert.Equal("day", ini.IniReadValue("Updates", "SkipUpdate"));
            // A key that was never written reads back as an empty string.
            Assert.Equal("", ini.IniReadValue("Settings", "Blur"));
        }

        [Fact]
        public void NamesListWhatWasWritten()
        {
            // Before any write, the list holds one empty string rather than nothing.
            Assert.Equal(new[] { "" }, ini.GetSectionNames());

            ini.IniWriteValue("Settings", "Tray", "true");
            ini.IniWriteValue("Settings", "Blur", "false");
            ini.IniWriteValue("Updates", "UpdatesEnable", "true");

            Assert.Equal(new[] { "Settings", "Updates" }, ini.GetSectionNames());
            Assert.Equal(new[] { "Tray", "Blur" }, ini.GetEntryNames("Settings"));
        }

        [Fact]
        public void LongListsComeBackWhole()
        {
            // This makes 100 names, Name000 to Name099, each used both as a key in Long and as a
            // section of its own.
            string[] names = Enumerable.Range(0, 100).Select(i => "Name" + i.ToString("000")).ToArray();
            foreach (string name in names)
            {
                ini.IniWriteValue("Long", name, "1");
                ini.IniWriteValue(name, "Key", "1");
            }

            // Long comes first because the first loop pass writes it before any Name section.
            Assert.Equal(new[] { "Long" }.Concat(names), ini.GetSectionNames());
            Assert.Equal(names, ini.GetEntryNames("Long"));
        }

        [Fact]
        public void DeleteSectionRemovesItsKeys()
        {
            ini.IniWriteValue("Settings", "Tray", "true");
            ini.IniWriteValue("Updates", "SkipUpdate", "day");

            ini.DeleteSection("Settings");

            Assert.Equal(new[] { "Updates" }, ini.GetSectionNames());
            // Deleting Settings takes its keys with it, while Updates keeps its value.
            Assert.Equal("", ini.IniReadValue("Settings", "Tray"));
            Assert.Equal("day", ini.IniReadValue("Updates", "SkipUpdate"));
        }
    }
}
