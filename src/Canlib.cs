using System;
using System.Runtime.InteropServices;
using Microsoft.VisualC;


namespace canlibCLSNET
{
    public class Canlib
    {
        /// <summary>
        /// These event codes sit in a separate number range from the canNOTIFY_ bit flags and must
        /// not be ORed with them.
        /// </summary>
        public const Int32 canEVENT_RX = 32000;
        public const Int32 canEVENT_TX = 32001;
        public const Int32 canEVENT_ERROR = 32002;
        public const Int32 canEVENT_STATUS = 32003;

        /// <summary>
        /// These are bit flags that may be ORed together for canSetNotify.
        /// </summary>
        public const Int32 canNOTIFY_NONE = 0x0000;
        public const Int32 canNOTIFY_RX = 0x0001;
        public const Int32 canNOTIFY_TX = 0x0002;
        public const Int32 canNOTIFY_ERROR = 0x0004;
        public const Int32 canNOTIFY_STATUS = 0x0008;

        public const Int32 canSTAT_ERROR_PASSIVE = 0x00000001;
        public const Int32 canSTAT_BUS_OFF = 0x00000002;
        public const Int32 canSTAT_ERROR_WARNING = 0x00000004;
        public const Int32 canSTAT_ERROR_ACTIVE = 0x00000008;
        public const Int32 canSTAT_TX_PENDING = 0x00000010;
        public const Int32 canSTAT_RX_PENDING = 0x00000020;
        public const Int32 canSTAT_RESERVED_1 = 0x00000040;
        public const Int32 canSTAT_TXERR = 0x00000080;
        public const Int32 canSTAT_RXERR = 0x00000100;
        public const Int32 canSTAT_HW_OVERRUN = 0x00000200;
        public const Int32 canSTAT_SW_OVERRUN = 0x00000400;
        /// <summary>
        /// This value is the OR of the two overrun bits: 0x200 | 0x400 = 0x600.
        /// </summary>
        public const Int32 canSTAT_OVERRUN = canSTAT_HW_OVERRUN | canSTAT_SW_OVERRUN;

        // 8-bit mask for pure message flags, as used by kvFilterSetFlags.
        public const Int32 canMSG_MASK = 0x00ff;

        // Standard message.
        public const Int32 canMSG_RTR = 0x0001;
        public const Int32 canMSG_STD = 0x0002;
        public const Int32 canMSG_EXT = 0x0004;
        public const Int32 canMSG_WAKEUP = 0x0008;
        public const Int32 canMSG_NERR = 0x0010;
        public const Int32 canMSG_ERROR_FRAME = 0x0020;
        // Busparameters in chip not in bypass mode (Rx)
        public const Int32 canMSG_TXACK = 0x0040;
        public const Int32 canMSG_TXRQ = 0x0080;

        /// <summary>
        /// These are the high 8 bits of the message flags. The canMSGERR_ values all fall inside
        /// this mask, while canMSG_ values fall inside canMSG_MASK.
        /// </summary>
        public const Int32 canMSGERR_MASK = 0xff00;

        // inside driver, it is actually canMSGERR_HW_OVERRUN | canMSGERR_SW_OVERRUN = 0x0200 | 0x0400
        public const Int32 canMSGERR_HW_OVERRUN = 0x0200;
        public const Int32 canMSGERR_SW_OVERRUN = 0x0400;

        // These bits are mutually
        // exclusive, though, according to CAN 2.0b. In theory, none of these
        // should ever be set together, but certain CAN chips may report
        // error conditions this way.
        public const Int32 canMSGERR_STUFF = 0x0800;
        public const Int32 canMSGERR_FORM = 0x1000;
        public const Int32 canMSGERR_CRC = 0x2000;
        public const Int32 canMSGERR_BIT0 = 0x4000;
        public const Int32 canMSGERR_BIT1 = 0x8000;

        /// <summary>
        /// The result is 0x0600, the same bits as canSTAT_OVERRUN, but used in the message error
        /// field.
        /// </summary>
        public const Int32 canMSGERR_OVERRUN = canMSGERR_HW_OVERRUN | canMSGERR_SW_OVERRUN;
        /// <summary>
        /// 0x8000 | 0x4000 = 0xC000.
        /// </summary>
        public const Int32 canMSGERR_BIT = canMSGERR_BIT1 | canMSGERR_BIT0;
        /// <summary>
        /// 0x2000 | 0x1000 | 0x0800 | 0xC000 | 0x0600 = 0xFE00. That is every bit of canMSGERR_MASK
        /// except 0x0100.
        /// </summary>
        public const Int32 canMSGERR_BUSERR = canMSGERR_CRC
                                            | canMSGERR_FORM
                                            | canMSGERR_STUFF
                                            | canMSGERR_BIT
                                            | canMSGERR_OVERRUN;
        /************************************************************
         * Transceiver API
         ************************************************************/

        // Not relevant/specified
        public const Int32 canTRANSCEIVER_LINEMODE_NA = 0;

        // For 251 and W210 only
        public const Int32 canTRANSCEIVER_LINEMODE_SWC_SLEEP = 4;
        public const Int32 canTRANSCEIVER_LINEMODE_SWC_NORMAL = 5;
        public const Int32 canTRANSCEIVER_LINEMODE_SWC_FAST = 6;
        public const Int32 canTRANSCEIVER_LINEMODE_SWC_WAKEUP = 7;

        // For 1041 only
        public const Int32 canTRANSCEIVER_LINEMODE_SLEEP = 8;
        public const Int32 canTRANSCEIVER_LINEMODE_NORMAL = 9;
        public const Int32 canTRANSCEIVER_LINEMODE_STDBY = 10;

