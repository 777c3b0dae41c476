/*
 * Plain stand-in for the scanner driver ADFspi.dll, which drives a device this machine lacks.
 * It exports the four calls that CSpiScan declares, and answers as the device would:
 * ADF_Open gives nonzero when the device is there, MnShadingScan gives the device's status
 * (0 done, 3 no paper, 6 cover open, 8 not ready). By default the device is there and the
 * scan gives 0. The ADFStub_ exports are for tests only: a test sets the device's state and
 * reads back what the stand-in was given; the program never calls them.
 * Built with gcc as a shared object named ADFspi.dll beside the tests.
 */
#include <string.h>

typedef struct
{
    int nScanMode;
    int nScanDPI;
    int nScanSource;
    int nScanArea_x1;
    int nScanArea_y1;
    int nScanArea_x2;
    int nScanArea_y2;
    int nBrightness;
    int nContrast;
    int bAutoBrightnessContrast;
    int bUltrasonicDetect;
    int bStopScanOverlap;
    int bBlankPageRemoval;
    int bPreviewScan;
    int nFileFormat;
} ADF_SETPARAMETERS;

static int devicePresent = 1;
static int scanStatus = 0;
static int openCount = 0;
static int opened = 0;
static ADF_SETPARAMETERS lastParameters;

int ADF_Open(void)
{
    openCount++;
    opened = devicePresent;
    return opened;
}

int ADF_Close(void)
{
    opened = 0;
    return 1;
}

int ADF_SetParameters(const unsigned short *strSavePath, const unsigned short *strSaveFilename,
                      ADF_SETPARAMETERS param)
{
    (void)strSavePath;
    (void)strSaveFilename;
    if (!opened)
        return 8;
    lastParameters = param;
    return 0;
}

int MnShadingScan(void)
{
    return opened ? scanStatus : 8;
}

/* Test-only: sets whether the device is there and the status its scan answers, and clears
   what the stand-in kept. */
void ADFStub_SetDevice(int present, int status)
{
    devicePresent = present;
    scanStatus = status;
    openCount = 0;
    opened = 0;
    memset(&lastParameters, 0, sizeof lastParameters);
}

/* Test-only: how many times ADF_Open was called since the last ADFStub_SetDevice. */
int ADFStub_OpenCount(void)
{
    return openCount;
}

/* Test-only: the parameters of the last ADF_SetParameters call. */
void ADFStub_LastParameters(ADF_SETPARAMETERS *out)
{
    *out = lastParameters;
}
