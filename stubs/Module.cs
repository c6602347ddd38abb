// Stand-in for the CAN bus driver whose C functions Canlib wraps. No driver or CAN hardware exists
// here, so this class does a driver's work for two virtual channels on one virtual bus, as
// shared/driver-stand-in.md describes. Its state is static and guarded by one lock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using static canlibCLSNET.Canlib;
using static canlibCLSNET.Canlib.canStatus;

namespace canlibCLSNET
{
    // The window handle type that canSetNotify passes as a pointer.
    internal struct HWND__
    {
    }

    internal static unsafe class Module
    {
        // The stand-in's own version.
        const Int32 major = 1;
        const Int32 minor = 0;

        // Object buffers a handle holds at most, and the longest burst.
        const Int32 bufferCount = 8;
        const UInt32 maxBurst = 1024;

        // Bit rates of the canBITRATE_ constants -1 to -9, in bit/s.
        static readonly Int32[] bitrates = { 1000000, 500000, 250000, 125000, 100000, 62500, 50000, 83333, 10000 };

        // An object buffer's frame: Canlib has no call that sets another.
        static readonly (Int32 id, UInt32 flags) bufferFrame = (0, canMSG_STD);

        static readonly object sync = new object();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static bool ready;
        static readonly Dictionary<Int32, Handle> handles = new Dictionary<Int32, Handle>();
        static readonly Dictionary<nint, HashSet<Int32>> domains = new Dictionary<nint, HashSet<Int32>>();
        static readonly List<(Int32 channel, Int32 bitrate)> entries = new List<(Int32 channel, Int32 bitrate)>();

        class Handle
        {
            public Int32 channel;
            public bool exclusive;
            public bool onBus;
            public Int32 bitrate;
            public UInt32 driver = canDRIVER_NORMAL;
            public nint window;
            public UInt32 notifyFlags;
            public Int64 start = clock.ElapsedMilliseconds;
            // Acceptance filter: index 0 standard, 1 extended.
            public readonly UInt32[] code = new UInt32[2];
            public readonly UInt32[] mask = new UInt32[2];
            public readonly HashSet<Int32> rejected = new HashSet<Int32>();
            public readonly List<(Int32 id, UInt32 flags)> queue = new List<(Int32 id, UInt32 flags)>();
            public readonly ObjBuf[] buffers = new ObjBuf[bufferCount];

            public bool Passes((Int32 id, UInt32 flags) frame)
            {
                Int32 i = (frame.flags & canMSG_EXT) != 0 ? 1 : 0;
                return !rejected.Contains(frame.id) && Match(frame.id, code[i], mask[i]);
            }
        }

        class ObjBuf
        {
            public Int32 type;
            public UInt32 code, mask, flags, period, count, sent;
            public bool enabled;
            public Timer timer;
        }

        static bool Match(Int32 id, UInt32 code, UInt32 mask) => (((UInt32)id ^ code) & mask) == 0;

        // Runs f under the lock once the library is initialized.
        static canStatus Ready(Func<canStatus> f)
        {
            lock (sync)
                return ready ? f() : canERR_NOTINITIALIZED;
        }

        // Runs f on an open handle.
        static canStatus OnHandle(Int32 hnd, Func<Handle, canStatus> f) =>
            Ready(() => handles.TryGetValue(hnd, out Handle h) ? f(h) : canERR_INVHANDLE);

        // Runs f on an object buffer allocated on an open handle.
        static canStatus OnBuffer(Int32 hnd, Int32 idx, Func<Handle, ObjBuf, canStatus> f) =>
            OnHandle(hnd, h => idx >= 0 && idx < bufferCount && h.buffers[idx] != null ? f(h, h.buffers[idx]) : canERR_PARAM);

        // Runs f for an index inside the list of parameter entries.
        static canStatus OnEntry(Int32 index, Func<canStatus> f) =>
            Ready(() => index >= 0 && index < entries.Count ? f() : canERR_PARAM);

        // canERR_PARAM when the arguments are not valid, else canOK after doing a.
        static canStatus Check(bool valid, Action a = null)
        {
            if (!valid)
                return canERR_PARAM;
            a?.Invoke();
            return canOK;
        }

        static canStatus OK(Action a) => Check(true, a);

        // The bit rate that a canBITRATE_ constant or a positive bit rate names, else 0.
        static Int32 Rate(Int32 freq) =>
            freq > 0 ? freq : freq < 0 && freq >= canBITRATE_10K ? bitrates[-freq - 1] : 0;