        // For TT only
        public const Int32 canTRANSCEIVER_LINEMODE_TT_CAN_H = 11;
        public const Int32 canTRANSCEIVER_LINEMODE_TT_CAN_L = 12;

        // OEM-reserved line modes
        public const Int32 canTRANSCEIVER_LINEMODE_OEM1 = 13;
        public const Int32 canTRANSCEIVER_LINEMODE_OEM2 = 14;
        public const Int32 canTRANSCEIVER_LINEMODE_OEM3 = 15;
        public const Int32 canTRANSCEIVER_LINEMODE_OEM4 = 16;


        // Not relevant/specified
        public const Int32 canTRANSCEIVER_RESNET_NA = 0;

        // The channel is one of two that are connected to a bus via
        // a 82c251 transceiver. RTR is applied to help alleviate
        // hardware ringing problems. (NOT IMPLEMENTED YET)
        public const Int32 canTRANSCEIVER_RESNET_MASTER = 1;

        // As above, but MASTER in STANDBY mode. (NOT IMPLEMENTED YET)
        public const Int32 canTRANSCEIVER_RESNET_MASTER_STBY = 2;

        // The channel is connected to a bus which also has
        // channels with RESNET_MASTER connected.
        public const Int32 canTRANSCEIVER_RESNET_SLAVE = 3;

        public const Int32 canTRANSCEIVER_TYPE_UNKNOWN = 0;
        public const Int32 canTRANSCEIVER_TYPE_251 = 1;
        public const Int32 canTRANSCEIVER_TYPE_252 = 2;
        public const Int32 canTRANSCEIVER_TYPE_DNOPTO = 3; // High-speed on Device Net, 125kHz isol. not supp.
        public const Int32 canTRANSCEIVER_TYPE_W210 = 4; // Dual wire on Device Net
        public const Int32 canTRANSCEIVER_TYPE_SWC_PROTO = 5; // Single wire, VW proto
        public const Int32 canTRANSCEIVER_TYPE_SWC = 6;  // Single wire
        public const Int32 canTRANSCEIVER_TYPE_EVA = 7;
        public const Int32 canTRANSCEIVER_TYPE_FIBER = 8; // Fiber Optical transceiver
        public const Int32 canTRANSCEIVER_TYPE_K251 = 9; // For the DeviceNet Micro interface, which has K-Matrix compatible footprint
        public const Int32 canTRANSCEIVER_TYPE_K = 10;
        public const Int32 canTRANSCEIVER_TYPE_1054_OPTO = 11;
        public const Int32 canTRANSCEIVER_TYPE_SWC_OPTO = 12;
        public const Int32 canTRANSCEIVER_TYPE_TT = 13;
        public const Int32 canTRANSCEIVER_TYPE_1050 = 14;
        public const Int32 canTRANSCEIVER_TYPE_1050_OPTO = 15;
        public const Int32 canTRANSCEIVER_TYPE_1041 = 16;
        public const Int32 canTRANSCEIVER_TYPE_1041_OPTO = 17;
        public const Int32 canTRANSCEIVER_TYPE_RS485 = 18;
        public const Int32 canTRANSCEIVER_TYPE_LIN = 19;
        public const Int32 canTRANSCEIVER_TYPE_KONE = 20;
        /// <summary>
        /// From here the LINX types are even values starting at 0x40, separate from the 0 to 20
        /// range above.
        /// </summary>
        public const Int32 canTRANSCEIVER_TYPE_LINX_LIN = 0x40;
        public const Int32 canTRANSCEIVER_TYPE_LINX_J1708 = 0x42;
        public const Int32 canTRANSCEIVER_TYPE_LINX_K = 0x44;
        public const Int32 canTRANSCEIVER_TYPE_LINX_SWC = 0x46;
        public const Int32 canTRANSCEIVER_TYPE_LINX_LS = 0x48;

        /// <summary>
        /// canOpenChannel returns a negative value on failure. This constant marks a handle that is
        /// not open.
        /// </summary>
        public const Int32 canINVALID_HANDLE = -1;

        /// <summary>
        /// 0x0400 + 706 = 1730. This is the message number used for notifications sent to the
        /// window given to canSetNotify.
        /// </summary>
        public const Int32 WM__CANLIB = (0x0400 + 706);

        public const Int32 canWANT_EXCLUSIVE = 0x0008;
        public const Int32 canWANT_EXTENDED = 0x0010;
        public const Int32 canWANT_VIRTUAL = 0x0020;

        /// <summary>
        /// These are aliases with the same bit values as the canWANT_ flags. Either name can be
        /// ORed into the flags of canOpenChannel.
        /// </summary>
        public const Int32 canOPEN_EXCLUSIVE = canWANT_EXCLUSIVE;
        public const Int32 canOPEN_REQUIRE_EXTENDED = canWANT_EXTENDED;
        public const Int32 canOPEN_ACCEPT_VIRTUAL = canWANT_VIRTUAL;
        public const Int32 canOPEN_OVERRIDE_EXCLUSIVE = 0x0040;
        public const Int32 canOPEN_REQUIRE_INIT_ACCESS = 0x0080;
        public const Int32 canOPEN_NO_INIT_ACCESS = 0x0100;
        public const Int32 canOPEN_ACCEPT_LARGE_DLC = 0x0200;

