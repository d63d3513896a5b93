using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using IxvaNor.Properties;

namespace IxvaNor.Communication
{
    /// <summary>
    /// Every public wrapper in this class takes m_commLock around its single native call, so at
    /// most one native call runs at a time. A sequence of calls (connect, then get params) is not
    /// atomic: another thread can run its own call between two of them.
    /// </summary>
    public static class KeyCommCore
    {
        //KeyCommCore event flags
        public static uint EventParamChanged = 0x00000001;    //DLL event flag: at least one device Parameter was changed, use get params to update UI
	    public static uint EventFormatChanged = 0x00000002;   //DLL event flag - device video format was changed, use async connect to reconnect
	    public static uint EventAlive = 0x00000004;           // device is alive

        //KeyLib error codes
        //KCC_OK - done without any warnings or errors
        //KCC_WRONG_ARGUMENTS - bad arguments passed to function
        //KCC_CANT_INITIALIZE_SOCKETS - cannot initialize TCP server (/client) communication layer (low level network)
        //KCC_CANT_CREATE_SOCKET - socket creation problem
        //KCC_CANT_CONNECT_SOCKET - client can't connect to remote socket (server)
        //KCC_CANT_BIND_SOCKET - problem binding socket to address and port
        //KCC_TIMEOUT - timeout reached: no activity from some partner
        //KCC_CANT_SET_SOCKET_OPT - can't set specific socket option
        //KCC_CANT_SEND_DATA - can't send data over network
        //KCC_CANT_SEND_BROADCAST_DATA - can't send data in broadcast over the network
        //KCC_CANT_RECEIVE_ENOUGH_DATA - can't receive enough data from network - request can't be served
        //KCC_WRONG_COMMUNICATION_VERSION - device and DLL have different communication protocol versions. 
                                              //check device and DLL version to be sure - if they are right, update device firmvare is needed        
        public enum KCCErrorCodes
        {
            KCC_OK = 0,
            KCC_WRONG_ARGUMENTS,
            KCC_CANT_INITIALIZE_SOCKETS,
            KCC_CANT_CREATE_SOCKET,
            KCC_CANT_CONNECT_SOCKET,
            KCC_CANT_BIND_SOCKET,
            KCC_TIMEOUT,
            KCC_CANT_SET_SOCKET_OPT,
            KCC_CANT_SEND_DATA,
            KCC_CANT_SEND_BROADCAST_DATA,
            KCC_CANT_RECEIVE_ENOUGH_DATA,
	        KCC_WRONG_COMMUNICATION_VERSION,
	        KCC_WRONG_COMMAND_FORMAT,
	        KCC_WRONG_BROADCAST_STREAM_STRUCTURE,
	        KCC_RESPONSE_RESULT_NOT_OK,
	        KCC_CANT_GET_STATUS,
	        KCC_FPGA_NOT_PROGRAMMED,
	        KCC_NOT_ALL_PARAMETERS_GET,
	        KCC_SOCKET_ALREADY_CLOSED,
	        KCC_CANT_GET_DEV_VERSION,
	        KCC_CANT_OPEN_FILE,
	        KCC_CANT_READ_FILE,
	        KCC_INVALID_FIRMWARE_FILE,
	        KCC_UPDATE_VERIFY_FAILED,
            KCC_OK_CONNECTION_RESET,
            KCC_APP_FPGA_FILE_NOT_EXIST,
            KCC_APP_CANNOT_READ_FPGA_FILE,
            KCC_APP_CANNOT_GET_CONFIRM_AFTER_FPGA
        };

        //create unified handle from xx and pass it to function
        //usually it's not needed to be called by users
        //types of handles can be found in KeyCommDLL.h file
        public enum CommunicationType : uint
        {
	        UNDEFINED_COMMUNICATION = 0,     //place holder for undefined communication - probably never be used 
	        TCPIP_COMMUNICATION = 1,         //communication over TCP/IP protocol
	        SERIAL_COMMUNICATION = 2         //serial communication (RS232) - NOT SUPPORTED YET - placeholder
        };

        //unified handle: communication channel and session
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UniHandle
        {
            public nuint commChHandle;
            public int sessionHandle;
        }