        // As Rate, with the timing that a positive bit rate needs checked.
        static Int32 Rate(Int32 freq, UInt32 tseg1, UInt32 tseg2, UInt32 sjw, UInt32 noSamp) =>
            freq > 0 && (tseg1 < 1 || tseg1 > 16 || tseg2 < 1 || tseg2 > 8 || sjw < 1 || sjw > 4 || noSamp != 1 && noSamp != 3)
                ? 0 : Rate(freq);

        static canStatus SetRate(Int32 rate, Action<Int32> set) => Check(rate != 0, () => set(rate));

        //
        // Library
        //

        public static void canInitializeLibrary()
        {
            lock (sync)
                ready = true;
        }

        public static canStatus canUnloadLibrary()
        {
            lock (sync)
            {
                foreach (Int32 hnd in new List<Int32>(handles.Keys))
                    canClose(hnd);
                domains.Clear();
                ready = false;
                return canOK;
            }
        }

        public static UInt16 canGetVersion() => major << 8 | minor;

        public static UInt32 canGetVersionEx(UInt32 item) => item switch
        {
            canVERSION_CANLIB32_VERSION or canVERSION_CANLIB32_PRODVER => canGetVersion(),
            canVERSION_CANLIB32_PRODVER32 => major << 16 | minor << 8,
            _ => 0
        };

        public static Int32 canProbeVersion(Int32 hnd, Int32 wantMajor, Int32 wantMinor, Int32 oem_id, UInt32 flags)
        {
            lock (sync)
            {
                if (!ready || !handles.ContainsKey(hnd) || oem_id != 0)
                    return 0;
                Int32 order = (major, minor).CompareTo((wantMajor, wantMinor));
                return order == 0 || order > 0 && (flags & canVERSION_DONT_ACCEPT_LATER) == 0 ? 1 : 0;
            }
        }

        //
        // Channels and handles
        //

        public static Int32 canOpenChannel(Int32 channel, Int32 flags) => (Int32)Ready(() =>
        {
            if (channel < 0 || channel > 1 || (flags & canOPEN_ACCEPT_VIRTUAL) == 0)
                return canERR_NOTFOUND;
            bool exclusive = (flags & canOPEN_EXCLUSIVE) != 0;
            foreach (Handle other in handles.Values)
                if (other.channel == channel && (exclusive || other.exclusive && (flags & canOPEN_OVERRIDE_EXCLUSIVE) == 0))
                    return canERR_NOCHANNELS;
            Int32 hnd = 0;
            while (handles.ContainsKey(hnd))
                hnd++;
            handles[hnd] = new Handle { channel = channel, exclusive = exclusive };
            return (canStatus)hnd;
        });

        public static canStatus canClose(Int32 hnd) => OnHandle(hnd, h =>
        {
            canObjBufFreeAll(hnd);
            foreach (HashSet<Int32> members in domains.Values)
                members.Remove(hnd);
            handles.Remove(hnd);
            return canOK;
        });

        //
        // Bus settings
        //

        public static canStatus canSetBusParams(Int32 hnd, Int32 freq, UInt32 tseg1, UInt32 tseg2,
                                                UInt32 sjw, UInt32 noSamp, UInt32 syncmode) =>
            OnHandle(hnd, h => SetRate(Rate(freq, tseg1, tseg2, sjw, noSamp), r => h.bitrate = r));

        public static canStatus canSetBitrate(Int32 hnd, Int32 bitrate) =>
            OnHandle(hnd, h => SetRate(Rate(bitrate), r => h.bitrate = r));

        // The bit rate of an 8 MHz CAN clock with the two bus timing register bytes.
        public static canStatus canSetBusParamsC200(Int32 hnd, Byte btr0, Byte btr1) =>
            OnHandle(hnd, h => SetRate(8000000 / ((btr0 & 0x3F) + 1) / (3 + (btr1 & 0x0F) + ((btr1 >> 4) & 7)), r => h.bitrate = r));

        public static canStatus canSetBusOutputControl(Int32 hnd, UInt32 drivertype) =>
            OnHandle(hnd, h => Check(drivertype is canDRIVER_OFF or canDRIVER_SILENT or canDRIVER_NORMAL or canDRIVER_SELFRECEPTION,
                                     () => h.driver = drivertype));