        public const Int32 canFILTER_ACCEPT = 1;
        public const Int32 canFILTER_REJECT = 2;
        public const Int32 canFILTER_SET_CODE_STD = 3;
        public const Int32 canFILTER_SET_MASK_STD = 4;
        public const Int32 canFILTER_SET_CODE_EXT = 5;
        public const Int32 canFILTER_SET_MASK_EXT = 6;
        /// <summary>
        /// A zero mask makes every identifier bit a don't-care.
        /// </summary>
        public const Int32 canFILTER_NULL_MASK = 0;

        // Driver modes

        /// <summary> 
        /// The chip will receive incoming messages and 
        /// generate acknowledges. No active error frames or overload 
        /// frames will generated. Messages to be sent are discarded. 
        /// </summary>
        public const Int32 canDRIVER_NORMAL = 4;

        /// <summary> 
        /// The chip will not generate acknowledges, 
        /// error frames or overload frames. Incoming messages are 
        /// received normally. Messages to be sent are discarded.
        /// </summary>
        public const Int32 canDRIVER_SILENT = 1;

        /// <summary> 
        /// Incoming messages are acknowledged and received. Outgoing messages are 
        /// acknowledged. Flags in the message are updated as if the transmission 
        /// was successful.
        /// </summary>
        public const Int32 canDRIVER_SELFRECEPTION = 0x0008;

        /// <summary> 
        /// Bus is set to off state.
        /// </summary>
        public const Int32 canDRIVER_OFF = 0;

        // VirtualCAN specific bitrate settings

        /// <summary> 1 Mb/s </summary>
        public const Int32 canBITRATE_1M = -1;

        /// <summary> 500 kb/s </summary>
        public const Int32 canBITRATE_500K = -2;

        /// <summary> 250 kb/s </summary>
        public const Int32 canBITRATE_250K = -3;

        /// <summary> 125 kb/s </summary>
        public const Int32 canBITRATE_125K = -4;

        /// <summary> 100 kb/s </summary>
        public const Int32 canBITRATE_100K = -5;

        /// <summary> 62 kb/s </summary>
        public const Int32 canBITRATE_62K = -6;

        /// <summary> 50 kb/s </summary>
        public const Int32 canBITRATE_50K = -7;

        /// <summary> 83 kb/s </summary>
        public const Int32 canBITRATE_83K = -8;

        /// <summary> 10 kb/s </summary>
        public const Int32 canBITRATE_10K = -9;

        // Just the old names... for backward compatibility
        public const Int32 BAUD_1M = canBITRATE_1M;
        /// <summary>
        /// The BAUD_ names share their values with canBITRATE_, so mixing the two sets is harmless.
        /// No BAUD_ alias exists for 10K.
        /// </summary>
        public const Int32 BAUD_500K = canBITRATE_500K;
        public const Int32 BAUD_250K = canBITRATE_250K;
        public const Int32 BAUD_125K = canBITRATE_125K;
        public const Int32 BAUD_100K = canBITRATE_100K;
        public const Int32 BAUD_62K = canBITRATE_62K;
        public const Int32 BAUD_50K = canBITRATE_50K;
        public const Int32 BAUD_83K = canBITRATE_83K;

        public const Int32 canIOCTL_PREFER_EXT = 1;
        public const Int32 canIOCTL_PREFER_STD = 2;
        public const Int32 canIOCTL_CLEAR_ERROR_COUNTERS = 5;
        public const Int32 canIOCTL_SET_TIMER_SCALE = 6;
        public const Int32 canIOCTL_SET_TXACK = 7;

        /// <summary>
        /// These are negative ids, so they can never be confused with a real 11- or 29-bit
        /// identifier.
        /// </summary>
        public const Int32 CANID_METAMSG = -1;
        public const Int32 CANID_WILDCARD = -2;

        // Channel attributes
        public const Int32 canCHANNELDATA_CHANNEL_CAP = 1;
        public const Int32 canCHANNELDATA_TRANS_CAP = 2;
        public const Int32 canCHANNELDATA_CHANNEL_FLAGS = 3;
        public const Int32 canCHANNELDATA_CARD_TYPE = 4;
        public const Int32 canCHANNELDATA_CARD_NUMBER = 5;
        public const Int32 canCHANNELDATA_CHAN_NO_ON_CARD = 6;
        public const Int32 canCHANNELDATA_CARD_SERIAL_NO = 7;
        public const Int32 canCHANNELDATA_TRANS_SERIAL_NO = 8;
        public const Int32 canCHANNELDATA_CARD_FIRMWARE_REV = 9;
        public const Int32 canCHANNELDATA_CARD_HARDWARE_REV = 10;
        public const Int32 canCHANNELDATA_CARD_UPC_NO = 11;
        public const Int32 canCHANNELDATA_TRANS_UPC_NO = 12;
        public const Int32 canCHANNELDATA_CHANNEL_NAME = 13;
        public const Int32 canCHANNELDATA_DLL_FILE_VERSION = 14;
        public const Int32 canCHANNELDATA_DLL_PRODUCT_VERSION = 15;
        public const Int32 canCHANNELDATA_DLL_FILETYPE = 16;
        public const Int32 canCHANNELDATA_TRANS_TYPE = 17;
        public const Int32 canCHANNELDATA_DEVICE_PHYSICAL_POSITION = 18;
        public const Int32 canCHANNELDATA_UI_NUMBER = 19;
        public const Int32 canCHANNELDATA_TIMESYNC_ENABLED = 20;
        public const Int32 canCHANNELDATA_DRIVER_FILE_VERSION = 21;
        public const Int32 canCHANNELDATA_DRIVER_PRODUCT_VERSION = 22;
        public const Int32 canCHANNELDATA_MFGNAME_UNICODE = 23;
        public const Int32 canCHANNELDATA_MFGNAME_ASCII = 24;
        public const Int32 canCHANNELDATA_DEVDESCR_UNICODE = 25;
        public const Int32 canCHANNELDATA_DEVDESCR_ASCII = 26;
        public const Int32 canCHANNELDATA_DRIVER_NAME = 27;