        //invalidate unified handle
        //unified handle stops to be valid only if user calls invalidateUniHandle function,
        //all other handles are still valid and have to be invalidate as well (in reverse order)
        //usually application doesn't use this function
        public static void linvalidateUniHandle(ref UniHandle _uniHandle)
        {
            lock (m_commLock)
            {
                invalidateUniHandle(ref _uniHandle);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern void invalidateUniHandle(ref UniHandle _uniHandle);


        //check validity of unified handle from xx and pass it to function               
        //usually application doesn't use this function
        public static bool lisValidUniHandle(ref UniHandle _uniHandle)
        {
            lock (m_commLock)
            {
                return (isValidUniHandle(ref _uniHandle) != 0);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern int isValidUniHandle(ref UniHandle _uniHandle);

      
        //Communication channel value
        //this is unsigned integer value holding file descriptor

        //Create communication environment
        //always first function which need to be call if application want to communicate with some xx devices
        //after that communication environment would be accessible via comm channel handler
        public static KCCErrorCodes lcommunicationChannelCreate(CommunicationType _communicationType, uint _communicationParam, ref nuint _commChH)
        {
            lock (m_commLock)
            {
                return communicationChannelCreate((uint)_communicationType, _communicationParam, ref _commChH);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes communicationChannelCreate(uint _communicationType, uint _communicationParam, ref nuint _commChHandle);

        //first function which need to be called after last communication session
        //only closed comm channel can be destroyed
        //before close _commChH must be invalidated (if used)
        //internaly all what is needed would be done
        public static KCCErrorCodes lcommunicationChannelClose(nuint _commChH)
        {
            lock (m_commLock)
            {
                return communicationChannelClose(_commChH);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes communicationChannelClose(nuint _commChHandle);

        //DeviceFactoryHandler used as a handle to DeviceFactory object,
        //which is able to check for initialization status,
        //start to find devices, and contains list of founded devices
        
        //Structure for xx representation
           //delcare xx device structures.
        // 1 byte alignment
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct DeviceInfo
        {
            public const int AddressSize = 4;
            public const int macAddressSize = 6;
            public const int NameMaxSize = 64;

            public fixed byte address[AddressSize];

            public int port;

            public fixed byte mac[macAddressSize];

            /// <summary>
            /// Raw bytes of up to 64; the code here does not show whether the name is terminated,
            /// so converting it needs care.
            /// </summary>
            public fixed byte name[NameMaxSize];
            public uint connected;

            public DeviceVersion deviceVersion;
            public int discoverVersion;
        }

        // Structure for communication channel,
        // containing list of found devices,
        // flags and other related stuff
        //1 byte alignment
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceFactoryHandler
        {
            public UniHandle uniHandle;
            public uint eventsStatus;
        }

        //create an instance of xx structure
        public static KCCErrorCodes ldeviceFactoryCreate(nuint _commChH, ref DeviceFactoryHandler _h, int _timeoutMs)
        {
            lock (m_commLock)
            {
                return deviceFactoryCreate(_commChH, ref _h, _timeoutMs);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes deviceFactoryCreate(nuint _commChHandle, ref DeviceFactoryHandler _h, int _timeoutMs);

        //destroy an instance of xx structure in reverse order than created.
        public static KCCErrorCodes ldeviceFactoryClose(ref DeviceFactoryHandler _h)
        {
            lock (m_commLock)
            {
                return deviceFactoryClose(ref _h);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes deviceFactoryClose(ref DeviceFactoryHandler _h);

        //send broadcast packet
        //this is usually called before checkEvents to generate KE_INITIALIZED event.
        //This function doesn't blocks
        //Returns:
        // KCC_OK - if packet was successfully sent
        // KCC_WRONG_ARGUMENTS - if wrong (e.g. NULL pointer) is passed as an argument
        // KCC_CANT_SEND_BROADCAST_DATA - if communication channel returns error when sending broadcast packet
        //                                this reason is that something is wrong with network settings
        public static KCCErrorCodes ldeviceFactorySendDiscoveryPacket(ref DeviceFactoryHandler _h)
        {
            lock (m_commLock)
            {
                return deviceFactorySendDiscoveryPacket(ref _h);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes deviceFactorySendDiscoveryPacket(ref DeviceFactoryHandler _h);

        //This function is non-blocking and blocking at the same time.
        // Returns events when event occured.
        //   - When returned status is KCC_OK, then information in events is valid, and would be invalidated on next call to checkEvents.
        //     Information inside events can be event that device is inited, and replies, e.g. KEVENT_EXT_CONNECTION.
        //     But no so if none of xx eventes occured, and there were no network error
        //     Function would block to KCP_NETWORK_TIMEOUT milliseconds.
        //   - When returned status is KCC_TIMEOUT, then, and only then function would block,
        //     for KCP_NETWORK_TIMEOUT milliseconds.
        //   Returns:
        //     KCC_OK - no error, event occured will be provided (i.e. EXT_CONNECTION).
        //     KCC_TIMEOUT - no problem, but event didn't occured in time. Function blocked for KCP_NETWORK_TIMEOUT milliseconds.
        //     KCC_WRONG_ARGUMENTS - error code that there is something wrong with data passed to function (i.e. NULL pointer).
        //     KCC_CANT_RECEIVE_ENOUGH_DATA - error code that communication channel can't receive expected amount of data from network
        //                                    i.e.: message header or body can't be received completely

        public static KCCErrorCodes lcheckEvents(ref DeviceFactoryHandler _h, ref uint _events)
        {
            lock (m_commLock)
            {
                return checkEvents(ref _h, ref _events);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes checkEvents(ref DeviceFactoryHandler _h, ref uint _events);

        //Get found devices information.
        // Provide information about all devices, being collected at current time.
        // List can only grow or stay always. No device can be removed till it's replaced with another one, or deviceFactoryClose called.
        // If device is already inited, and it's not sending broadcast message,
        // it still will be in list, as long as application is running current logic.
        // So the size of the list _count, in the worst case wold grow as number if inited devices, plus 1 extra for this one.
        //Returns:
        //  KCC_OK - successfully returned information about devices
        //  KCC_WRONG_ARGUMENTS - problem with wrong pointers passed as arguments _pDeviceList and _count

        //alocate array of devices not larger then 10
        public static KCCErrorCodes ldeviceFactoryFindDevices(ref DeviceFactoryHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] DeviceInfo[] _pDeviceList, ref uint _count)
        {
            lock (m_commLock)
            {
                return deviceFactoryFindDevices(ref _h, _pDeviceList, ref _count);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes deviceFactoryFindDevices(ref DeviceFactoryHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] DeviceInfo[] _pDeviceList, ref uint _count);

        //DeviceHandler used as a handle to Device object,
        //which is used for all communications we need to do with the particular board.

        //Structure for xx representation
        //handler annd information for particular xx device
        // 1 byte alignment
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceHandler
        {
            public DeviceInfo info;
            public UniHandle uniHandle;
        }

        //Connect to the device.
        // Device array should contain all the information needed for this, thus this device should be found already.
        // Device is being inited, and all needed infor are updated within.
        // This function is needed to be called before any communication with the device would take place.
        // One got to have device connected in order to read its parameters or set.
        //Returns:
        // KCC_OK - successfull connection
        // KCC_WRONG_ARGUMENTS - wrong arguments
        // -> from other errors KCC_CANT_CONNECT_SOCKET - can't connect with the device
        // -> from other errors KCC_TIMEOUT - timeout reached
        // -> from other errors KCC_CANT_GET_DEV_VERSION - can't get device version
        // KCC_CANT_GET_STATUS - can't read device status

        public static KCCErrorCodes lconnectDevice(nuint _commChH, ref DeviceHandler _h, ref DeviceInfo _device)
        {
            lock (m_commLock)
            {
                return connectDevice(_commChH, ref _h, ref _device);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes connectDevice(nuint _commChHandle, ref DeviceHandler _h, ref DeviceInfo _device);


        //Disconnect from current device.
        // Disconnect from the device, previously connected via connectDevice function.
        //Returns:
        // KCC_OK - if success
        // KCC_WRONG_ARGUMENTS - wrong arguments
        // KCC_SOCKET_ALREADY_CLOSED - connection socket is already closed
        public static KCCErrorCodes ldisconnectDevice(ref DeviceHandler _h)
        {
            lock (m_commLock)
            {
                return disconnectDevice(ref _h);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes disconnectDevice(ref DeviceHandler _h);

        //Set device parameters
        // Devide should be connnected to the device prior calling this.
        // DeviceParam _pParams, should point directly to array of parameters, being selectively updated:
        // those which value should be put to the device must be of the same type as in deviceParameters array,
        // the ones with unspecified type will not be updated with new values.
        // Returns:
        // KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes ldevSetParams(ref DeviceHandler _h, KeyParameter[] _pParams, int _count)
        {
            lock (m_commLock)
            {
                return devSetParams(ref _h, _pParams, _count);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetParams(ref DeviceHandler _h, KeyParameter[] _pParams, int _count);

        //Get device parameters
        ///Device should be connnected to the device prior to call this function.
        /// Get all the parameters which are known from deviceParameters list, to the _pParams array.
        /// Returns:
        /// KCC_WRONG_ARGUMENTS - wrong arguments
        /// KCC_FPGA_NOT_PROGRAMMED - 
        /// KCC_NOT_ALL_PARAMETERS_GET - 
        public static KCCErrorCodes ldevGetParams(ref DeviceHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] KeyParameter[] _pParams, int _count)
        {
            lock (m_commLock)
            {
                return devGetParams(ref _h, _pParams, _count);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetParams(ref DeviceHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] KeyParameter[] _pParams, int _count);

        //Get device parameters
        ///Device should be connnected to the device prior to call this function.
        /// Get all the parameters which are known from deviceParameters list, to the _pParams array.
        /// Returns:
        /// KCC_WRONG_ARGUMENTS - wrong arguments
        /// KCC_FPGA_NOT_PROGRAMMED - 
        /// KCC_NOT_ALL_PARAMETERS_GET - 
        public static KCCErrorCodes ldevGetDefParams(ref DeviceHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] KeyParameter[] _pParams, int _count)
        {
            lock (m_commLock)
            {
                return devGetDefParams(ref _h, _pParams, _count);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetDefParams(ref DeviceHandler _h, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] KeyParameter[] _pParams, int _count);


        //Send keep alive packet
        // Must be sent at least each 10 seconds from the connected device.
        // Otherwise device is going to close current connection (saving network resources), and one must questiIKCo existense of the device in network again.
        public static KCCErrorCodes ldevSendKeepAlive(ref DeviceHandler _h)
        {
            lock (m_commLock)
            {
                return devSendKeepAlive(ref _h);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSendKeepAlive(ref DeviceHandler _h);

        //Get device status
        // Reading this status means that FPGA gets programmed with current configuration.
        // Returns:
        // KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes ldevGetStatus(ref DeviceHandler _h)
        {
            lock (m_commLock)
            {
                return devGetStatus(ref _h);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetStatus(ref DeviceHandler _h);

        /// <summary>
        /// Four 32-bit values with no padding (16 bytes). This is embedded in DeviceInfo, so
        /// changing it shifts DeviceInfo's later fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceVersion
        {
            public uint armVersion;
            public uint fpgaVersion;
            public uint niosVersion;
            public uint hardwareVersion;
        }

        //get device version
        public static KCCErrorCodes ldevGetVersion(ref DeviceHandler _h, [In, Out] ref DeviceVersion _version)
        {
            lock (m_commLock)
            {
                return devGetVersion(ref _h, ref _version);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetVersion(ref DeviceHandler _h, [In, Out] ref DeviceVersion _version);

        //Device FPGa config
        // To configure FPGA, an FPGA configuration raw data has to be given.
        // Used by the application only. For inner purposes.
        public static KCCErrorCodes ldevFpgaConfig(ref DeviceHandler _h, byte[] _pConfigData, uint _configSize)
        {
            lock (m_commLock)
            {
                return devFpgaConfig(ref _h, _pConfigData, _configSize);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devFpgaConfig(ref DeviceHandler _h, byte[] _pConfigData, uint _configSize);

        //Set a name
        //Sets a name of the particular device.
        // There's a limit of string of name size == MaxNameSize
        // No validation of the same name is performed as of device name validation. It's an application business level.
        public static KCCErrorCodes ldevSetName(ref DeviceHandler _h, byte[] _pName, uint _nameSize)
        {
            lock (m_commLock)
            {
                return devSetName(ref _h, _pName, _nameSize);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetName(ref DeviceHandler _h, byte[] _pName, uint _nameSize);

        //IP
        //can contain either static or dynamic lease information
        //This should be dword aligned, thus set to maximum;
        // Byte ordering is: 10.1.3.3 - unsigned int 10133010 - first v - byte highest
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IPConfig
        {
            public UInt32 ipAddr;
            public UInt32 ipMask;
            public UInt32 ipGateway;

            /// <summary>
            /// An all-zero address, mask and gateway is how DHCP mode is represented. Any non-zero
            /// field makes this false, so a partly filled static config is not read as DHCP.
            /// </summary>
            public bool dhcpEnabled()
            {
                return (ipAddr == 0 && ipMask == 0 && ipGateway == 0);
            }
        }

        //get device ip status
        public static KCCErrorCodes ldevGetIPConfig(ref DeviceHandler _h, [In, Out] ref IPConfig _pIPConfig)
        {
            lock (m_commLock)
            {
                return devGetIPConfig(ref _h, ref _pIPConfig);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetIPConfig(ref DeviceHandler _h, [In, Out] ref IPConfig _pIPConfig);

        //Set device IP mode: static, or DHCP.
        //Input structure can contain either static or dynamic lease information
        //Dynamic lease one means passing either zeroed string, or string which is not composed of the numbers 0-255 divided by dots.
        //Static leasing is passing four bytes, masks sequence and gateway.
        //In both cases, one always have to have a valid IPTunerConfig structure. The one with zeroed, or empty-string content is considered dynamic.
        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetIPConfig(ref DeviceHandler _h, ref IPConfig _pIPConfig);

        //Set device IP mode: static, or DHCP.
        //Input structure can contain either static or dynamic lease information
        //Dynamic lease one means passing either zeroed string, or string which is not composed of the numbers 0-255 divided by dots.
        //Static leasing is passing four bytes, masks sequence and gateway.
        //In both cases, one always have to have a valid IPTunerConfig structure. The one with zeroed, or empty-string content is considered dynamic.
        public static KCCErrorCodes ldevSetIPConfig(ref DeviceHandler _h, ref IPConfig _pIPConfig)
        {
            lock (m_commLock)
            {
                return devSetIPConfig(ref _h, ref _pIPConfig);
            }
        }

        //Set device output
        //Only a mode is provided. Matte switch is done via alpha_matte, and video formats derived from inputs.
        //Everything else is just UI elements.
        //Enabling mirror means putting mirror of current device output video formats description onto the output
        public enum MatteDisplay : uint
        {
            MD_BOTH = 0,
            MD_PREVIEW = 1,
            MD_PROGRAM = 2
        };

        //set device output
        public static KCCErrorCodes ldevSetOutputConfig(ref DeviceHandler _h, MatteDisplay _mode, uint _enableMirror)
        {
            lock (m_commLock)
            {
                return devSetOutputConfig(ref _h, _mode, _enableMirror);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetOutputConfig(ref DeviceHandler _h, MatteDisplay _mode, uint _enableMirror);

        //Get device output
        //This one is here for the completion reason only, as I don't see any use for it.
        //Since one sets device output and just keeps it forever.
        // Mirror joke may become true - one will probably disable it once enabled.
        public static KCCErrorCodes ldevGetOutputConfig(ref DeviceHandler _h, ref MatteDisplay _pMode, out uint _pMirrorEnabled)
        {
            lock (m_commLock)
            {
                return devGetOutputConfig(ref _h, ref _pMode, out _pMirrorEnabled);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetOutputConfig(ref DeviceHandler _h, ref MatteDisplay _pMode, out uint _pMirrorEnabled);

        /// <summary>
        /// The numeric values are what the device uses; keep them fixed.
        /// </summary>
        public enum InputType : uint
        {
            IT_SDI = 0,
            IT_HDMI = 1,
            IT_VGA = 2
        };

        /// <summary>
        /// Returns an empty string for any value outside the three known types. Callers that
        /// display it need to allow for that.
        /// </summary>
        public static string inputTypeToString(InputType _it)
        {
            string it = "";
            switch(_it)
            {
                case InputType.IT_SDI:
                    it = Resources.icradioCamIntSDI;
                    break;
                case InputType.IT_HDMI:
                    it = Resources.icradioCamIntHDMI;
                    break;
                case InputType.IT_VGA:
                    it = Resources.icradioBKGIntVGA;
                    break;
            }
            return it;
        }

        //set input configuration
        public static KCCErrorCodes ldevSetInputConfig(ref DeviceHandler _h, InputType _cameraInputType, InputType _backgroundInputType)
        {
            lock (m_commLock)
            {
                return devSetInputConfig(ref _h, _cameraInputType, _backgroundInputType);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetInputConfig(ref DeviceHandler _h, InputType _cameraInputType, InputType _backgroundInputType);

        //get input configuration
        public static KCCErrorCodes ldevGetInputConfig(ref DeviceHandler _h, ref InputType _cameraInputType, ref InputType _backgroundInputType)
        {
            lock (m_commLock)
            {
                return devGetInputConfig(ref _h, ref _cameraInputType, ref _backgroundInputType);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetInputConfig(ref DeviceHandler _h, ref InputType _cameraInputType, ref InputType _backgroundInputType);

        //keyer config
        //Sets alphamatte
        //Disables or enables device alphamatte output.
        // This function is equivalent to push-pull button on the device itself.
        public static KCCErrorCodes ldevSetAlphaMatte(ref DeviceHandler _h, uint _enable)
        {
            lock (m_commLock)
            {
                return devSetAlphaMatte(ref _h, _enable);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSetAlphaMatte(ref DeviceHandler _h, uint _enable);

        //Get alphamatte status
        //Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments
        //  KCC_CANT_GET_STATUS - can't read alphamatte flag status from the device
        public static KCCErrorCodes ldevGetAlphaMatte(ref DeviceHandler _h, out uint _pEnabled)
        {
            lock (m_commLock)
            {
                return devGetAlphaMatte(ref _h, out _pEnabled);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetAlphaMatte(ref DeviceHandler _h, out uint _pEnabled);

        //get video formats
        public static KCCErrorCodes ldevGetVideoFormats(ref DeviceHandler _h, out VideoFormatDesc _pCameraFormat, out VideoFormatDesc _pBackgroundFormat, out VideoFormatDesc _pOutputFormat)
        {
            lock (m_commLock)
            {
                return devGetVideoFormats(ref _h, out _pCameraFormat, out _pBackgroundFormat, out _pOutputFormat);
            }
        }

        /// <summary>
        /// Explicit values matching the native codes. VF_UNDEFINED and any unknown value fall to
        /// the default branch in videoFormatToString.
        /// </summary>
        public enum VideoFormats : uint
        {
            VF_UNDEFINED = 0,
            VF_CUSTOM = 1,
            VF_PAL = 2,
            VF_NTSC = 3,
            VF_1080i50 = 4,
            VF_1080i59 = 5,
            VF_1080i60 = 6,
            VF_720p50 = 7,
            VF_720p59 = 8,
            VF_720p60 = 9,
            VF_1080p50 = 10,
            VF_1080p59 = 11,
            VF_1080p60 = 12,
            VF_1080p24 = 13,
            VF_1080p25 = 14,
            VF_1080p29 = 15,
            VF_1080p30 = 16
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]

        public struct VideoFormatDesc
        {
            public VideoFormats format;
            public uint width;
            public uint height;
            public uint interlace;
            public uint fps;
        };

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetVideoFormats(ref DeviceHandler _h, out VideoFormatDesc _pCameraFormat, out VideoFormatDesc _pBackgroundFormat, out VideoFormatDesc _pOutputFormat);

        //device preset saving/loading mechanism
        //Device should be configured prior saving a preset.
        // There're 10 presets on device, 32 symvols in _pName.
        // Note:
        // Since preset means configuration of input parameters, and that modifies video formats
        // it's important to explicitly update corresponding variables, so pass them to devSetParams.

        //load preset
        //loads preset with specified index _idx to the device
        //Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments
        //  KCC_UPDATE_VERIFY_FAILED - verifying status of device failed after set params call
        public static KCCErrorCodes ldevLoadPreset(ref DeviceHandler _h, uint _idx)
        {
            lock (m_commLock)
            {
                return devLoadPreset(ref _h, _idx);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devLoadPreset(ref DeviceHandler _h, uint _idx);

        //save preset
        //Saves current device configuration (params + matte + output_config) to the preset with index _idx, with name _pName (size _nameSize)
        //Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments

        public static KCCErrorCodes ldevSavePreset(ref DeviceHandler _h, uint _idx, byte[] _pName, uint _nameSize)
        {
            lock (m_commLock)
            {
                return devSavePreset(ref _h, _idx, _pName, _nameSize);
            }
        }

        //Get preset name
        //Get name of the preset at the corresponding index
        //Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments
        //  KCP_SUCCESS - ok
        public static KCCErrorCodes ldevGetPresetName(ref DeviceHandler _h, uint _idx, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] _pName, uint _nameSize)
        {
            lock (m_commLock)
            {
                return devGetPresetName(ref _h, _idx, _pName, _nameSize);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devSavePreset(ref DeviceHandler _h, uint _idx, byte[] _pName, uint _nameSize);
        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetPresetName(ref DeviceHandler _h, uint _idx, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] _pName, uint _nameSize);

        // Detect background color
        //Detects background color of the specified background image representation.
        // Device should be configured with proper background input type and proper video format.
        //Structure ReferenceColors contains green and bluish color components in RGB format {0..1} - detected values
        //  - they depend on current background color and where on it one measured.
        //  This measurement is then in use by keying algorithm as a device reference colors, so make sure 
        //  you won't change background input configuration later on.
        //Structure BackgroundColor contains background color components in RGB format {0..1}
        //  - this is detected currently used background color, it's not used anywhere later on by library logic, and thus not that important.
        // Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments or internal error in detection algorithm
        public static KCCErrorCodes ldevFindBackgroundColor(ref DeviceHandler _h, out BackgroundColor _pColor)
        {
            lock (m_commLock)
            {
                return devFindBackgroundColor(ref _h, out _pColor);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devFindBackgroundColor(ref DeviceHandler _h, out BackgroundColor _pColor);

        //get reference colors
        // Get reference colors from the device
        // Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes ldevGetRefColors(ref DeviceHandler _h, out ReferenceColors _pColors)
        {
            lock (m_commLock)
            {
                return devGetRefColors(ref _h, out _pColors);
            }
        }

        //Reference colors information
        //_pColors: contains green and blue reference which are detected or set by user

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BackgroundColor
        {
            public float r;
            public float g;
            public float b;
        }

        /// <summary>
        /// Six floats: the green reference first, then the blue one. The field order must match the
        /// native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReferenceColors
        {
            public float green_r;
            public float green_g;
            public float green_b;
            public float blue_r;
            public float blue_g;
            public float blue_b;
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes devGetRefColors(ref DeviceHandler _h, out ReferenceColors _pColors);

        //DeviceFirmwareHandler - Handler to the firmware binary file,
        //which is then could be read to assess version of the firmware.
        //and used to update the device.

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FirmwareTime
        {
            ///unsigned shor
            public ushort sec;

            ///unsigned shor
            public ushort min;

            ///unsigned shor
            public ushort hour;

            ///unsigned shor
            public ushort day;

            ///unsigned shor
            public ushort month;

            ///unsigned shor
            public ushort year;
        }

        //firmware reader
        //contains information from firmware binary file
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FirmwareHandler
        {
            nint firmwareHeader;
            nint firmwareData;
        }

        //Open firmware file
        // It's then needed to read
        // Close should be called after done with the file.
        //Returns:
        // KCC_WRONG_ARGUMENTS - wrong arguments
        // KCC_CANT_OPEN_FILE - specific firmware file can't be read
        // KCC_INVALID_FIRMWARE_FILE - firmware file content is invalid, it's not likely made by the vendor's tool
        public static KCCErrorCodes lfirmwareOpen(ref FirmwareHandler _fh, byte[] _pName)
        {
            lock (m_commLock)
            {
                return firmwareOpen(ref _fh, _pName);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes firmwareOpen(ref FirmwareHandler _fh, byte[] _pName);

        //close firmware binary file
        //Returns:
        // KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes lfirmwareClose(ref FirmwareHandler _fh)
        {
            lock (m_commLock)
            {
                return firmwareClose(ref _fh);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes firmwareClose(ref FirmwareHandler _fh);

        //get firmware version
        //Returns:
        // KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes lfirmwareGetVersion(ref FirmwareHandler _fh, ref DeviceVersion _version)
        {
            lock (m_commLock)
            {
                return firmwareGetVersion(ref _fh, ref _version);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes firmwareGetVersion(ref FirmwareHandler _fh, ref DeviceVersion _version);

        //get firmware creation time
        //Returns:
        //
        // KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes lfirmwareGetCreationTime(ref FirmwareHandler _fh, ref FirmwareTime _time)
        {
            lock(m_commLock)
            {
                return firmwareGetCreationTime(ref _fh, ref _time);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes firmwareGetCreationTime(ref FirmwareHandler _fh, ref FirmwareTime _time);

        //update device firmware
        //Device should be connected to do this.
        //  Usually this one is called to update firmware on the device when new version of it is appeared, so the user would get update notification via device connection status message.
        //  If the device firmware is up-to-date, one will get a sucessful message in response.
        // Use after device is found via deviceFactoryFindDevices,
        // before device configuration (e.g. before connectDevice)
        // Returns:
        //  KCC_WRONG_ARGUMENTS - wrong arguments
        public static KCCErrorCodes lfirmwareUpdate(ref DeviceHandler _h, ref FirmwareHandler _fh)
        {
            lock (m_commLock)
            {
                return firmwareUpdate(ref _h, ref _fh);
            }
        }

        [DllImport("KeyCommCore.dll")]
        static extern KCCErrorCodes firmwareUpdate(ref DeviceHandler _h, ref FirmwareHandler _fh);


        /// ADDITIONAL GUI FUNCTIONS
        /// 
        /// mostly used for update functionality and correct display of video format information

        static public string videoFormatToString(VideoFormatDesc _frm)
        {
            string str = "";
            switch (_frm.format)
            {
                case VideoFormats.VF_PAL:
                    {
                        str = Resources.formatPAL;
                        break;
                    }
                case VideoFormats.VF_NTSC:
                    {
                        str = Resources.formatNTSC;
                        break;
                    }
                case VideoFormats.VF_1080i50:
                    {
                        str = "1080i50";
                        break;
                    }
                case VideoFormats.VF_1080i59:
                    {
                        str = "1080i59";
                        break;
                    }
                case VideoFormats.VF_1080i60:
                    {
                        str = "1080i60";
                        break;
                    }
                case VideoFormats.VF_720p50:
                    {
                        str = "720p50";
                        break;
                    }
                case VideoFormats.VF_720p59:
                    {
                        str = "720p59";
                        break;
                    }
                case VideoFormats.VF_720p60:
                    {
                        str = "720p60";
                        break;
                    }
                case VideoFormats.VF_1080p50:
                    {
                        str = "1080p50";
                        break;
                    }
                case VideoFormats.VF_1080p59:
                    {
                        str = "1080p59";
                        break;
                    }
                case VideoFormats.VF_1080p60:
                    {
                        str = "1080p60";
                        break;
                    }
                case VideoFormats.VF_1080p24:
                    {
                        str = "1080p24";
                        break;
                    }
                case VideoFormats.VF_1080p25:
                    {
                        str = "1080p25";
                        break;
                    }
                case VideoFormats.VF_1080p29:
                    {
                        str = "1080p29";
                        break;
                    }
                case VideoFormats.VF_1080p30:
                    {
                        str = "1080p30";
                        break;
                    }
                case VideoFormats.VF_CUSTOM:
                    {
                        // fps arrives in thousandths. For example, 59940 becomes 59.94 and 25000
                        // becomes 25.0.
                        double fps = _frm.fps / 1000.0;
                        str = Resources.formatCustom + " " + _frm.width + "x" + _frm.height;
                        // Tolerance for snapping to a standard rate. For example, 29970 becomes
                        // 29.97 and snaps to 29.97, while 23976 (23.976) matches nothing and stays
                        // as it is.
                        double mm = 0.01; //mistake to compare float
                        if (Math.Abs(fps - 60) < mm)
                        {
                            fps = 60;
                        }
                        else if (Math.Abs(fps - 59.94) < mm)
                        {
                            fps = 59.94;
                        }
                        else if (Math.Abs(fps - 50) < mm)
                        {
                            fps = 50;
                        }
                        else if (Math.Abs(fps - 30) < mm)
                        {
                            fps = 30;
                        }
                        else if (Math.Abs(fps - 29.97) < mm)
                        {
                            fps = 29.97;
                        }
                        else if (Math.Abs(fps - 25) < mm)
                        {
                            fps = 25;
                        }
                        else if (Math.Abs(fps - 24) < mm)
                        {
                            fps = 24;
                        }

                        // "0.##" keeps at most two decimals and drops trailing zeros. So 25 prints
                        // as "25", 59.94 as "59.94", and 23.976 as "23.98".
                        str = str + " " + fps.ToString("0.##");

                        // Any non-zero interlace value counts as interlaced.
                        if (_frm.interlace != 0)
                        {
                            str = str + " " + Resources.formatInterlaced;
                        }
                        break;
                    }
                // Covers VF_UNDEFINED and any value that is not in the enum.
                default:
                    {
                        str = Resources.formatUndefined;
                        break;
                    }
            }
            return str;
        }


        /// <summary>
        /// Shared by every wrapper in this class. Because lcheckEvents holds it for the whole
        /// native call, which can block for the network timeout when no event arrives, any other
        /// wrapper called meanwhile (including the keep-alive) waits for that time.
        /// </summary>
        private static object m_commLock = new object();
    }
}