        /// <summary>
        /// Only checks the two values and stores neither, whereas the real call switches the
        /// transceiver to the given line mode.
        /// </summary>
        public static canStatus canSetDriverMode(Int32 hnd, Int32 lineMode, Int32 resNet) =>
            OnHandle(hnd, h => Check((lineMode == canTRANSCEIVER_LINEMODE_NA
                                      || lineMode >= canTRANSCEIVER_LINEMODE_SWC_SLEEP && lineMode <= canTRANSCEIVER_LINEMODE_OEM4)
                                     && resNet >= canTRANSCEIVER_RESNET_NA && resNet <= canTRANSCEIVER_RESNET_SLAVE));

        public static canStatus canBusOn(Int32 hnd) => OnHandle(hnd, h => OK(() => h.onBus = true));

        public static canStatus canBusOff(Int32 hnd) => OnHandle(hnd, h => OK(() => h.onBus = false));

        public static canStatus canResetBus(Int32 hnd) => OnHandle(hnd, h =>
        {
            canBusOff(hnd);
            return canBusOn(hnd);
        });

        //
        // Other per-handle calls
        //

        // No window messages are posted: there is no window system here.
        public static canStatus canSetNotify(Int32 hnd, HWND__* window, UInt32 flags)
        {
            nint w = (nint)window;
            return OnHandle(hnd, h => OK(() =>
            {
                h.window = w;
                h.notifyFlags = flags;
            }));
        }

        public static UInt32 canReadTimer(Int32 hnd)
        {
            lock (sync)
                return ready && handles.TryGetValue(hnd, out Handle h) ? (UInt32)(clock.ElapsedMilliseconds - h.start) : 0;
        }

        /// <summary>
        /// Only checks the handle, whereas the real call asks the device for a fresh chip status.
        /// </summary>
        public static canStatus canRequestChipStatus(Int32 hnd) => OnHandle(hnd, h => canOK);

        /// <summary>
        /// Only checks the handle, whereas the real call asks the device for updated bus
        /// statistics.
        /// </summary>
        public static canStatus canRequestBusStatistics(Int32 hnd) => OnHandle(hnd, h => canOK);

        /// <summary>
        /// Ignores freq and duration and makes no sound, unlike the real call, which makes the
        /// device beep.
        /// </summary>
        public static canStatus kvBeep(Int32 hnd, Int32 freq, UInt32 duration) => OnHandle(hnd, h => canOK);

        /// <summary>
        /// Checks only the action code and ignores timeout. No LEDs change, unlike the real call,
        /// which flashes the device's LEDs.
        /// </summary>
        public static canStatus kvFlashLeds(Int32 hnd, Int32 action, Int32 timeout) =>
            OnHandle(hnd, h => Check(action >= kvLED_ACTION_ALL_LEDS_ON && action <= kvLED_ACTION_LED_3_OFF));

        // Frames leave at once, so the transmit queue is always empty.
        public static canStatus canWriteSync(Int32 hnd, UInt32 timeout) => OnHandle(hnd, h => canOK);

        public static canStatus canFlushTransmitQueue(Int32 hnd) => OnHandle(hnd, h => canOK);

        //
        // Bus traffic
        //

        // Puts a frame sent from handle s into the receive queue of every handle that it reaches,
        // and lets their auto-response buffers answer it, unless it is an answer itself.
        static void Send(Handle s, (Int32 id, UInt32 flags) frame, bool answer)
        {
            if (!s.onBus || s.driver == canDRIVER_SILENT || s.driver == canDRIVER_OFF)
                return;
            foreach (Handle r in handles.Values)
            {
                bool reaches = r == s ? s.driver == canDRIVER_SELFRECEPTION
                                      : r.onBus && r.bitrate == s.bitrate && r.driver != canDRIVER_OFF;
                if (!reaches || !r.Passes(frame))
                    continue;
                r.queue.Add(frame);
                foreach (ObjBuf b in r.buffers)
                    if (!answer && b != null && b.enabled && b.type == canOBJBUF_TYPE_AUTO_RESPONSE
                        && Match(frame.id, b.code, b.mask)
                        && ((b.flags & canOBJBUF_AUTO_RESPONSE_RTR_ONLY) == 0 || (frame.flags & canMSG_RTR) != 0))
                        Send(r, bufferFrame, true);
            }
            Monitor.PulseAll(sync);
        }