        // Channel flags

        /// <summary>
        /// This flag is set if the channel is only available via a
        /// request in canOPEN_EXCLUSIVE mode.
        /// </summary>
        public const Int32 canCHANNEL_IS_EXCLUSIVE = 0x0001;

        /// <summary> 
        /// This flag is set if the channel has been opened.
        /// </summary>
        public const Int32 canCHANNEL_IS_OPEN = 0x0002;

        // Hardware types. Returned by canIOCTL_GETCHIPTYPE.
        public const Int32 canHWTYPE_NONE = 0;
        public const Int32 canHWTYPE_VIRTUAL = 1;
        public const Int32 canHWTYPE_LAPCAN = 2;
        public const Int32 canHWTYPE_CANPARI = 3;
        public const Int32 canHWTYPE_PCCAN = 8;
        public const Int32 canHWTYPE_PCICAN = 9;
        public const Int32 canHWTYPE_USBCAN = 11;
        public const Int32 canHWTYPE_PCICAN_II = 40;
        public const Int32 canHWTYPE_USBCAN_II = 42;
        public const Int32 canHWTYPE_SIMULATED = 44;
        public const Int32 canHWTYPE_ACQUISITOR = 46;
        public const Int32 canHWTYPE_LEAF = 48;
        public const Int32 canHWTYPE_PC104_PLUS = 50;
        public const Int32 canHWTYPE_PCICANX_II = 52;
        public const Int32 canHWTYPE_MEMORATOR_II = 54;
        /// <summary>
        /// MEMORATOR_PRO has the same value as MEMORATOR_II, so a returned 54 cannot tell the two
        /// apart.
        /// </summary>
        public const Int32 canHWTYPE_MEMORATOR_PRO = 54;
        public const Int32 canHWTYPE_USBCAN_PRO = 56;
        public const Int32 canHWTYPE_IRIS = 58;


        // Channel capabilities flags.
        // Since the renaming to extended lineup the only flag left is canCHANNEL_CAP_EXTENDED_CAN.
        public const Int32 canCHANNEL_CAP_EXTENDED_CAN = 0x00000001;
        public const Int32 canCHANNEL_CAP_BUS_STATISTICS = 0x00000002;
        public const Int32 canCHANNEL_CAP_ERROR_COUNTERS = 0x00000004;
        public const Int32 canCHANNEL_CAP_CAN_DIAGNOSTICS = 0x00000008;
        public const Int32 canCHANNEL_CAP_GENERATE_ERROR = 0x00000010;
        public const Int32 canCHANNEL_CAP_GENERATE_OVERLOAD = 0x00000020;
        public const Int32 canCHANNEL_CAP_TXREQUEST = 0x00000040;
        public const Int32 canCHANNEL_CAP_TXACKNOWLEDGE = 0x00000080;
        /// <summary>
        /// The virtual and simulated capability bits sit in the upper 16 bits, apart from the
        /// feature bits at 0x01 to 0x80.
        /// </summary>
        public const Int32 canCHANNEL_CAP_VIRTUAL = 0x00010000;
        public const Int32 canCHANNEL_CAP_SIMULATED = 0x00020000;


        public const Int32 canDRIVER_CAP_HIGHSPEED = 1;


        public const Int32 canIOCTL_GET_RX_BUFFER_LEVEL = 8;
        public const Int32 canIOCTL_GET_TX_BUFFER_LEVEL = 9;
        public const Int32 canIOCTL_FLUSH_RX_BUFFER = 10;
        public const Int32 canIOCTL_FLUSH_TX_BUFFER = 11;
        public const Int32 canIOCTL_GET_TIMER_SCALE = 12;
        public const Int32 canIOCTL_SET_TXRQ = 13;
        public const Int32 canIOCTL_GET_EVENTHANDLE = 14;
        public const Int32 canIOCTL_SET_BYPASS_MODE = 15;
        public const Int32 canIOCTL_SET_WAKEUP = 16;
        public const Int32 canIOCTL_GET_DRIVERHANDLE = 17;
        public const Int32 canIOCTL_MAP_RXQUEUE = 18;
        public const Int32 canIOCTL_GET_WAKEUP = 19;
        public const Int32 canIOCTL_SET_REPORT_ACCESS_ERRORS = 20;
        public const Int32 canIOCTL_GET_REPORT_ACCESS_ERRORS = 21;
        public const Int32 canIOCTL_CONNECT_TO_VIRTUAL_BUS = 22;
        public const Int32 canIOCTL_DISCONNECT_FROM_VIRTUAL_BUS = 23;
        public const Int32 canIOCTL_SET_USER_IOPORT = 24;
        public const Int32 canIOCTL_GET_USER_IOPORT = 25;
        public const Int32 canIOCTL_SET_BUFFER_WRAPAROUND_MODE = 26;
        public const Int32 canIOCTL_SET_RX_QUEUE_SIZE = 27;
        public const Int32 canIOCTL_SET_USB_THROTTLE = 28;
        public const Int32 canIOCTL_GET_USB_THROTTLE = 29;

        /// <summary>
        /// These are item codes for canGetVersionEx.
        /// </summary>
        public const Int32 canVERSION_CANLIB32_VERSION = 0;
        public const Int32 canVERSION_CANLIB32_PRODVER = 1;
        public const Int32 canVERSION_CANLIB32_PRODVER32 = 2;
        public const Int32 canVERSION_CANLIB32_BETA = 3;

