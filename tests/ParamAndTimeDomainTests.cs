/*
 * Checks the parameter entry list and time domains. Entries are made, set, swapped and deleted by
 * index, and a domain groups handles whose timers restart together.
 */
using System;
using System.Threading;
using Xunit;
using static canlibCLSNET.Canlib;
using static canlibCLSNET.Canlib.canStatus;

namespace canlibCLSNET.Tests
{
    public class ParamAndTimeDomainTests : CanlibTest
    {
        [Fact]
        public void ParamEntriesAreCreatedSetSwappedAndDeleted()
        {
            // Entries survive canUnloadLibrary, so the test counts from whatever earlier tests
            // left.
            Int32 count = (Int32)canParamGetCount();
            Int32 first = (Int32)canParamCreateNewEntry(), second = (Int32)canParamCreateNewEntry();
            Assert.Equal((canStatus)(count + 2), canParamGetCount());
            Assert.Equal(canOK, canParamSetChannelNumber(first, 1));
            Assert.Equal(canOK, canParamSetBusParams(second, 500000, 4, 3, 1, 1));
            Assert.Equal((canStatus)1, canParamGetChannelNumber(first));
            // Setting bus params changes only the bit rate, so the second entry keeps channel 0.
            Assert.Equal((canStatus)0, canParamGetChannelNumber(second));

            Assert.Equal(canOK, canParamSwapEntries(first, second));
            Assert.Equal((canStatus)0, canParamGetChannelNumber(first));
            Assert.Equal((canStatus)1, canParamGetChannelNumber(second));
            Assert.Equal(canOK, canParamDeleteEntry(first));
            // Deleting an entry shifts the later ones down, so index first now holds the swapped
            // entry with channel 1 and index second is past the end.
            Assert.Equal((canStatus)1, canParamGetChannelNumber(first));
            Assert.Equal(canOK, canParamCommitChanges());

            Assert.Equal(canERR_PARAM, canParamGetChannelNumber(second));
            Assert.Equal(canERR_PARAM, canParamSwapEntries(first, -1));
            // A tseg1 of 0 is outside 1 to 16, so a positive rate is refused.
            Assert.Equal(canERR_PARAM, canParamSetBusParams(first, 500000, 0, 3, 1, 1));
        }

        [Fact]
        public void TimeDomainResetsTheTimersOfItsHandles()
        {
            Object domain = (nint)1;
            Assert.Equal(canERR_PARAM, kvTimeDomainAddHandle(1, 0));
            canUnloadLibrary();
            Assert.Equal(canERR_NOTINITIALIZED, kvTimeDomainAddHandle(domain, 0));
            canInitializeLibrary();

            Int32 a = Open(0), b = Open(1);
            Assert.Equal(canOK, kvTimeDomainAddHandle(domain, a));
            Assert.Equal(canOK, kvTimeDomainAddHandle(domain, b));
            Thread.Sleep(30);
            Int64 timeA = canReadTimer(a), timeB = canReadTimer(b);
            Assert.Equal(canOK, kvTimeDomainResetTime(domain));
            // The reset restarts both timers, so after 30 ms of sleep each reads less than before.
            Assert.True(canReadTimer(a) < timeA);
            Assert.True(canReadTimer(b) < timeB);

            Assert.Equal(canOK, kvTimeDomainRemoveHandle(domain, b));
            // b is no longer a member, so a second removal finds nothing.
            Assert.Equal(canERR_PARAM, kvTimeDomainRemoveHandle(domain, b));
            canClose(b);
            Assert.Equal(canERR_INVHANDLE, kvTimeDomainAddHandle(domain, b));
            Assert.Equal(canOK, kvTimeDomainDelete(domain));
            // Once deleted, the domain holds no handles and the reset is refused.
            Assert.Equal(canERR_PARAM, kvTimeDomainResetTime(domain));
        }
    }
}