        public static canStatus canAccept(Int32 hnd, Int32 envelope, UInt32 flag) => OnHandle(hnd, h =>
        {
            switch (flag)
            {
                case canFILTER_SET_CODE_STD: h.code[0] = (UInt32)envelope; break;
                case canFILTER_SET_MASK_STD: h.mask[0] = (UInt32)envelope; break;
                case canFILTER_SET_CODE_EXT: h.code[1] = (UInt32)envelope; break;
                case canFILTER_SET_MASK_EXT: h.mask[1] = (UInt32)envelope; break;
                case canFILTER_REJECT: h.rejected.Add(envelope); break;
                case canFILTER_ACCEPT: h.rejected.Remove(envelope); break;
                default: return canERR_PARAM;
            }
            return canOK;
        });

        public static canStatus canSetAcceptanceFilter(Int32 hnd, UInt32 code, UInt32 mask, Int32 is_extended) =>
            OnHandle(hnd, h => OK(() =>
            {
                Int32 i = is_extended != 0 ? 1 : 0;
                h.code[i] = code;
                h.mask[i] = mask;
            }));

        // canOK once the receive queue holds a frame with that identifier, canERR_TIMEOUT after
        // timeout milliseconds without one. The frame stays in the queue.
        static canStatus Wait(Int32 hnd, Int32 id, UInt32 timeout) => OnHandle(hnd, h =>
        {
            Int64 end = clock.ElapsedMilliseconds + timeout;
            while (!h.queue.Exists(f => id == CANID_WILDCARD || f.id == id))
            {
                Int64 left = end - clock.ElapsedMilliseconds;
                if (left <= 0)
                    return canERR_TIMEOUT;
                Monitor.Wait(sync, (Int32)Math.Min(left, Int32.MaxValue));
            }
            return canOK;
        });

        public static canStatus canReadSync(Int32 hnd, UInt32 timeout) => Wait(hnd, CANID_WILDCARD, timeout);

        public static canStatus canReadSyncSpecific(Int32 hnd, Int32 id, UInt32 timeout) => Wait(hnd, id, timeout);

        public static canStatus canWaitForEvent(Int32 hnd, UInt32 timeout) => Wait(hnd, CANID_WILDCARD, timeout);

        public static canStatus canFlushReceiveQueue(Int32 hnd) => OnHandle(hnd, h => OK(h.queue.Clear));

        //
        // Object buffers
        //

        public static canStatus canObjBufAllocate(Int32 hnd, Int32 type) => OnHandle(hnd, h =>
        {
            if (type != canOBJBUF_TYPE_AUTO_RESPONSE && type != canOBJBUF_TYPE_PERIODIC_TX)
                return canERR_PARAM;
            Int32 idx = Array.IndexOf(h.buffers, null);
            if (idx < 0)
                return canERR_NOHANDLES;
            h.buffers[idx] = new ObjBuf { type = type };
            return (canStatus)idx;
        });

        static void Stop(ObjBuf b)
        {
            b.enabled = false;
            b.timer?.Dispose();
            b.timer = null;
        }

        public static canStatus canObjBufFree(Int32 hnd, Int32 idx) => OnBuffer(hnd, idx, (h, b) => OK(() =>
        {
            Stop(b);
            h.buffers[idx] = null;
        }));

        public static canStatus canObjBufFreeAll(Int32 hnd) => OnHandle(hnd, h =>
        {
            for (Int32 idx = 0; idx < bufferCount; idx++)
                canObjBufFree(hnd, idx);
            return canOK;
        });

        public static canStatus canObjBufSetFilter(Int32 hnd, Int32 idx, UInt32 code, UInt32 mask) =>
            OnBuffer(hnd, idx, (h, b) => OK(() =>
            {
                b.code = code;
                b.mask = mask;
            }));

        public static canStatus canObjBufSetFlags(Int32 hnd, Int32 idx, UInt32 flags) =>
            OnBuffer(hnd, idx, (h, b) => Check(flags == 0 || flags == canOBJBUF_AUTO_RESPONSE_RTR_ONLY, () => b.flags = flags));

        public static canStatus canObjBufSetPeriod(Int32 hnd, Int32 idx, UInt32 period) =>
            OnBuffer(hnd, idx, (h, b) => OK(() => b.period = period));

        public static canStatus canObjBufSetMsgCount(Int32 hnd, Int32 idx, UInt32 count) =>
            OnBuffer(hnd, idx, (h, b) => OK(() => b.count = count));