        public const Int32 canOBJBUF_TYPE_AUTO_RESPONSE = 1;
        public const Int32 canOBJBUF_TYPE_PERIODIC_TX = 2;

        public const Int32 canOBJBUF_AUTO_RESPONSE_RTR_ONLY = 1;

        // for canProbeVersion
        public const Int32 canVERSION_DONT_ACCEPT_LATER = 1;        // do not allow versions newer than driver
        public const Int32 canVERSION_DONT_ACCEPT_BETAS = 2;        // do not allow beta versions

        /// <summary>
        /// Each LED has an ON code followed directly by its OFF code, so ON is even and OFF is the
        /// next odd number. The action is passed to kvFlashLeds as is.
        /// </summary>
        public const Int32 kvLED_ACTION_ALL_LEDS_ON = 0;
        public const Int32 kvLED_ACTION_ALL_LEDS_OFF = 1;
        public const Int32 kvLED_ACTION_LED_0_ON = 2;
        public const Int32 kvLED_ACTION_LED_0_OFF = 3;
        public const Int32 kvLED_ACTION_LED_1_ON = 4;
        public const Int32 kvLED_ACTION_LED_1_OFF = 5;
        public const Int32 kvLED_ACTION_LED_2_ON = 6;
        public const Int32 kvLED_ACTION_LED_2_OFF = 7;
        public const Int32 kvLED_ACTION_LED_3_ON = 8;
        public const Int32 kvLED_ACTION_LED_3_OFF =  9;



        /// <summary>
        /// Returns 1 only for canOK (0). Every other code, negative or positive, gives 0.
        /// </summary>
        public static Int32 CANSTATUS_SUCCESS(Int32 X)
        {
            return ((X == 0) ? 1 : 0);
        }


        /// <summary>
        /// This is the exact complement of CANSTATUS_SUCCESS. Any nonzero code counts as a failure.
        /// </summary>
        public static Int32 CANSTATUS_FAILURE(Int32 X)
        {
            return ((X == 0) ? 0 : 1);
        }


        public static void canInitializeLibrary()
        {
            Module.canInitializeLibrary();
        }


        public static canStatus canClose(Int32 handle)
        {
            return ((Canlib.canStatus)(Module.canClose(handle)));
        }


        public static canStatus canBusOn(Int32 handle)
        {
            return ((Canlib.canStatus)(Module.canBusOn(handle)));
        }


        public static canStatus canBusOff(Int32 handle)
        {
            return ((Canlib.canStatus)(Module.canBusOff(handle)));
        }


        public static canStatus canSetBusParams(Int32 handle,
                                                Int32 freq,
                                                Int32 tseg1,
                                                Int32 tseg2,
                                                Int32 sjw,
                                                Int32 noSamp,
                                                Int32 syncmode)
        {
            // Every timing argument is cast to UInt32, so a negative value reaches the native call
            // as a very large unsigned number. The frequency is passed through as an Int32 so the
            // negative canBITRATE_ constants keep their sign.
            return ((Canlib.canStatus)(Module.canSetBusParams(handle, freq, (UInt32)tseg1, (UInt32)tseg2,
                                                              (UInt32)sjw, (UInt32)noSamp, (UInt32)syncmode)));
        }


        public static canStatus canSetBusOutputControl(Int32 handle,
                                                       Int32 drivertype)
        {
            return ((Canlib.canStatus)(Module.canSetBusOutputControl(handle, (UInt32)drivertype)));
        }


        public static canStatus canAccept(Int32 handle,
                                          Int32 envelope,
                                          Int32 flag)
        {
            return ((Canlib.canStatus)(Module.canAccept(handle, envelope,
                                                        (UInt32)flag)));
        }


        public static canStatus canWriteSync(Int32 handle,
                                             Int64 timeout)
        {
            // The Int64 timeout is cut to its low 32 bits. A value above UInt32.MaxValue wraps
            // around, and a negative value becomes a very large wait.
            return ((Canlib.canStatus)(Module.canWriteSync(handle,
                                                           (UInt32)timeout)));
        }


        public static canStatus canReadSync(Int32 handle,
                                            Int64 timeout)
        {
            // Same narrowing as in canWriteSync. Only the low 32 bits of the timeout reach the
            // driver.
            return ((Canlib.canStatus)(Module.canReadSync(handle,
                                                          (UInt32)timeout)));
        }


        unsafe public static canStatus canReadSyncSpecific(Int32 handle,
                                                 Int32 id,
                                                 Int64 timeout)
        {
            // The id is passed as a signed Int32, so the negative CANID_ constants keep their
            // sign. The timeout is narrowed to 32 bits as in canReadSync.
            return ((Canlib.canStatus)(Module.canReadSyncSpecific(handle, id,
                                                                (UInt32)timeout)));
        }


        unsafe public static canStatus canSetNotify(Int32 handle,
                                          IntPtr win_handle,
                                          Int32 aNotifyFlags)
        {
            // The window handle is passed to the driver as a raw HWND with no check. IntPtr.Zero
            // reaches the native call unchanged.
            HWND__* ph = (HWND__*)win_handle.ToPointer();

            return ((Canlib.canStatus)(Module.canSetNotify(handle,
                                                           ph,
                                                           (UInt32)aNotifyFlags)));
        }


        public static Int16 canGetVersion()
        {
            // The native version is narrowed to Int16, so only its low 16 bits reach the caller.
            return ((Int16)(Module.canGetVersion()));
        }


