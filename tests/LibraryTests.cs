/*
 * Checks the driver's library-wide rules: calls fail until the library is initialized, version
 * probing, which channels and handles can be opened, bus parameter and mode validation,
 * handle-only calls, the per-handle timer and the status helpers. Each test runs on its own
 * freshly initialized library through the CanlibTest base.
 */
using System;
using System.Threading;
using Xunit;
using static canlibCLSNET.Canlib;
using static canlibCLSNET.Canlib.canStatus;

namespace canlibCLSNET.Tests
{
    public class LibraryTests : CanlibTest
    {
        [Fact]
        public void CallsAnswerOnlyWhileTheLibraryIsInitialized()
        {
            Int32 hnd = Open(0);
            // Unloading closes every handle, so hnd stays invalid even after the library is
            // initialized again.
            Assert.Equal(canOK, canUnloadLibrary());
            Assert.Equal((Int32)canERR_NOTINITIALIZED, Open(0));
            Assert.Equal(canERR_NOTINITIALIZED, canBusOn(hnd));

            canInitializeLibrary();
            // The handle opened before the unload is gone, so the call now fails on the handle
            // rather than on initialization.
            Assert.Equal(canERR_INVHANDLE, canBusOn(hnd));
        }

        [Fact]
        public void ProbeVersionAcceptsTheDriversOwnVersionAndRefusesALaterOne()
        {
            Int32 hnd = Open(0);
            Int32 version = canGetVersion();
            // With the driver's version 1.0 this packs to 0x0100 = 256, so major is 1 and minor 0,
            // and PRODVER32 expects 0x010000.
            Int32 major = version >> 8, minor = version & 0xFF;
            Assert.Equal(version, canGetVersionEx(canVERSION_CANLIB32_PRODVER));
            Assert.Equal(major << 16 | minor << 8, canGetVersionEx(canVERSION_CANLIB32_PRODVER32));

            Assert.Equal(1, canProbeVersion(hnd, major, minor, 0, canVERSION_DONT_ACCEPT_LATER));
            // Asking for an older major is accepted unless canVERSION_DONT_ACCEPT_LATER forbids a
            // newer driver.
            Assert.Equal(1, canProbeVersion(hnd, major - 1, minor, 0, 0));
            Assert.Equal(0, canProbeVersion(hnd, major - 1, minor, 0, canVERSION_DONT_ACCEPT_LATER));
            // A request for minor + 1 names a newer version than the driver has, which is refused
            // whatever the flags.
            Assert.Equal(0, canProbeVersion(hnd, major, minor + 1, 0, 0));
            // Any nonzero oem_id is refused, as is a handle that was never opened.
            Assert.Equal(0, canProbeVersion(hnd, major, minor, 1, 0));
            Assert.Equal(0, canProbeVersion(hnd + 1, major, minor, 0, 0));
        }

        [Fact]
        public void BothVirtualChannelsOpenWithinTheirRules()
        {
            // Handles are the lowest free numbers, so the first two opens get 0 and 1.
            Assert.Equal(0, Open(0));
            Assert.Equal(1, Open(1));
            Assert.Equal((Int32)canERR_NOTFOUND, Open(2));
            Assert.Equal((Int32)canERR_NOTFOUND, canOpenChannel(0, 0));
            // An exclusive open fails while channel 1 already has an open handle.
            Assert.Equal((Int32)canERR_NOCHANNELS, canOpenChannel(1, canOPEN_ACCEPT_VIRTUAL | canOPEN_EXCLUSIVE));

            Assert.Equal(canOK, canClose(1));
            Assert.Equal(canERR_INVHANDLE, canClose(1));
            // After the close, number 1 is free again and is reused for the exclusive handle.
            Assert.Equal(1, canOpenChannel(1, canOPEN_ACCEPT_VIRTUAL | canOPEN_EXCLUSIVE));
            Assert.Equal((Int32)canERR_NOCHANNELS, Open(1));
            // canOPEN_OVERRIDE_EXCLUSIVE gets past the exclusive handle, and gets the next free
            // number, 2.
            Assert.Equal(2, canOpenChannel(1, canOPEN_ACCEPT_VIRTUAL | canOPEN_OVERRIDE_EXCLUSIVE));
        }