        // An auto-response buffer starts answering; a periodic one sends its frame every period
        // (at least 1 ms) on a timer, until its message count is reached.
        public static canStatus canObjBufEnable(Int32 hnd, Int32 idx) => OnBuffer(hnd, idx, (h, b) =>
        {
            if (b.type == canOBJBUF_TYPE_PERIODIC_TX && b.period == 0)
                return canERR_PARAM;
            Stop(b);
            b.enabled = true;
            if (b.type == canOBJBUF_TYPE_PERIODIC_TX)
            {
                b.sent = 0;
                Int32 ms = (Int32)Math.Max(1, b.period / 1000);
                Timer timer = null;
                timer = b.timer = new Timer(_ => Tick(h, b, timer), null, ms, ms);
            }
            return canOK;
        });

        static void Tick(Handle h, ObjBuf b, Timer timer)
        {
            lock (sync)
            {
                if (b.timer != timer)
                    return;
                Send(h, bufferFrame, false);
                if (++b.sent == b.count)
                    Stop(b);
            }
        }

        public static canStatus canObjBufDisable(Int32 hnd, Int32 idx) => OnBuffer(hnd, idx, (h, b) => OK(() => Stop(b)));

        public static canStatus canObjBufSendBurst(Int32 hnd, Int32 idx, UInt32 burstlen) =>
            OnBuffer(hnd, idx, (h, b) => Check(b.type == canOBJBUF_TYPE_PERIODIC_TX && burstlen <= maxBurst, () =>
            {
                for (UInt32 i = 0; i < burstlen; i++)
                    Send(h, bufferFrame, false);
            }));

        //
        // Parameter entries
        //

        public static canStatus canParamCreateNewEntry() => Ready(() =>
        {
            entries.Add((0, 0));
            return (canStatus)(entries.Count - 1);
        });

        public static canStatus canParamGetCount() => Ready(() => (canStatus)entries.Count);

        public static canStatus canParamDeleteEntry(Int32 index) => OnEntry(index, () => OK(() => entries.RemoveAt(index)));

        public static canStatus canParamSwapEntries(Int32 index1, Int32 index2) =>
            OnEntry(index1, () => OnEntry(index2, () => OK(() => (entries[index1], entries[index2]) = (entries[index2], entries[index1]))));

        public static canStatus canParamGetChannelNumber(Int32 index) => OnEntry(index, () => (canStatus)entries[index].channel);

        public static canStatus canParamSetChannelNumber(Int32 index, Int32 channel) =>
            OnEntry(index, () => OK(() => entries[index] = (channel, entries[index].bitrate)));

        public static canStatus canParamSetBusParams(Int32 index, Int32 bitrate, UInt32 tseg1, UInt32 tseg2,
                                                     UInt32 sjw, UInt32 noSamp) =>
            OnEntry(index, () => SetRate(Rate(bitrate, tseg1, tseg2, sjw, noSamp),
                                         r => entries[index] = (entries[index].channel, r)));

        /// <summary>
        /// Saves nothing, whereas the real call writes the entries to persistent storage.
        /// </summary>
        public static canStatus canParamCommitChanges() => Ready(() => canOK);

        //
        // Time domains, keyed by the pointer value that the caller passes
        //

        static bool Holds(nint domain) => domains.TryGetValue(domain, out HashSet<Int32> members) && members.Count > 0;

        public static canStatus kvTimeDomainAddHandle(void* domain, Int32 hnd)
        {
            nint d = (nint)domain;
            return OnHandle(hnd, h => Check(d != 0, () =>
            {
                if (!domains.ContainsKey(d))
                    domains[d] = new HashSet<Int32>();
                domains[d].Add(hnd);
            }));
        }

        public static canStatus kvTimeDomainRemoveHandle(void* domain, Int32 hnd)
        {
            nint d = (nint)domain;
            return Ready(() => Check(domains.TryGetValue(d, out HashSet<Int32> members) && members.Remove(hnd)));
        }

        // Restarts canReadTimer of every handle in the domain.
        public static canStatus kvTimeDomainResetTime(void* domain)
        {
            nint d = (nint)domain;
            return Ready(() => Check(Holds(d), () =>
            {
                foreach (Int32 hnd in domains[d])
                    handles[hnd].start = clock.ElapsedMilliseconds;
            }));
        }

        public static canStatus kvTimeDomainDelete(void* domain)
        {
            nint d = (nint)domain;
            return Ready(() => Check(Holds(d), () => domains.Remove(d)));
        }
    }
}