        public static Int64 canReadTimer(Int32 hnd)
        {
            // The native timer value is widened to Int64. The driver value is at most 32 bits, so
            // it still wraps at the driver's width rather than at 64 bits.
            return (Int64)(Module.canReadTimer(hnd));
        }


        public static Int32 canOpenChannel(Int32 channel, Int32 flags)
        {
            // This returns the handle or a negative status as a plain Int32 rather than a
            // canStatus. Callers must test for a negative result before using the value as a
            // handle.
            return Module.canOpenChannel(channel, flags);
        }


        public static canStatus canWaitForEvent(Int32 hnd, UInt32 timeout)
        {
            return (Canlib.canStatus)Module.canWaitForEvent(hnd, timeout);
        }


        public static canStatus canSetBusParamsC200(Int32 hnd, Byte btr0, Byte btr1)
        {
            return (Canlib.canStatus)Module.canSetBusParamsC200(hnd, btr0, btr1);
        }


        public static canStatus canSetDriverMode(Int32 hnd, Int32 lineMode, Int32 resNet)
        {
            return (Canlib.canStatus)Module.canSetDriverMode(hnd, lineMode, resNet);
        }


        public static Int32 canGetVersionEx(Int32 itemCode)
        {
            return  (Int32)Module.canGetVersionEx((UInt32)itemCode);
        }

        public static canStatus canParamGetCount()
        {
            // As with canParamGetChannelNumber, a nonnegative count is returned through the
            // canStatus type.
            return (Canlib.canStatus)Module.canParamGetCount();
        }

        public static canStatus canParamCommitChanges()
        {
            return (Canlib.canStatus)Module.canParamCommitChanges();
        }

        public static canStatus canParamDeleteEntry(Int32 index)
        {
            return (Canlib.canStatus)Module.canParamDeleteEntry(index);
        }

        public static canStatus canParamCreateNewEntry()
        {
            return (Canlib.canStatus)Module.canParamCreateNewEntry();
        }

        public static canStatus canParamSwapEntries(Int32 index1, Int32 index2)
        {
            return (Canlib.canStatus)Module.canParamSwapEntries(index1, index2);
        }

        public static canStatus canParamGetChannelNumber(Int32 index)
        {
            // The raw native return value is cast to canStatus. A nonnegative channel number shows
            // up as a canStatus value with no named member.
            return (Canlib.canStatus)Module.canParamGetChannelNumber(index);
        }

        public static canStatus canParamSetChannelNumber(Int32 index, Int32 channel)
        {
            return (Canlib.canStatus)Module.canParamSetChannelNumber(index, channel);
        }

        public static canStatus canParamSetBusParams(Int32 index,
                                                     Int32 bitrate,
                                                     Int32 tseg1,
                                                     Int32 tseg2,
			                                         Int32 sjw,
			                                         Int32 noSamp)
        {
            return (Canlib.canStatus)Module.canParamSetBusParams(index, bitrate, (UInt32)tseg1, (UInt32)tseg2,
                                                                (UInt32)sjw, (UInt32)noSamp);
        }

        public static canStatus canObjBufFreeAll(Int32 handle)
        {
            return (Canlib.canStatus)Module.canObjBufFreeAll(handle);
        }

        public static canStatus canObjBufAllocate(Int32 handle, Int32 type)
        {
            return (Canlib.canStatus)Module.canObjBufAllocate(handle, type);
        }

        public static canStatus canObjBufFree(Int32 handle, Int32 idx)
        {
            return (Canlib.canStatus)Module.canObjBufFree(handle, idx);
        }

        public static canStatus canObjBufSetFilter(Int32 handle,
                                                   Int32 idx,
                                                   Int32 code,
                                                   Int32 mask)
        {
            // The code and mask are reinterpreted bit for bit as UInt32.
            return (Canlib.canStatus)Module.canObjBufSetFilter(handle, idx, (UInt32)code, (UInt32)mask);
        }

        public static canStatus canObjBufSetFlags(Int32 handle,
                                                  Int32 idx,
                                                  Int32 flags)
        {
            return (Canlib.canStatus)Module.canObjBufSetFlags(handle, idx, (UInt32)flags);
        }

        public static canStatus canObjBufSetPeriod(Int32 hnd,
										           Int32 idx,
									               Int32 period)
        {
            // The period is reinterpreted as UInt32, so a negative period becomes a very large
            // one.
            return (Canlib.canStatus)Module.canObjBufSetPeriod(hnd, idx, (UInt32)period);
        }

        public static canStatus canObjBufSetMsgCount(Int32 hnd,
								                     Int32 idx,
                                                     Int32 count)
        {
            return (Canlib.canStatus)Module.canObjBufSetMsgCount(hnd, idx, (UInt32)count);
        }

        public static canStatus canObjBufEnable(Int32 handle,
								                Int32 idx)
        {
            return (Canlib.canStatus)Module.canObjBufEnable(handle, idx);
        }

        public static canStatus canObjBufDisable(Int32 handle,
								                 Int32 idx)
        {
            return (Canlib.canStatus)Module.canObjBufDisable(handle, idx);
        }

        public static canStatus canObjBufSendBurst(Int32 hnd,
    									           Int32 idx,
									               Int32 burstlen)
        {
            // The burst length is reinterpreted as UInt32, so a negative length becomes a very
            // large one.
            return (Canlib.canStatus)Module.canObjBufSendBurst(hnd, idx, (UInt32)burstlen);
        }

        public static Int32 canProbeVersion(Int32 hnd, Int32 major, Int32 minor, Int32 oem_id, Int32 flags)
        {
            return Module.canProbeVersion(hnd, major, minor, oem_id, (UInt32)flags);
        }

        //
        // Functions added to extended CANlib
        //

