// Sends a burst of 3 frames from virtual channel 0 to virtual channel 1 at 500 kbit/s.
using System;
using canlibCLSNET;

Canlib.canInitializeLibrary();
Int32 tx = Canlib.canOpenChannel(0, Canlib.canOPEN_ACCEPT_VIRTUAL);
Int32 rx = Canlib.canOpenChannel(1, Canlib.canOPEN_ACCEPT_VIRTUAL);
Console.WriteLine($"canOpenChannel: {tx}, {rx}");

Console.WriteLine($"canSetBusParams 0: {Canlib.canSetBusParams(tx, Canlib.canBITRATE_500K, 0, 0, 0, 0, 0)}");
Console.WriteLine($"canSetBusParamsC200 1: {Canlib.canSetBusParamsC200(rx, 0x00, 0x1C)}");
Console.WriteLine($"canBusOn: {Canlib.canBusOn(tx)}, {Canlib.canBusOn(rx)}");

// canObjBufAllocate returns the new buffer's number, or a negative status.
Int32 buf = (Int32)Canlib.canObjBufAllocate(tx, Canlib.canOBJBUF_TYPE_PERIODIC_TX);
Console.WriteLine($"canObjBufAllocate 0: {buf}");
Console.WriteLine($"canObjBufSendBurst 0: {Canlib.canObjBufSendBurst(tx, buf, 3)}");
Console.WriteLine($"canReadSync 1: {Canlib.canReadSync(rx, 1000)}");

Console.WriteLine($"canClose: {Canlib.canClose(tx)}, {Canlib.canClose(rx)}");
Console.WriteLine($"canUnloadLibrary: {Canlib.canUnloadLibrary()}");
