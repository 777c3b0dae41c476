using System.IO;
using Xunit;

namespace CalibrationApp.Tests
{
    public class IniFileTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void WrittenValueIsReadBackBesideAnotherSection()
        {
            string path = Path.Combine(NewFolder(), "Calibration.ini");
            File.WriteAllText(path, "[Other]\r\nName=Kept\r\n");
            var ini = new IniFile(path);

            ini.IniWriteValue("Settings", "UISubTitle", "D30");

            Assert.Equal("D30", ini.IniReadValue("Settings", "UISubTitle"));
            Assert.Equal("Kept", ini.IniReadValue("Other", "Name"));
        }

        [Fact]
        public void MissingKeyOrFileReadsAsEmpty()
        {
            string folder = NewFolder();
            string path = Path.Combine(folder, "Calibration.ini");
            File.WriteAllText(path, "[Settings]\r\nOther=1\r\n");

            Assert.Equal("", new IniFile(path).IniReadValue("Settings", "UISubTitle"));
            Assert.Equal("", new IniFile(Path.Combine(folder, "Missing.ini")).IniReadValue("Settings", "UISubTitle"));
        }
    }
}