        public static canStatus canResetBus(Int32 handle)
        {
            return (canStatus)Module.canResetBus(handle);
        }


        public static canStatus canUnloadLibrary()
        {
            return (canStatus)Module.canUnloadLibrary();
        }


        public static canStatus canSetAcceptanceFilter(Int32 hnd, int code, int mask, int is_extended)
        {
            // The code and mask are reinterpreted as UInt32, so 29-bit masks with the high bit set
            // survive as bit patterns. is_extended is passed as an int, not a bool.
            return (canStatus)Module.canSetAcceptanceFilter(hnd, (UInt32)code, (UInt32)mask, is_extended);
        }


        public static canStatus canFlushReceiveQueue(Int32 hnd)
        {
            return (canStatus)Module.canFlushReceiveQueue(hnd);
        }


        public static canStatus canFlushTransmitQueue(Int32 hnd)
        {
            return (canStatus)Module.canFlushTransmitQueue(hnd);
        }


        ////
        // Vendor specific
        ////
        public static canStatus kvGetApplicationMapping(Int32 busType, [In] string appName, Int32 appChannel, out Int32 resultingChannel)
        {
            // The out parameter must be assigned before returning. It is always 0 here, and the
            // status always reports canERR_NOT_IMPLEMENTED.
            resultingChannel = 0;
            return canStatus.canERR_NOT_IMPLEMENTED;
        }

        public static canStatus kvBeep(Int32 hnd, Int32 freq, Int32 duration)
        {
            // The duration is cast to UInt32, so a negative value becomes a very long beep
            // request.
            return (canStatus)Module.kvBeep(hnd, freq, (UInt32)duration);
        }

        public static canStatus kvFlashLeds(Int32 hnd, Int32 action, Int32 timeout)
        {
            // The action and timeout are passed as signed Int32, unlike kvBeep, which narrows its
            // duration to UInt32.
            return (canStatus)Module.kvFlashLeds(hnd, action, timeout);
        }
        

        public static canStatus canRequestChipStatus(Int32 hnd)
        {
            return (canStatus)Module.canRequestChipStatus(hnd);
        }

        public static canStatus canRequestBusStatistics(Int32 hnd)
        {
            return (canStatus)Module.canRequestBusStatistics(hnd);
        }


        public static canStatus canSetBitrate(Int32 hnd, Int32 bitrate)
        {
            return (canStatus)Module.canSetBitrate(hnd, bitrate);
        }


        public static canStatus kvAnnounceIdentity(Int32 hnd, [In] Object buffer)
        {
            // This returns without touching the buffer or calling the driver.
            return canStatus.canERR_NOT_IMPLEMENTED;
        }


        public static canStatus canGetHandleData(Int32 hnd, Int32 item, out Object buffer)
        {
            // The out buffer is assigned only to satisfy the compiler. Callers get a plain object
            // alongside canERR_NOT_IMPLEMENTED.
            buffer = new Object();
            return canStatus.canERR_NOT_IMPLEMENTED;
        }


        unsafe public static canStatus kvTimeDomainDelete([In] Object domain)
        {
            // Only a boxed nint (IntPtr) is accepted. Any other boxed type, including a boxed
            // Int32, is rejected with canERR_PARAM before any native call is made. A null domain
            // throws on GetType instead of returning a status.
            if (domain.GetType() != typeof(nint))
            {
                return canStatus.canERR_PARAM;
            }
            // Unboxing is safe here because the type was matched exactly above. The pointer value
            // is then handed to the driver as is.
            return (canStatus)Module.kvTimeDomainDelete((void*)(nint)domain);
        }


        unsafe public static canStatus kvTimeDomainResetTime([In] Object domain)
        {
            // Same boxed-nint check as kvTimeDomainDelete. The driver only ever sees a domain that
            // was boxed as nint.
            if (domain.GetType() != typeof(nint))
            {
                return canStatus.canERR_PARAM;
            }
            return (canStatus)Module.kvTimeDomainResetTime((void*)(nint)domain);
        }


        public static canStatus kvTimeDomainGetData([In] Object domain,
                                                    out kvTimeDomainData_s data,
                                                    UInt32 bufsiz)
        {
            // The data is zero-filled and the status is always canERR_NOT_IMPLEMENTED, whatever
            // bufsiz says.
            data = new kvTimeDomainData_s();
            return canStatus.canERR_NOT_IMPLEMENTED;
        }


        unsafe public static canStatus kvTimeDomainAddHandle([In] Object domain, Int32 handle)
        {
            // Same boxed-nint check as kvTimeDomainDelete, applied before the handle is added.
            if (domain.GetType() != typeof(nint))
            {
                return canStatus.canERR_PARAM;
            }
            return (canStatus)Module.kvTimeDomainAddHandle((void*)(nint)domain, handle);
        }


        unsafe public static canStatus kvTimeDomainRemoveHandle([In] Object domain, Int32 handle)
        {
            // Same boxed-nint check as kvTimeDomainDelete, applied before the handle is removed.
            if (domain.GetType() != typeof(nint))
            {
                return canStatus.canERR_PARAM;
            }
            return (canStatus)Module.kvTimeDomainRemoveHandle((void*)(nint)domain, handle);
        }


