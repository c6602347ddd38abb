/*
 * Checks traffic on the virtual bus, where a periodic object buffer on channel 0 sends frames to
 * channel 1. Delivery depends on bus state, bit rate, driver mode, acceptance filters and
 * auto-response buffers.
 */
using System;
using Xunit;
using static canlibCLSNET.Canlib;
using static canlibCLSNET.Canlib.canStatus;

namespace canlibCLSNET.Tests
{
    public class TrafficTests : CanlibTest
    {
        // Both channels on the bus at 500 kbit/s, set in two ways, with a periodic buffer on the first.
        readonly Int32 tx, rx, buf;

        public TrafficTests()
        {
            tx = Open(0);
            rx = Open(1);
            canSetBusParams(tx, canBITRATE_500K, 0, 0, 0, 0, 0);
            // With an 8 MHz clock, 0x00 and 0x1C give 8000000 / 1 / (3 + 12 + 1) = 500000 bit/s,
            // the same rate as canBITRATE_500K on tx.
            canSetBusParamsC200(rx, 0x00, 0x1C);
            canBusOn(tx);
            canBusOn(rx);
            // The first free slot is 0, so buf is 0.
            buf = (Int32)canObjBufAllocate(tx, canOBJBUF_TYPE_PERIODIC_TX);
        }

        // Whether a burst of one frame from tx reaches the receive queue of hnd, which is emptied.
        bool Delivered(Int32 hnd)
        {
            // The burst frame has identifier 0 and standard flags. The 10 ms wait is long enough
            // because a burst is queued before the call returns.
            canObjBufSendBurst(tx, buf, 1);
            bool received = canReadSync(hnd, 10) == canOK;
            canFlushReceiveQueue(hnd);
            return received;
        }

        [Fact]
        public void ABurstReachesTheOtherChannel()
        {
            Assert.Equal(canOK, canObjBufSendBurst(tx, buf, 3));
            // Reads leave frames in the queue, so each later wait finds the same identifier-0
            // frames at once.
            Assert.Equal(canOK, canReadSync(rx, 100));
            Assert.Equal(canOK, canWaitForEvent(rx, 100));
            Assert.Equal(canOK, canReadSyncSpecific(rx, 0, 100));
            Assert.Equal(canOK, canReadSyncSpecific(rx, CANID_WILDCARD, 100));
            // No frame with identifier 5 was sent.
            Assert.Equal(canERR_TIMEOUT, canReadSyncSpecific(rx, 5, 10));

            Assert.Equal(canOK, canFlushReceiveQueue(rx));
            Assert.Equal(canERR_TIMEOUT, canReadSync(rx, 10));
        }

        [Fact]
        public void FramesReachOnlyHandlesOnTheBusAtTheSameBitrate()
        {
            canSetBitrate(rx, canBITRATE_250K);
            // rx at 250 kbit/s does not match tx at 500 kbit/s; 500000 given as a plain rate
            // matches again.
            Assert.False(Delivered(rx));
            canSetBitrate(rx, 500000);
            Assert.True(Delivered(rx));

            canBusOff(rx);
            Assert.False(Delivered(rx));
            // canResetBus ends with the bus on, so rx receives again.
            canResetBus(rx);
            Assert.True(Delivered(rx));

            canSetBusOutputControl(tx, canDRIVER_SILENT);
            Assert.False(Delivered(rx));
            // A silent driver sends nothing, and tx never hears itself until self-reception is
            // set.
            Assert.False(Delivered(tx));
            canSetBusOutputControl(tx, canDRIVER_SELFRECEPTION);
            Assert.True(Delivered(tx));
        }