        [Fact]
        public void BusParamsTakeBitrateConstantsAndValidTimingOnly()
        {
            Int32 hnd = Open(0);
            // Timing arguments are checked only for a positive bit rate, so zeros pass with a
            // canBITRATE_ constant.
            Assert.Equal(canOK, canSetBusParams(hnd, canBITRATE_500K, 0, 0, 0, 0, 0));
            Assert.Equal(canOK, canSetBusParams(hnd, 500000, 4, 3, 1, 1, 0));
            // A tseg1 of -1 lies outside 1 to 16.
            Assert.Equal(canERR_PARAM, canSetBusParams(hnd, 500000, -1, 3, 1, 1, 0));
            // One below the last canBITRATE_ constant names no table entry, and neither does a
            // rate of 0.
            Assert.Equal(canERR_PARAM, canSetBusParams(hnd, canBITRATE_10K - 1, 0, 0, 0, 0, 0));
            Assert.Equal(canOK, canSetBitrate(hnd, canBITRATE_250K));
            Assert.Equal(canERR_PARAM, canSetBitrate(hnd, 0));
        }

        [Fact]
        public void DriverAndTransceiverModesTakeTheirValuesOnly()
        {
            Int32 hnd = Open(0);
            Assert.Equal(canOK, canSetBusOutputControl(hnd, canDRIVER_SILENT));
            // 2 is not one of the four driver types accepted, and line mode 1 and resNet 4 fall
            // outside their ranges.
            Assert.Equal(canERR_PARAM, canSetBusOutputControl(hnd, 2));
            Assert.Equal(canOK, canSetDriverMode(hnd, canTRANSCEIVER_LINEMODE_NORMAL, canTRANSCEIVER_RESNET_NA));
            Assert.Equal(canERR_PARAM, canSetDriverMode(hnd, 1, canTRANSCEIVER_RESNET_NA));
            Assert.Equal(canERR_PARAM, canSetDriverMode(hnd, canTRANSCEIVER_LINEMODE_NORMAL, 4));
        }

        [Fact]
        public void HandleCallsAnswerOkForAnOpenHandleAndInvHandleForAClosedOne()
        {
            Func<Int32, canStatus>[] calls =
            {
                canBusOn, canBusOff, canResetBus, canRequestChipStatus, canRequestBusStatistics, canFlushTransmitQueue,
                h => canSetNotify(h, IntPtr.Zero, canNOTIFY_RX),
                h => kvBeep(h, 1000, 10),
                h => kvFlashLeds(h, kvLED_ACTION_LED_3_OFF, 100),
                h => canWriteSync(h, 10)
            };
            Int32 hnd = Open(0);
            Assert.All(calls, call => Assert.Equal(canOK, call(hnd)));
            // One past the last LED action is refused even on an open handle.
            Assert.Equal(canERR_PARAM, kvFlashLeds(hnd, kvLED_ACTION_LED_3_OFF + 1, 100));

            canClose(hnd);
            Assert.All(calls, call => Assert.Equal(canERR_INVHANDLE, call(hnd)));
        }

        [Fact]
        public void ReadTimerGrowsWhileAHandleStaysOpen()
        {
            Int32 hnd = Open(0);
            Int64 first = canReadTimer(hnd);
            Thread.Sleep(20);
            Assert.True(canReadTimer(hnd) > first);
        }

        /// <summary>
        /// Success means exactly canOK: the positive value 1 counts as a failure, just as the
        /// negative error codes do.
        /// </summary>
        [Fact]
        public void StatusSuccessIsCanOkOnlyAndFailureItsComplement()
        {
            Assert.Equal(1, CANSTATUS_SUCCESS((Int32)canOK));
            Assert.Equal(0, CANSTATUS_SUCCESS((Int32)canERR_PARAM));
            Assert.Equal(0, CANSTATUS_SUCCESS(1));
            Assert.Equal(0, CANSTATUS_FAILURE((Int32)canOK));
            Assert.Equal(1, CANSTATUS_FAILURE((Int32)canERR_PARAM));
            Assert.Equal(1, CANSTATUS_FAILURE(1));
        }
    }
}