        /// <summary>
        /// This only stops finalization. It frees nothing itself, since all members of the class
        /// are static.
        /// </summary>
        public void __dtor()
        {
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Every error is negative and canOK is zero. Gaps are filled by RESERVED entries so the
        /// numbering stays contiguous from -33 to 0.
        /// </summary>
        public enum canStatus
        {
            canERR__RESERVED       = -33,                      // Reserved for future expansion.
            canERR_NOT_IMPLEMENTED = -32,                      // Functionality not implemented.
	        canERR_NO_ACCESS       = -31,                      // Can't access e.g. licensed resource

            canERR_INTERNAL        = -30,                      // Internal error in the driver.
	        canERR_LICENSE         = -29,                      // The license is not valid.

	        canERR_REGISTRY        = -28,                      // Error in the parameters read from the chip registry
	        canERR_RESERVED_7      = -27,                      // Reserved for future expansion.

	        canERR_NOCARD          = -26,                      // The card was removed or not inserted.
	        canERR_NOCONFIGMGR     = -25,                      // No Config Manager enabled device found for this card.
	        canERR_DRIVERFAILED    = -24,                      // DeviceIOControl failed; use canGetErrorText to get the error
                                                               // message returned by Windows CE

	        canERR_DRIVERLOAD      = -23,                      // Couldnt load or locate a driver (for Win 9x?)
	        canERR_RESERVED_2      = -22,                      // Reserved for future expansion.
	        canERR_RESERVED_6      = -21,                      // Reserved for future expansion.
	        canERR_RESERVED_5      = -20,                      // Reserved for future expansion.
	        canERR_RESERVED_4      = -19,                      // Reserved for future expansion.

	        // These are obsolete and will be removed
	        canERR_DYNAINIT        = -18,                      // Dynalib has not been initialized.
	        canERR_DYNALIB         = -17,                      // Error in opening the Dynalib DLL.
	        canERR_DYNALOAD        = -16,                      // Not found or error in Dynalib symbol.

	        canERR_HARDWARE        = -15,                      // There seems to be a hardware error or the
                                                               // chip has been disconnected.
	        canERR_RESERVED_1      = -14,                      // Reserved for future expansion.
	        canERR_TXBUFOFL        = -13,                      // A Send failed due to buffer overflow in the device driver.
	        canERR_DRIVER          = -12,                      // A warning from driver or firmware. Typically encountered
                                                               // if there's no bus termination or no other node present.
            canERR_INIFILE         = -11,                      // A .INI file could not be used or had invalid entries
	        canERR_INVHANDLE       = -10,                      // An invalid handle was passed.
	        canERR_NOHANDLES       = -9,                       // Can't get handle (no free resources in the system?)
	        canERR_NOTINITIALIZED  = -8,                       // Library not initialized.
	        canERR_TIMEOUT         = -7,                       // A timeout occurred.
            canERR_RESERVED_3      = -6,                       // Reserved for future expansion.
	        canERR_NOCHANNELS      = -5,                       // Found no CAN channels.
	        canERR_NOMEM           = -4,                       // Out of heap memory or other memory allocation failure.
	        canERR_NOTFOUND        = -3,
	        canERR_NOMSG           = -2,                       // There were no messages to get for canRead()
	        canERR_PARAM           = -1,                       // Error in a parameter.
            canOK                  = 0                         // Success.
	    }


    
        /// <summary>
        /// User IObit Port Data.
        /// </summary>
        [MiscellaneousBits(0x1)]
        public struct canUserIoPortData
        {
            // Which port to access (0-3). Not part of the XML structure
            public Int32 portNo;

            // The value to be written to or read from the port.
            public Int32 portValue;
        }


    
      /// <summary>
      /// Statistics of the bus status.
      /// </summary>
      /// <remarks>
      /// This struct is obsolete. To read bus statistics use canRequestBusStatistics
      /// and canReadStatistics.
      /// </remarks>
      [MiscellaneousBits(0x1)]
      public struct canBusStatistics_s
      {
        /// <summary>
        /// Received messages carrying 11-bit addresses.
        /// </summary>
        public UInt32 stdData;

        /// <summary>
        /// Received remote request frames carryinging 11-bit addresses.
        /// </summary>
        public UInt32 stdRemote;

        /// <summary>
        /// Received messages carrying 29-bit addresses.
        /// </summary>
        public UInt32 extData;
  
        /// <summary>
        /// Received remote request frames carryinging 29-bit addresses.
        /// </summary>
        public UInt32 extRemote;
  
        /// <summary>
        /// Received error frames.
        /// </summary>
        public UInt32 errFrame;

        /// <summary>
        /// Bus load. The value 10000 represents a load of 100.00%.
        /// </summary>
        public UInt32 busLoad;   // * 100 => xx.yy%

        /// <summary>
        /// Indicates dropped CAN frames.
        /// </summary>
        public UInt32 overruns;
      }


      /// <summary>
      /// A time domain measures time differences since the time domain was started. 
      /// This saves you from having to handle the timer wraparound problem.
      /// <para>Set linkedto member to a handle then kvTimeDomainAddHandle. 
      /// The cards will sync up after a few seconds. 
      /// After about 10 seconds, the accuracy will be 1us.</para>
      /// </summary>
      [MiscellaneousBits(0x1)]
      public struct kvTimeDomainData_s
      {
        /// <summary>
        /// Number of handles that are members of a magic synchronization groups.
        /// </summary>
        public Int32 nMagiSyncGroups;

        /// <summary>
        /// Number of handles that are members of a magic synchronization groups.
        /// </summary>
        public Int32 nMagiSyncedMembers;

        /// <summary>
        /// Number of cards that aren't magic synchronized. An example is when card A is magic synced to B but not to C.
        /// </summary>
        public Int32 nNonMagiSyncCards;

        /// <summary>
        /// Number of handles that aren't magic synchronized
        /// </summary>
        public Int32 nNonMagiSyncedMembers;
      }

    } // public class
} // namespace canlibCLSNET