        [Fact]
        public void AcceptanceFilterKeepsFramesOutAndLetsThemIn()
        {
            canAccept(rx, 1, canFILTER_SET_CODE_STD);
            canAccept(rx, 0x7FF, canFILTER_SET_MASK_STD);
            // Identifier 0 against code 1 with mask 0x7FF leaves (0 ^ 1) & 0x7FF = 1, which is
            // nonzero, so the frame is refused.
            Assert.False(Delivered(rx));
            canAccept(rx, 0, canFILTER_SET_CODE_STD);
            Assert.True(Delivered(rx));

            canSetAcceptanceFilter(rx, 1, 0x7FF, 0);
            Assert.False(Delivered(rx));
            canSetAcceptanceFilter(rx, 0, 0, 0);
            canSetAcceptanceFilter(rx, 1, 0x7FF, 1);
            // Only the standard filter applies to this standard frame, so a strict extended filter
            // changes nothing.
            Assert.True(Delivered(rx));

            canAccept(rx, 0, canFILTER_REJECT);
            // A rejected identifier is refused even though the filter passes it, until
            // canFILTER_ACCEPT removes it.
            Assert.False(Delivered(rx));
            canAccept(rx, 0, canFILTER_ACCEPT);
            Assert.True(Delivered(rx));
            Assert.Equal(canERR_PARAM, canAccept(rx, 0, canFILTER_SET_MASK_EXT + 1));
        }

        [Fact]
        public void PeriodicBufferStopsAfterItsMessageCount()
        {
            // A periodic buffer cannot be enabled with a period of 0.
            Assert.Equal(canERR_PARAM, canObjBufEnable(tx, buf));
            // The driver divides the period by 1000, so 1000 gives a tick every 1 ms, and a count
            // of 1 stops it after one frame.
            canObjBufSetPeriod(tx, buf, 1000);
            canObjBufSetMsgCount(tx, buf, 1);
            Assert.Equal(canOK, canObjBufEnable(tx, buf));
            Assert.Equal(canOK, canReadSync(rx, 1000));

            canFlushReceiveQueue(rx);
            // The buffer has stopped, so no further frame arrives.
            Assert.Equal(canERR_TIMEOUT, canReadSync(rx, 50));
        }

        [Fact]
        public void AutoResponseBufferAnswersMatchingFramesAndWithRtrOnlyNoDataFrames()
        {
            Int32 answer = (Int32)canObjBufAllocate(rx, canOBJBUF_TYPE_AUTO_RESPONSE);
            // An allocated but disabled auto-response buffer does not answer, so tx receives
            // nothing.
            Assert.False(Delivered(tx));
            canObjBufEnable(rx, answer);
            // With code and mask 0 the buffer answers every frame, and the answer from rx reaches
            // tx.
            Assert.True(Delivered(tx));
            canObjBufSetFilter(rx, answer, 1, 0x7FF);
            Assert.False(Delivered(tx));
            canObjBufSetFilter(rx, answer, 0, 0x7FF);
            Assert.True(Delivered(tx));

            Assert.Equal(canOK, canObjBufSetFlags(rx, answer, canOBJBUF_AUTO_RESPONSE_RTR_ONLY));
            // The burst frame is a data frame, not a remote request, so the RTR-only buffer stays
            // silent.
            Assert.False(Delivered(tx));
            Assert.Equal(canERR_PARAM, canObjBufSetFlags(rx, answer, 2));
            // Bursts are only for periodic buffers.
            Assert.Equal(canERR_PARAM, canObjBufSendBurst(rx, answer, 1));
        }

        [Fact]
        public void ObjectBufferCallsRefuseWrongNumbersTypesAndBursts()
        {
            // Only slot 0 is allocated, so buf + 1 names no buffer.
            Assert.Equal(canERR_PARAM, canObjBufEnable(tx, buf + 1));
            Assert.Equal(canERR_PARAM, canObjBufAllocate(tx, 3));
            // 1024 is the longest burst accepted.
            Assert.Equal(canERR_PARAM, canObjBufSendBurst(tx, buf, 1025));
            Assert.Equal(canOK, canObjBufSendBurst(tx, buf, 1024));

            Assert.Equal(canOK, canObjBufFree(tx, buf));
            Assert.Equal(canERR_PARAM, canObjBufSetPeriod(tx, buf, 1000));
            // With buf freed, all 8 slots are free and are handed out in the order 0 to 7.
            for (Int32 i = 0; i < 8; i++)
                Assert.Equal((canStatus)i, canObjBufAllocate(tx, canOBJBUF_TYPE_PERIODIC_TX));
            Assert.Equal(canERR_NOHANDLES, canObjBufAllocate(tx, canOBJBUF_TYPE_AUTO_RESPONSE));
            Assert.Equal(canOK, canObjBufFreeAll(tx));
            Assert.Equal(canERR_PARAM, canObjBufFree(tx, 0));
        }
    }
}
