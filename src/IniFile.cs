using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace CalibrationApp
{
    /// <summary>
    /// Each instance reads and writes one INI file through the Win32 profile-string API.
    /// </summary>
    class IniFile
    {
        public string path;
        /// <summary>
        /// 파일에 값을 쓴다.
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="key">Key</param>
        /// <param name="val">입력할 값</param>
        /// <param name="filePath">INI 파일 절대경로</param>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 파일에서 값을 읽어온다.
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="key">Key</param>
        /// <param name="def">DefaultValue</param>
        /// <param name="retVal">읽어올 값을 받을 버퍼</param>
        /// <param name="buffSize">버퍼의 사이즈</param>
        /// <param name="filePath">INI 파일 절대경로</param>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int buffSize, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
            // The empty file is created only when its directory is also missing. If the folder
            // exists, the file stays absent until the first write creates it.
            if (!File.Exists(path))    //파일이 없으면 신규
            {
                var directoryPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                    File.Create(path).Dispose();
                }
            }
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        public string IniReadValue(string Section, string Key)
        {
            // Values longer than 254 characters are cut to fit the 255-character buffer. A missing
            // key or file yields an empty string.
            var temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }
}
