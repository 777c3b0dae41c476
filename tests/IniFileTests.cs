/*
 * Tests IniFile against real files in a new random temp folder. Xunit builds a new instance for
 * each test, so each test gets its own folder, and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using Xunit;

namespace CalibrationApp.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void WrittenValueIsReadBackBesideAnotherSection()
        {
            string path = Path.Combine(folder, "Calibration.ini");
            // Writing a key into a file that already holds another section must leave that section
            // readable.
            File.WriteAllText(path, "[Other]\r\nName=Kept\r\n");
            var ini = new IniFile(path);

            ini.IniWriteValue("Settings", "UISubTitle", "D30");

            Assert.Equal("D30", ini.IniReadValue("Settings", "UISubTitle"));
            Assert.Equal("Kept", ini.IniReadValue("Other", "Name"));
        }

        [Fact]
        public void MissingKeyOrFileReadsAsEmpty()
        {
            string path = Path.Combine(folder, "Calibration.ini");
            File.WriteAllText(path, "[Settings]\r\nOther=1\r\n");

            Assert.Equal("", new IniFile(path).IniReadValue("Settings", "UISubTitle"));
            // A file that does not exist reads the same as a missing key.
            Assert.Equal("", new IniFile(Path.Combine(folder, "Missing.ini")).IniReadValue("Settings", "UISubTitle"));
        }
    }
}
