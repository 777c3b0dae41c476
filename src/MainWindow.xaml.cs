using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Globalization;


namespace CalibrationApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        ResourceManager rm; //리소스 매니저
        /// <summary>
        /// This is true whenever the window may be closed and false only while a scan runs on the
        /// worker thread.
        /// </summary>
        bool bCalibrationDone = true;
        
        string g_strModel = string.Empty;
        string g_strLocalServiceName = string.Empty;
        public MainWindow()
        {
            InitializeComponent();
            g_strLocalServiceName = GetLocalServiceName();

            TextNotice.Text = "请插入校准纸。";
            CalibrationWindow.Title = "校准工具";

            BtnCalibrate.Content = "校准";
            BtnCancel.Content = "取消";
            BtnClose.Content = "离开";

            BtnCalibrate.Visibility = System.Windows.Visibility.Visible;          // 校准
            BtnCancel.Visibility = System.Windows.Visibility.Visible;             // 취소
            BtnClose.Visibility = System.Windows.Visibility.Hidden;               // 나가기
            ProgressCalibrate.Visibility = System.Windows.Visibility.Hidden;      // Progress Bar

            bCalibrationDone = true;       //Window 닫기 X누를시 False -> 닫기 취소. True -> 프로그램 바로 닫기

            IniFile readConfigFile = new IniFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calibration.ini"));
            string strModel = readConfigFile.IniReadValue("Settings", "UISubTitle");
            // An empty value, from a missing file or key, falls back to "D20".
            if (strModel == string.Empty)
            {
                strModel = "D20";
            }

            // File names are matched on their first three characters, so only a three-character
            // model value can ever match.
            g_strModel = strModel;
        }

        private void BtnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This throws when the process is not an administrator, so nothing is deleted and
                // no scan starts. The catch below shows the message.
                CheckAdministrator();
                // Stale model files must be gone before the scan, because the copy step uses
                // File.Copy without overwrite and would fail on a leftover target.
                if (!CleanCalibrationData())
                {
                    return;
                }

                // The driver call blocks, so it runs on a pool thread, and its results reach the
                // UI through Dispatcher.BeginInvoke.
                ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
                {
                    StartCalibration();
                }));

                // These run before any callback the worker queues with BeginInvoke, so the
                // worker's final screen always replaces this one.
                BtnCalibrate.Visibility = System.Windows.Visibility.Hidden;          // 校准
                BtnCancel.Visibility = System.Windows.Visibility.Hidden;             // 取消
                BtnClose.Visibility = System.Windows.Visibility.Hidden;              // 离开
                ProgressCalibrate.Visibility = System.Windows.Visibility.Visible;     // Progress Bar
                TextNotice.Text = "校准进行中";

                // Closing is refused until the worker sets this back to true.
                bCalibrationDone = false;       //Window 닫기 X누를시 False -> 닫기 취소. True -> 프로그램 바로 닫기
            }
            catch (Exception Ex)
            {
                System.Windows.MessageBox.Show("Please run this program as an Administrator.");
            }

        }

        /// <summary>
        /// The account name depends on the parent of the UI culture, so "de-DE" gives "de". A
        /// neutral UI culture has the invariant culture as parent, whose empty name falls to the
        /// default.
        /// </summary>
        private string GetLocalServiceName()
        {
            string strLocalServiceName = string.Empty;

            CultureInfo ci = Thread.CurrentThread.CurrentUICulture.Parent;

            if (string.Compare(ci.Name, "en") == 0
                || string.Compare(ci.Name, "ja") == 0
                || string.Compare(ci.Name, "ko") == 0
                || string.Compare(ci.Name, "zh-CHS") == 0
                || string.Compare(ci.Name, "zh-CHT") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\LOCAL SERVICE";
            }
            else if (string.Compare(ci.Name, "de") == 0)
            {
                strLocalServiceName = "NT-AUTORITÄT\\LOKALER DIENST";
            }
            else if (string.Compare(ci.Name, "es") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\SERVICIO LOC";
            }
            else if (string.Compare(ci.Name, "fr") == 0)
            {
                strLocalServiceName = "AUTORITE NT\\SERVICE LOCAL";
            }
            else if (string.Compare(ci.Name, "it") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\SERVIZIO LOCALE";
            }
            else if (string.Compare(ci.Name, "ru") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\LOCAL SERVICE";
            }
            else if (string.Compare(ci.Name, "nl") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\LOCAL SERVICE";
            }
            else if (string.Compare(ci.Name, "pt") == 0)
            {
                strLocalServiceName = "NT AUTHORITY\\LOCAL SERVICE";
            }
            else
            {
                strLocalServiceName = "NT AUTHORITY\\LOCAL SERVICE";
            }
            return strLocalServiceName;
        }

        private bool CleanCalibrationData()
        {
            try
            {
                string strWindir = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\temp\\"; // 如何 C 드라이브가 OS 드라이브가 아닌 경우를 대비해 input 폴더가 아닌 win폴더를 받아온다.
                DirectoryInfo DIR = new System.IO.DirectoryInfo(strWindir);

                string[] extensions = new[] { ".raw", ".ini", ".dat" };
                FileInfo[] Files = DIR.EnumerateFiles()
                         .Where(f => extensions.Contains(f.Extension.ToLower())).ToArray(); // or ToList() if you want to manipulate it.

                // Every listed name is at least four characters long (a dot plus the extension),
                // so Substring(0, 3) cannot throw. The comparison is case-sensitive.
                foreach (FileInfo f in Files)
                {
                    string modelName = f.Name.Substring(0, 3);          // 打印机型号
                    if (modelName == g_strModel)
                    {
                        File.Delete(f.FullName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Files deleted before the failure stay deleted. Returning false leaves the start
                // screen in place.
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        private void StartCalibration()
        {
            CSpiScan cSPIScan = new CSpiScan();
            int nResult = cSPIScan.StartCalibration();

            switch (nResult)
            {
                case 8:
                    System.Windows.MessageBox.Show("扫描仪未就绪，无法扫描。"); break;
                case 3:
                    System.Windows.MessageBox.Show("进纸器内无纸，请将纸张重新放入进纸器内。"); break;
                case 6:
                    System.Windows.MessageBox.Show("扫描仪上盖是开着的，请关上扫描仪上盖。"); break;
                // Any other nonzero code returns to the start screen without a message.
                default: break;
            }


            // The copy runs on the worker thread and finishes before the UI update is queued. A
            // failed copy has shown its error and returns to the start screen.
            if (nResult == 0 && CopyKDataforPanelScan())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BtnCalibrate.Visibility = System.Windows.Visibility.Hidden;          // 校准
                    BtnCancel.Visibility = System.Windows.Visibility.Hidden;             // 取消
                    BtnClose.Visibility = System.Windows.Visibility.Visible;             // 离开
                    ProgressCalibrate.Visibility = System.Windows.Visibility.Hidden;      // Progress Bar
                    TextNotice.Text = "校准完成。";
                    bCalibrationDone = true;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BtnCalibrate.Visibility = System.Windows.Visibility.Visible;          // 校准
                    BtnCancel.Visibility = System.Windows.Visibility.Visible;             // 取消
                    BtnClose.Visibility = System.Windows.Visibility.Hidden;               // 离开
                    ProgressCalibrate.Visibility = System.Windows.Visibility.Hidden;      // Progress Bar
                    TextNotice.Text = "请插入校准纸。";
                    bCalibrationDone = true;
                }));  
            }


        }

        private void ChangeKdataSecurity()
        {
            try
            {
                string strWindir = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\temp\\"; // 如何 C 드라이브가 OS 드라이브가 아닌 경우를 대비해 input 폴더가 아닌 win폴더를 받아온다.
                DirectoryInfo DIR = new System.IO.DirectoryInfo(strWindir);

                string modelName = string.Empty;

                string[] extensions = new[] { ".ini", ".dat" };
                FileInfo[] Files = DIR.EnumerateFiles()
                         .Where(f => extensions.Contains(f.Extension.ToLower())).ToArray(); // or ToList() if you want to manipulate it.

                foreach (FileInfo f in Files)
                {

                    modelName = f.Name.Substring(0, 3);          // 打印机型号
                    if (modelName == g_strModel)
                    {
                        AddFileSecurity(f.FullName, "LOCAL SERVICE", FileSystemRights.FullControl,
                           AccessControlType.Allow);
                    }

                }
            }
            catch (Exception ex) { }
        }

        public static void AddFileSecurity(string fileName, string account,
            FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            // Add the FileSystemAccessRule to the security settings.
            fSecurity.AddAccessRule(new FileSystemAccessRule(account,
                rights, controlType));

            // Set the new access settings.
            File.SetAccessControl(fileName, fSecurity);
        }

        /// <summary>
        /// Throws when the process is not in the administrator role. Under UAC, a non-elevated
        /// process fails the check.
        /// </summary>
        public void CheckAdministrator()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    throw new UnauthorizedAccessException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// The inheritance flags make the rule apply to files and subfolders created in the
        /// directory later.
        /// </summary>
        public static void AddDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            // Create a new DirectoryInfo object.
            DirectoryInfo dInfo = new DirectoryInfo(FileName);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings. 
            dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None, ControlType));

            // Set the new access settings.
            Directory.SetAccessControl(FileName, dSecurity);

        }

        public static void RemoveDirectorySecurity(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            // Create a new DirectoryInfo object.
            DirectoryInfo dInfo = new DirectoryInfo(FileName);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Remove the FileSystemAccessRule from the security settings. 
            dSecurity.RemoveAccessRule(new FileSystemAccessRule(Account, Rights,
                                                            ControlType));

            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);

        }


        /// <summary>
        /// For each model file, writes a copy whose name drops the fifth character, so "D20AB.dat"
        /// becomes "D20A.dat". Then grants the local service account full control of both files.
        /// Returns false, after showing the error, when a step fails.
        /// </summary>
        private bool CopyKDataforPanelScan()
        {
            try
            {
                string strWindir = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\temp\\"; // 如何 C 드라이브가 OS 드라이브가 아닌 경우를 대비해 input 폴더가 아닌 win폴더를 받아온다.
                DirectoryInfo DIR = new System.IO.DirectoryInfo(strWindir);

                string modelName = string.Empty;
                string strFileLiveName = string.Empty;
                string strFileDirPath = string.Empty;


                string[] extensions = new[] { ".ini", ".dat" };
                // ToArray takes a snapshot of the listing, so copies created in this loop are not
                // visited again.
                FileInfo[] Files = DIR.EnumerateFiles()
                         .Where(f => extensions.Contains(f.Extension.ToLower())).ToArray(); // or ToList() if you want to manipulate it.
                foreach (FileInfo f in Files)
                {
                    modelName = f.Name.Substring(0, 3);          // 打印机型号
                    if (modelName == g_strModel)
                    {
                        // A name shorter than five characters throws here, and the catch below
                        // then skips all remaining files.
                        strFileLiveName = f.Name.Remove(4, 1);

                        strFileDirPath = strWindir + strFileLiveName;

                        if (File.Exists(f.FullName))
                        {
                            // There is no overwrite here, so an existing target throws. That is
                            // why BtnCalibrate_Click deletes matching .ini and .dat files before
                            // the scan.
                            File.Copy(f.FullName, strFileDirPath);
                        }

                        // An account name that Windows cannot resolve makes this throw, which ends
                        // the loop.
                        AddFileSecurity(f.FullName, g_strLocalServiceName, FileSystemRights.FullControl,
                               AccessControlType.Allow);


                        AddFileSecurity(strFileDirPath, g_strLocalServiceName, FileSystemRights.FullControl,
                            AccessControlType.Allow);
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        // 나가기 버튼
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        // 취소 버턴
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        // 프로그램 종료(Window Closing)
        private void Window_Closing(object sender, CancelEventArgs e)       //창 닫기전 처리
        {
            // Every close path, including the buttons, is refused while a scan is running.
            if (bCalibrationDone == false)                                  //동작 중일 땐 X (창닫기버튼) 선택 불가능
            {
                e.Cancel = true;
                return;
            }
            else                                                            //동작중이 아닐떈 창닫기 가능
            {
                e.Cancel = false;
                return;
            }
        }


    }
}
