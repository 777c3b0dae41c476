/*
 * Wraps a native scanner driver and runs one shading scan. StartCalibration opens the device with
 * retries, fills a sequentially laid out parameter struct, passes it to the driver, runs the
 * shading scan, closes the device and returns the scan's status code. The struct's field order and
 * types define what the native side reads, so they must stay in step with the driver.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CalibrationApp
{
    internal class CSpiScan
    {
        #region
        /// <summary>
        /// Sequential layout keeps the declared field order when marshaled. The bool fields marshal
        /// by default as 4-byte Win32 BOOL values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ADF_SETPARAMETERS
        {
            public int nScanMode;
            public int nScanDPI;
            public int nScanSource;
            public int nScanArea_x1;
            public int nScanArea_y1;
            public int nScanArea_x2;
            public int nScanArea_y2;
            public int nBrightness;
            public int nContrast;
            public bool bAutoBrightnessContrast;
            public bool bUltrasonicDetect;
            public bool bStopScanOverlap;
            public bool bBlankPageRemoval;
            public bool bPreviewScan;
            public int nFileFormat;
        };
        [DllImport("ADFspi.dll", CharSet = CharSet.Auto)]
        public static extern int ADF_Open();
        [DllImport("ADFspi.dll", CharSet = CharSet.Auto)]
        public static extern int ADF_Close();
        [DllImport("ADFspi.dll", CharSet = CharSet.Unicode)]
        public static extern int ADF_SetParameters(string strSavePath, string strSaveFilename, ADF_SETPARAMETERS param);
        [DllImport("ADFspi.dll", CharSet = CharSet.Auto)]
        public static extern int MnShadingScan();

        #endregion
        /// <summary>
        /// Returns the shading scan's code unchanged. The caller treats 0 as success and shows
        /// messages for 3, 6 and 8.
        /// </summary>
        public int StartCalibration()
        {
            int nCount, nRet;
            ADF_SETPARAMETERS stParam = new ADF_SETPARAMETERS();
            try
            {
                nRet = 0;
                nCount = 0;
                Int32 i;
                // Up to five open attempts, 200 ms apart. A nonzero ADF_Open result counts as
                // opened. After the fifth failure the method returns 8 (not ready).
                for (i = 0; i < 5; i++)                 // Retry count
                {
                    if (ADF_Open() != 0)
                        break;
                    // A failed open is followed by a close before the next attempt.
                    ADF_Close();
                    nCount = nCount + 1;
                    System.Threading.Thread.Sleep(200);
                    if (nCount == 5)
                        return 8;
                }

                stParam.nScanSource = 5;
                stParam.nScanMode = 2;
                stParam.nScanDPI = 200;
                Int32 width = 850;
                Int32 height = 1169;
                stParam.nScanArea_x1 = 0;
                stParam.nScanArea_y1 = 0;
                // Integer division throughout: the DPI factor is 200 / 100 = 2. Width: 850 * 2 =
                // 1700, / 8 = 212, * 8 = 1696, so x2 is always a multiple of 8.
                stParam.nScanArea_x2 = width * (stParam.nScanDPI / 100) / 8 * 8;
                // Height is not rounded: 1169 * 2 = 2338.
                stParam.nScanArea_y2 = height * (stParam.nScanDPI / 100);
                stParam.nBrightness = 0;
                stParam.nContrast = 0;
                stParam.bAutoBrightnessContrast = false;
                stParam.bUltrasonicDetect = false;
                stParam.bStopScanOverlap = false;
                stParam.bBlankPageRemoval = false;
                stParam.bPreviewScan = false;
                stParam.nFileFormat = 0;

                // Null save path and file name are passed. This return value is replaced by the
                // scan result on the next step.
                nRet = ADF_SetParameters(null, null, stParam);

                nRet = MnShadingScan();


                // Close comes after the scan so the device is released before the status is
                // returned.
                ADF_Close();
                return nRet;
            }
            catch (Exception Ex)
            {
                // Any exception, a missing driver for one, also yields 8 (not ready).
                return 8;
            }
        }
    }
}
