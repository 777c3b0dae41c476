/*
 * Runs CSpiScan.StartCalibration against the native ADFspi library. Its ADFStub_ exports let each
 * test set device presence and status, then read back how many opens were made and the last
 * parameters passed. Every test sets the device state first, since that state lasts for the whole
 * process.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace CalibrationApp.Tests
{
    // The stand-in's device state is one per process; xunit runs the tests of one class one at a time.
    public class CSpiScanTests
    {
        [DllImport("ADFspi.dll")]
        private static extern void ADFStub_SetDevice(int present, int status);
        [DllImport("ADFspi.dll")]
        private static extern int ADFStub_OpenCount();
        [DllImport("ADFspi.dll")]
        private static extern void ADFStub_LastParameters(out CSpiScan.ADF_SETPARAMETERS param);

        [Fact]
        public void ReadyDeviceIsCalibratedAt200DpiOverTheWholeSheet()
        {
            ADFStub_SetDevice(1, 0);

            Assert.Equal(0, new CSpiScan().StartCalibration());

            // Returns the parameters from the most recent call, so it must come after
            // StartCalibration.
            ADFStub_LastParameters(out var param);
            Assert.Equal(2, param.nScanMode);
            Assert.Equal(200, param.nScanDPI);
            Assert.Equal(5, param.nScanSource);
            Assert.Equal((0, 0, 1696, 2338), (param.nScanArea_x1, param.nScanArea_y1, param.nScanArea_x2, param.nScanArea_y2));
            Assert.Equal((0, 0, 0), (param.nBrightness, param.nContrast, param.nFileFormat));
            Assert.False(param.bAutoBrightnessContrast || param.bUltrasonicDetect || param.bStopScanOverlap
                || param.bBlankPageRemoval || param.bPreviewScan);
        }

        [Fact]
        public void DeviceStatusNoPaperIsReturned()
        {
            ADFStub_SetDevice(1, 3);

            // A present device's nonzero status comes back unchanged as the result.
            Assert.Equal(3, new CSpiScan().StartCalibration());
        }

        [Fact]
        public void AbsentDeviceIsTriedFiveTimesAndReportedNotReady()
        {
            ADFStub_SetDevice(0, 0);

            // With no device present, StartCalibration tries to open five times and then returns
            // 8.
            Assert.Equal(8, new CSpiScan().StartCalibration());
            Assert.Equal(5, ADFStub_OpenCount());
        }
    }
}
