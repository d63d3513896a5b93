/*
 * Wraps one device reached through the KeyCommCore native layer. connect fills a native
 * device-info record from a Description, opens the link, reads the firmware version, loads every
 * parameter into a float cache and starts a background thread that sends keep-alives and polls
 * device events. Most getters and setters check m_connected, make one native call through the
 * shared device handle and turn any error code into a CommException. Parameter writes go to the
 * device first and then to the cache, so reads of ordinary ids are served from memory. The worker
 * thread posts loss and change events to the UI dispatcher, while UI-side actions raise
 * ParamsChanged directly. Presets can also be saved to and loaded from a local file made of a
 * fixed header, a format version, a count and raw float values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using IxvaNor.Properties;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace IxvaNor.Communication
{
    /// <summary>
    /// One instance per discovered device. It must be connected before any command, getter or
    /// setter is used, because those throw CommException while m_connected is false.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Milliseconds the worker thread sleeps between keep-alive sends. Together with the limit
        /// of three empty polls below, a silent device is reported lost after about four periods,
        /// roughly six seconds.
        /// </summary>
        public static readonly Int32 KeepAliveSendPeriod = 1500;

        /// <summary>
        /// Raised on the UI dispatcher when the worker thread sees the link fail, and also by
        /// setIPConfig, reconnectDevice and closeDevice. The action tells the handler whether to
        /// close or reconnect, and whether to show a message.
        /// </summary>
        public delegate void DeviceLostHandler(DeviceLostAction _action);
        public event DeviceLostHandler DeviceLost;

        /// <summary>
        /// The type values are bit flags (1, 2, 4), though each raise in this class passes a single
        /// flag.
        /// </summary>
        public delegate void ParamsChangedHandler(ParamsChangedType _type);
        public event ParamsChangedHandler ParamsChanged;

        /// <summary>
        /// Fixed signature written at the start of every preset file and compared byte by byte by
        /// checkSerialHeader. Its 10-byte length also sizes the read buffer in loadPresets.
        /// </summary>
        public static readonly byte[] FILE_HEADER = {0x44, 0x56, 0x4B, 0x65, 0x79, 0x48, 0x44, 0x33, 0x30, 0x30};
        /// <summary>
        /// Format version stored after the header. loadPresets rejects any file whose stored value
        /// differs.
        /// </summary>
        public static readonly Int32 FileVersion = 1;

        /// <summary>
        /// Holds the four firmware and hardware versions as read from the device. Each member
        /// unpacks one 32-bit word.
        /// </summary>
        public struct Version
        {
            public VersionType armVersion;
            public FPGAVersionType fpgaVersion;
            public VersionType niosVersion;
            public VersionType hardwareVersion;

            public void set(UInt32 _arm, UInt32 _fpga, UInt32 _nios, UInt32 _hw)
            {
                armVersion.set(_arm);
                fpgaVersion.set(_fpga);
                niosVersion.set(_nios);
                hardwareVersion.set(_hw);
            }

            /// <summary>
            /// Joins the four parts with colons, for example 02.05:01.02.304:04.00:01.00.
            /// </summary>
            public override string ToString()
            {
                return armVersion + ":" + fpgaVersion + ":" + niosVersion + ":" + hardwareVersion;
            }

            /// <summary>
            /// Splits a 32-bit word into a 16-bit major (high half) and a 16-bit minor (low half).
            /// </summary>
            public struct VersionType
            {
                public UInt16 major;
                public UInt16 minor;

                /// <summary>
                /// Example: 0x00020005 gives major 2 and minor 5.
                /// </summary>
                public void set(UInt32 _ver)
                {
                    major = (UInt16)((_ver & 0xFFFF0000) >> 16);
                    minor = (UInt16)((_ver & 0x0000FFFF));
                }

                /// <summary>
                /// Repacks the two halves, so get after set returns the original word. Because
                /// major sits in the high bits, comparing packed words orders versions by major
                /// first, then by minor.
                /// </summary>
                public UInt32 get()
                {
                    return ((UInt32)major << 16) & 0xFFFF0000 | (UInt32)minor & 0x0000FFFF;
                }

                //the following functions are for comparing versions.
                //comparing = is overloaded because I included this struct in another struct which is inside a list
                // and when using list.contains() the above struct need to implement == operator overloading
                public override bool Equals(object obj)
                {
                    // Equality compares packed values. Any object that is not a VersionType, null
                    // included, is unequal.
                    if (obj is VersionType)
                        return this.get() == ((VersionType)obj).get();
                    else
                        return false;
                }

                /// <summary>
                /// Hashes the packed value, so versions that compare equal also hash alike.
                /// </summary>
                public override int GetHashCode()
                {
                    return this.get().GetHashCode();
                }

                public static bool operator ==(VersionType _arg1, VersionType _arg2)
                {
                    return _arg1.Equals(_arg2);
                }

                public static bool operator !=(VersionType _arg1, VersionType _arg2)
                {
                    return !_arg1.Equals(_arg2);
                }

                /// <summary>
                /// Ordering uses the packed word. For example, 1.FFFF is less than 2.0000 because
                /// 0x0001FFFF &lt; 0x00020000.
                /// </summary>
                public static bool operator >(VersionType _arg1, VersionType _arg2)
                {
                    return _arg1.get() > _arg2.get();
                }

                public static bool operator <(VersionType _arg1, VersionType _arg2)
                {
                    return _arg1.get() < _arg2.get();
                }

                /// <summary>
                /// Hex output with at least two digits per part, so major 2 and minor 10 print as
                /// 02.0A.
                /// </summary>
                public override string ToString()
                {
                    return major.ToString("X2") + "." + minor.ToString("X2");
                }
            }

            /// <summary>
            /// Splits a 32-bit word into an 8-bit major, an 8-bit minor and a 16-bit build, from
            /// high bits to low.
            /// </summary>
            public struct FPGAVersionType
            {
                public byte major;
                public byte minor;
                public UInt16 build;

                /// <summary>
                /// Example: 0x01020304 gives major 1, minor 2 and build 0x0304.
                /// </summary>
                public void set(UInt32 _ver)
                {
                    major = (byte)((_ver & 0xFF000000) >> 24);
                    minor = (byte)((_ver & 0x00FF0000) >> 16);
                    build = (UInt16)((_ver & 0x0000FFFF));
                }

                /// <summary>
                /// Inverse of set. The packed word orders versions by major, then minor, then
                /// build.
                /// </summary>
                public UInt32 get()
                {
                    return ((UInt32)major << 24) & 0xFF000000 | ((UInt32)minor << 16) & 0x00FF0000 | (UInt32)build & 0x0000FFFF;
                }

                //the following functions are for comparing versions.
                //comparing = is overloaded because I included this struct in another struct which is inside a list
                // and when using list.contains() the above struct need to implement == operator overloading
                public override bool Equals(Object obj)
                {
                    if (obj is FPGAVersionType)
                        return this.get() == ((FPGAVersionType)obj).get();
                    else
                        return false;
                }

                public override int GetHashCode()
                {
                    return this.get().GetHashCode();
                }

                public static bool operator ==(FPGAVersionType _arg1, FPGAVersionType _arg2)
                {
                    return _arg1.Equals(_arg2);
                }

                public static bool operator !=(FPGAVersionType _arg1, FPGAVersionType _arg2)
                {
                    return !_arg1.Equals(_arg2);
                }

                public static bool operator >(FPGAVersionType _arg1, FPGAVersionType _arg2)
                {
                    return _arg1.get() > _arg2.get();
                }

                public static bool operator <(FPGAVersionType _arg1, FPGAVersionType _arg2)
                {
                    return _arg1.get() < _arg2.get();
                }

                public override string ToString()
                {
                    // Build is printed with X2, which pads only up to two digits. Build 0x0304
                    // therefore prints as 304, and the example above reads 01.02.304.
                    return major.ToString("X2") + "." + minor.ToString("X2") + "." + build.ToString("X2");
                }

            }

        }

        /// <summary>
        /// Discovery data for one device. connect copies every field into the native record except
        /// connected, which it always sends as 0.
        /// </summary>
        public struct Description
        {
            public IPAddress address;
            public int port;
            public PhysicalAddress macAddress;
            public string name;
            /// <summary>
            /// Nonzero means the device is already held elsewhere, and ToString then adds an in-use
            /// prefix.
            /// </summary>
            public UInt32 connected;
            public Version deviceVersion;
            public int discoverVersion;

            public override string ToString()
            {
                string strRet = "";
                if (connected != 0)
                {
                    strRet += "(Already in use) ";
                }
                strRet += this.name + " [" + IxvaNor.Properties.Resources.textMAC + "=" + this.macToString();
                strRet += ", " + IxvaNor.Properties.Resources.textIP + " =";
                strRet += this.address.ToString();
                strRet += "]";
                return strRet;
            }
            /// <summary>
            /// Formats the hardware address as upper-case hex pairs joined by colons, so bytes 0A
            /// 1B 2C give 0A:1B:2C. An address with no bytes throws IndexOutOfRangeException at
            /// mac[0].
            /// </summary>
            public string macToString()
            {
                string str = "";
                byte[] mac = this.macAddress.GetAddressBytes();
                str += mac[0].ToString("X2");
                for (int i=1;i< mac.Length;i++)
                {
                    str += ":" + mac[i].ToString("X2");
                }
                return str;
            }
        }

        public static ushort majorNIOS = 4;
        public static ushort majorARM = 2;
        public static ushort supportedDiscoverVer = 2;

        /// <summary>
        /// updateFirmware maps native results onto these values. Only KCC_OK and
        /// KCC_OK_CONNECTION_RESET count as success.
        /// </summary>
        public enum FirmwareUpdateResult { Success, SuccessAndReset, ConnectionError, GeneralError }
        public enum DeviceLostAction { Close, ReconnectNoMessage, ReconnectWithMessage, Nothing }
        public enum ParamsChangedType { Params = 0b1, DevFrmCfg = 0b10, Presets = 0b100, }

        /// <summary>
        /// Native handle shared by every device call. The constructor invalidates its uniHandle so
        /// that disconnect can tell whether a native connection was ever opened.
        /// </summary>
        KeyCommCore.DeviceHandler m_devicehandler = new KeyCommCore.DeviceHandler();
        Description m_description;
        /// <summary>
        /// Set by connect, also on the FPGA-not-programmed path, and cleared by disconnect. It
        /// guards every command method.
        /// </summary>
        bool m_connected;
        /// <summary>
        /// Cache of all parameter values, indexed by parameter id from 0 to KEY_PARAM_COUNT - 1.
        /// reloadParams fills it, and it is updated after each successful write.
        /// </summary>
        float[] m_currentParams = new float[KeyParameter.KEY_PARAM_COUNT];
        /// <summary>
        /// Written by the calling thread and read by the worker loop. volatile keeps the loop from
        /// working on a stale false.
        /// </summary>
        volatile bool m_stopThread;
        Thread m_workerThread;
        /// <summary>
        /// Passed to lcheckEvents by the worker thread to fetch pending event flags.
        /// </summary>
        KeyCommCore.DeviceFactoryHandler m_devFactoryHandler;
        Version m_version;

        /// <summary>
        /// Only stores the arguments and invalidates the handle. No native connection is made until
        /// connect.
        /// </summary>
        public Device(Description _desc, KeyCommCore.DeviceFactoryHandler _devFactoryHandler)
        {
            m_devFactoryHandler = _devFactoryHandler;
            KeyCommCore.linvalidateUniHandle(ref m_devicehandler.uniHandle);
            m_description = _desc;
        }

        public Description Desc { get { return m_description; } }

        public bool Connected { get { return m_connected; } }
        public Version DeviceVersion { get { return m_version; } }

        /// <summary>
        /// Throws CommException if already connected. The full path is native connect, version
        /// read, parameter reload and then the worker thread. A firmware-update connect stops after
        /// the native connect, and a KCC_FPGA_NOT_PROGRAMMED result marks the device connected
        /// without reading the version or parameters and without starting the thread.
        /// </summary>
        public unsafe void connect(CommunicationChannel _commCh, bool _forFirmwareUpdate = false)
        {
            if (m_connected)
                throw new CommException(Resources.errorDeviceInUse);

            KeyCommCore.DeviceInfo kccDeviceInfo = new KeyCommCore.DeviceInfo();
            UTF8Encoding utf8 = new UTF8Encoding();

            byte[] addressBytes = m_description.address.GetAddressBytes();
            byte[] macBytes = m_description.macAddress.GetAddressBytes();
            byte[] nameBytes = utf8.GetBytes(m_description.name);

            // Bytes are copied into fixed native buffers. The name buffer is then zero-padded up
            // to NameMaxSize, which assumes the encoded name is not longer than that size.
            for (int i = 0; i < addressBytes.Length; i++)
                kccDeviceInfo.address[i] = addressBytes[i];
            for (int i = 0; i < macBytes.Length; i++)
                kccDeviceInfo.mac[i] = macBytes[i];
            for (int i = 0; i < nameBytes.Length; i++)
                kccDeviceInfo.name[i] = nameBytes[i];
            for (int i = nameBytes.Length; i < KeyCommCore.DeviceInfo.NameMaxSize; i++)
                kccDeviceInfo.name[i] = 0;

            kccDeviceInfo.port = m_description.port;
            kccDeviceInfo.connected = 0;
            kccDeviceInfo.discoverVersion = m_description.discoverVersion;
            kccDeviceInfo.deviceVersion.armVersion = m_description.deviceVersion.armVersion.get();
            kccDeviceInfo.deviceVersion.fpgaVersion = m_description.deviceVersion.fpgaVersion.get();
            kccDeviceInfo.deviceVersion.hardwareVersion = m_description.deviceVersion.hardwareVersion.get();
            kccDeviceInfo.deviceVersion.niosVersion = m_description.deviceVersion.niosVersion.get();

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.lconnectDevice(_commCh.m_communicationChannelHandle, ref m_devicehandler, ref kccDeviceInfo);
            // Any error other than KCC_FPGA_NOT_PROGRAMMED is reported with the device-in-use
            // message, whatever its code.
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                if (ret == KeyCommCore.KCCErrorCodes.KCC_FPGA_NOT_PROGRAMMED)
                {
                    // The device counts as connected, so the command guards pass, but nothing
                    // further is read and no worker thread starts.
                    m_connected = true;
                    return;
                }
                throw new CommException(Resources.errorDeviceInUse);
            }
            
            m_connected = true;

            // Firmware-update connects skip the version and parameter reads and do not start the
            // worker thread.
            if (_forFirmwareUpdate)
                return;

            // Version and parameters are read before the worker starts, so the cache is full
            // before any event can be posted.
            readFirmwareVersion();
            reloadParams();

            startCommThread();
        }


        /// <summary>
        /// Does nothing when not connected. It clears the stop flag before starting the thread,
        /// then spins in 1 ms steps until the thread is alive, so the caller returns only once the
        /// loop has begun.
        /// </summary>
        public void startCommThread()
        {
            if (m_connected)
            {
                m_stopThread = false;
                m_workerThread = new Thread(communicationThread);
                m_workerThread.Start();
                while(!m_workerThread.IsAlive) System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Sets the stop flag and waits for the loop to notice it. The loop checks the flag only at
        /// the top of each pass, so Join can wait up to one sleep period plus the native calls.
        /// Must not run on the worker thread itself, where Join would wait on its own thread. A
        /// second call only sets the flag, since the thread reference is cleared.
        /// </summary>
        public void stopCommThread()
        {
            m_stopThread = true;
            if (m_workerThread != null)
            {
                m_workerThread.Join();
                m_workerThread = null;
            }
        }

        /// <summary>
        /// With _forFirmwareUpdate the worker thread is left running and native disconnect errors
        /// are ignored. m_connected is cleared before the native call, so the object reads as
        /// disconnected even when that call fails and throws.
        /// </summary>
        public void disconnect(bool _forFirmwareUpdate = false)
        {
            if (!_forFirmwareUpdate)
                stopCommThread();

            m_connected = false;
            // The native disconnect runs only for a valid handle, so it is skipped when connect
            // never opened one.
            if (KeyCommCore.lisValidUniHandle(ref m_devicehandler.uniHandle))
            {
                KeyCommCore.KCCErrorCodes ret;
                ret = KeyCommCore.ldisconnectDevice(ref m_devicehandler);
                if (ret != KeyCommCore.KCCErrorCodes.KCC_OK && !_forFirmwareUpdate)
                    throw new CommException(Resources.errorInternal + (int)ret);
            }
        }

        /// <summary>
        /// Checks for subscribers before invoking. Handlers run on whatever thread calls this
        /// method.
        /// </summary>
        private void callDeviceLostDelegate(DeviceLostAction _action)
        {
            if (DeviceLost != null)
                DeviceLost(_action);
        }

        /// <summary>
        /// Public so that callers can raise ParamsChanged themselves. It runs the handlers
        /// synchronously on the caller's thread, unlike notifyDeviceParamsChanged.
        /// </summary>
        public void callParamsChangedDelegate(ParamsChangedType _type)
        {
            if (ParamsChanged != null)
                ParamsChanged(_type);
        }

        /// <summary>
        /// Posts the event to the WPF application's dispatcher at Background priority and returns
        /// at once, so handlers run later on the UI thread. Requires Application.Current to be set.
        /// </summary>
        private void notifyDeviceLost(DeviceLostAction _action)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DeviceLostHandler(callDeviceLostDelegate), _action);
        }

        private void notifyDeviceParamsChanged(ParamsChangedType _type)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ParamsChangedHandler(callParamsChangedDelegate), _type);
        }

        /// <summary>
        /// Each pass sends a keep-alive, sleeps KeepAliveSendPeriod, then polls event flags. A
        /// failed keep-alive ends the thread with ReconnectWithMessage. Any flag resets the miss
        /// counter, while four empty polls in a row (about six seconds) also end it with
        /// ReconnectWithMessage. In both loss cases the thread ends on its own, and m_workerThread
        /// stays set until stopCommThread joins it.
        /// </summary>
        private void communicationThread()
        {
            int keepAliveCounter = 0;

            while (!m_stopThread)
            {
                //first send keep-alive.
                if (!sendKeepAlive())//while not keep alive
                {
                    notifyDeviceLost(DeviceLostAction.ReconnectWithMessage);
                    return;
                }

                System.Threading.Thread.Sleep(KeepAliveSendPeriod);

                UInt32 flags = 0;
                KeyCommCore.lcheckEvents(ref m_devFactoryHandler, ref flags);
                // The flags are tested independently, so one poll can post both a DevFrmCfg change
                // and a Params change.
                if (flags != 0)
                {
                    if ((flags & KeyCommCore.EventFormatChanged) != 0)
                        notifyDeviceParamsChanged(ParamsChangedType.DevFrmCfg);
                    if ((flags & KeyCommCore.EventParamChanged) != 0)
                        notifyDeviceParamsChanged(ParamsChangedType.Params);
                    keepAliveCounter = 0;
                }
                else
                {
                    //If there are no events and no keep alive we might lost communication.
                    keepAliveCounter++;
                    // Counts 1 to 3 are tolerated, and the fourth empty poll in a row ends the
                    // loop. Example: the polls empty, empty, event, empty give counts 1, 2, 0, 1.
                    if (keepAliveCounter > 3)
                    {
                        notifyDeviceLost(DeviceLostAction.ReconnectWithMessage);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// True only for KCC_OK. configureFpga uses it to confirm the device after loading.
        /// </summary>
        public bool checkStatus()
        {
            return KeyCommCore.KCCErrorCodes.KCC_OK == KeyCommCore.ldevGetStatus(ref m_devicehandler);
        }

        /// <summary>
        /// The worker thread calls this on every pass and treats any non-OK code as a lost link.
        /// </summary>
        public bool sendKeepAlive()
        {
            return KeyCommCore.KCCErrorCodes.KCC_OK == KeyCommCore.ldevSendKeepAlive(ref m_devicehandler);
        }

        /// <summary>
        /// Requires a connection. It fills m_version from the native record, and the DeviceVersion
        /// property then returns that value.
        /// </summary>
        private void readFirmwareVersion()
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.DeviceVersion kccVersion = new KeyCommCore.DeviceVersion();

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetVersion(ref m_devicehandler, ref kccVersion);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            m_version.set(kccVersion.armVersion, kccVersion.fpgaVersion, kccVersion.niosVersion, kccVersion.hardwareVersion);
        }

        /// <summary>
        /// Resends the whole cache in one native call, ids 0 to KEY_PARAM_COUNT - 1, without
        /// reading anything back.
        /// </summary>
        public void sendAllCurrentParams()
        {
            List <KeyParameter> allParams = new List<KeyParameter>();
            for (int i = 0; i < m_currentParams.Length; i++)
                allParams.Add(new KeyParameter(i, m_currentParams[i]));

            cmdSetParameter(allParams);
        }

        /// <summary>
        /// Builds one request per id and lets the device fill in the values. Each returned value
        /// goes into the cache slot named by its id, so the order of the returned list does not
        /// matter.
        /// </summary>
        private void reloadParams()
        {
            List<KeyParameter> kParam = new List<KeyParameter>();
            for (int i = 0; i < m_currentParams.Length; i++)
                kParam.Add(new KeyParameter(i));

            cmdGetParameters(ref kParam);

            for (int i = 0; i < kParam.Count; i++)
                m_currentParams[kParam[i].id] = kParam[i].value;
        }

        /// <summary>
        /// Ids from KEY_R_COLOR_BL_ID to KEY_B_COLOR_WH_ID are fetched from the device on every
        /// call and then cached. All other ids come straight from the cache. An id outside the
        /// cache throws IndexOutOfRangeException.
        /// </summary>
        public float getParameter(int _id)
        {
            //get these parameters directly from device. (read-only params)
            if (_id >= KeyParameter.KEY_R_COLOR_BL_ID && _id <= KeyParameter.KEY_B_COLOR_WH_ID)
            {
                List<KeyParameter> kParam = new List<KeyParameter>();
                kParam.Add(new KeyParameter(_id));

                cmdGetParameters(ref kParam);
                m_currentParams[_id] = kParam[0].value;
            }
            return m_currentParams[_id];
        }

        /// <summary>
        /// Sends only when the cached value differs by exact float comparison. The cache is updated
        /// after the send, so a failed send, which throws, leaves the old value in place.
        /// </summary>
        public void setParameter(int _id, float _val)
        {
            if (m_currentParams[_id] != _val)
            {
                cmdSetParameter(_id, _val);
                m_currentParams[_id] = _val;
            }
        }

        /// <summary>
        /// Writes the same value to _id, _id+1 and _id+2 in one call, so _id must be 77 or lower.
        /// Nothing is sent when all three cached values already match.
        /// </summary>
        public void setParameterR(int _id, float _val)
        {
            if (m_currentParams[_id] != _val || m_currentParams[_id + 1] != _val || m_currentParams[_id + 2] != _val)
            {
                List<KeyParameter> param = new List<KeyParameter>();
                param.Add(new KeyParameter(_id, _val));
                param.Add(new KeyParameter(_id + 1, _val));
                param.Add(new KeyParameter(_id + 2, _val));
                cmdSetParameter(param);
                m_currentParams[_id] = _val;
                m_currentParams[_id + 1] = _val;
                m_currentParams[_id + 2] = _val;
            }
        }

        /// <summary>
        /// No change check is made, so the list is always sent. The cache is updated only after a
        /// successful send, and for a repeated id the last entry wins.
        /// </summary>
        public void setParameters(List<KeyParameter> _params)
        {
            cmdSetParameter(_params);
            foreach(KeyParameter kparam in _params)
                m_currentParams[kparam.id] = kparam.value;
        }

        /// <summary>
        /// Makes the three consecutive values equal to the first one when they differ. Example:
        /// 0.5, 0.7, 0.5 becomes 0.5, 0.5, 0.5 through setParameterR.
        /// </summary>
        public void flatRegionParam(int _id)
        {
            if (m_currentParams[_id] != m_currentParams[_id+1] || m_currentParams[_id] != m_currentParams[_id+2] || m_currentParams[_id+1] != m_currentParams[_id+2])
                setParameterR(_id, m_currentParams[_id]);
        }


        /// <summary>
        /// Single-value form of the write, used by setParameter.
        /// </summary>
        private void cmdSetParameter(int _id, float _value)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyParameter [] kccParam = new KeyParameter[1];
            kccParam[0].id = _id;
            kccParam[0].value = _value;
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetParams(ref m_devicehandler, kccParam, 1);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);
        }

        /// <summary>
        /// Sends the list as one array in a single native call, with the count taken from the array
        /// length.
        /// </summary>
        private void cmdSetParameter(List<KeyParameter> _params)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyParameter[] kccParam = _params.ToArray();
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetParams(ref m_devicehandler, kccParam, kccParam.Length);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);
        }

        /// <summary>
        /// The native layer fills in values on an array copy, and the list is then replaced with
        /// the array contents, so the caller sees the filled entries. Errors here use the code's
        /// name as the message instead of errorInternal plus a number.
        /// </summary>
        private void cmdGetParameters(ref List<KeyParameter> _params)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyParameter[] kccParam = _params.ToArray();
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetParams(ref m_devicehandler, kccParam, _params.Count);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(ret.ToString());

            _params.Clear();
            _params.AddRange(kccParam);
        }

        /// <summary>
        /// Same pattern as cmdGetParameters, but it reads factory defaults instead of current
        /// values.
        /// </summary>
        private void cmdGetDefParameters(ref List<KeyParameter> _params)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyParameter[] kccParam = _params.ToArray();
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetDefParams(ref m_devicehandler, kccParam, _params.Count);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            _params.Clear();
            _params.AddRange(kccParam);
        }

        /// <summary>
        /// Order of steps: fetch defaults for every id, check that the count matches, store them in
        /// the cache, switch the alpha matte off, send all defaults, then raise Params
        /// synchronously. The cache holds the defaults before the send, so if the send throws, the
        /// cache and the device can differ.
        /// </summary>
        public void resetToDefault()
        {
            List<KeyParameter> allParams = new List<KeyParameter>();
            for (int i = 0; i < m_currentParams.Length; i++)
                allParams.Add(new KeyParameter(i, 0));

            cmdGetDefParameters(ref allParams);
            // A length mismatch throws with an empty message before the cache is touched.
            if (allParams.Count != m_currentParams.Length)
                throw new CommException("");

            for (int i = 0; i < m_currentParams.Length; i++)
                m_currentParams[i] = allParams[i].value;

            setAlphaMatte(false);

            cmdSetParameter(allParams);

            callParamsChangedDelegate(ParamsChangedType.Params);
        }

        /// <summary>
        /// Reads the whole file, reverses the bits of every byte, sends the buffer to the device
        /// and then checks device status. A missing file throws with an empty message, and read
        /// failures are reported as KCC_APP_CANNOT_READ_FPGA_FILE.
        /// </summary>
        private void configureFpga(string _filePath)
        {
            if (!File.Exists(_filePath))
                throw new CommException("");

            byte[] fileBuff;
            try
            {
                using (FileStream fileStream = File.OpenRead(_filePath))
                {
                    Int64 lenghtOfFile = fileStream.Length;
                    fileBuff = new byte[lenghtOfFile];
                    fileStream.Read(fileBuff, 0, (int)lenghtOfFile);
                    fileStream.Close();
                }
            }
            catch
            {
                throw new CommException(Resources.errorInternal + (int)KeyCommCore.KCCErrorCodes.KCC_APP_CANNOT_READ_FPGA_FILE);
            }

            //We need to reverse the bit order (bit0 will be bit7, bit1 will be bit6 and etc.)
            for (int b = 0; b < fileBuff.Length; b++)
            {
                // Example: 0x01 becomes 0x80, and 0x0C (00001100) becomes 0x30 (00110000).
                int tempSwapByte = (fileBuff[b] & 0b00000001) << 7;
                tempSwapByte |= (fileBuff[b] & 0b00000010) << 5;
                tempSwapByte |= (fileBuff[b] & 0b00000100) << 3;
                tempSwapByte |= (fileBuff[b] & 0b00001000) << 1;
                tempSwapByte |= (fileBuff[b] & 0b00010000) >> 1;
                tempSwapByte |= (fileBuff[b] & 0b00100000) >> 3;
                tempSwapByte |= (fileBuff[b] & 0b01000000) >> 5;
                tempSwapByte |= (fileBuff[b] & 0b10000000) >> 7;

                fileBuff[b] = (byte)tempSwapByte;
            }

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevFpgaConfig(ref m_devicehandler, fileBuff, (UInt32)fileBuff.Length);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            // A non-OK status after a successful configuration call is reported as
            // KCC_APP_CANNOT_GET_CONFIRM_AFTER_FPGA.
            if (!checkStatus())
                throw new CommException(Resources.errorInternal + (int)KeyCommCore.KCCErrorCodes.KCC_APP_CANNOT_GET_CONFIRM_AFTER_FPGA);

        }

        /// <summary>
        /// Writes the 10-byte header, an Int32 FileVersion, an Int32 parameter count and then one
        /// 4-byte float per cached parameter, all in BitConverter's machine byte order. With N
        /// parameters the file is 18 + 4N bytes. Values come from the cache, not from the device,
        /// and cancelling the dialog writes nothing.
        /// </summary>
        public void savePresets()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "Presets";
            sfd.DefaultExt = ".kpf";
            sfd.Filter = Resources.saveSettingFilter;

            if (sfd.ShowDialog() == true)
            {
                string path = sfd.FileName;
                FileStream fs = File.OpenWrite(path);
                fs.Write(FILE_HEADER, 0, FILE_HEADER.Length);
                fs.Write(BitConverter.GetBytes(FileVersion), 0, 4);
                fs.Write(BitConverter.GetBytes(m_currentParams.Length), 0, 4);
                foreach (float param in m_currentParams)
                {
                    fs.Write(BitConverter.GetBytes(param), 0, 4);
                }

                fs.Close();
            }
        }

        /// <summary>
        /// True only if the buffer is at least as long as the header and starts with the header
        /// bytes.
        /// </summary>
        private bool checkSerialHeader(byte[] _buffer)
        {
            if (_buffer.Length < FILE_HEADER.Length)
                return false;
            for (int i = 0; i < FILE_HEADER.Length; i++)
                if (_buffer[i] != FILE_HEADER[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Reverses savePresets: it checks the header, the version and the count, then sends the
        /// values read and raises Params synchronously. A wrong header, a wrong version or a count
        /// of zero or less shows an error box and sends nothing.
        /// </summary>
        public void loadPresets()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".kpf";
            ofd.Filter = Resources.saveSettingFilter;

            if (ofd.ShowDialog() == true)
            {
                string path = ofd.FileName;
                // Disposed on every way out, also when sending the values throws.
                using FileStream fs = File.OpenRead(path);
                byte[] tmpBuff = new byte[FILE_HEADER.Length];
                int headerReadSize = fs.Read(tmpBuff, 0, tmpBuff.Length);
                if (headerReadSize != tmpBuff.Length || !checkSerialHeader(tmpBuff))
                {
                    MyMessageBox.Show(Resources.saveSettingsWrongFormat, Resources.msgTitleError, MyMessageBox.Type.Ok);
                    fs.Close();
                    return;
                }

                // The 10-byte header buffer is reused for the 4-byte integer and float fields, and
                // only its first four bytes are decoded.
                fs.Read(tmpBuff, 0, 4);
                Int32 ver = BitConverter.ToInt32(tmpBuff, 0);
                if (ver == Device.FileVersion)
                {
                    fs.Read(tmpBuff, 0, 4);
                    Int32 paramsCount = BitConverter.ToInt32(tmpBuff, 0);
                    if (paramsCount <= 0)
                    {
                        MyMessageBox.Show(Resources.saveSettingsWrongFormat, Resources.msgTitleError, MyMessageBox.Type.Ok);
                        fs.Close();
                        return;
                    }
                    // A file with more values than the cache holds is cut to the cache length, and
                    // the extra values are not read.
                    if (paramsCount > m_currentParams.Length)
                        paramsCount = m_currentParams.Length;

                    KeyParameter [] kparams = new KeyParameter[paramsCount];
                    List<KeyParameter> kparamList = new List<KeyParameter>();
                    for (int i = 0; i < kparams.Length; i++)
                    {
                        // A file that ends early gives only the values it holds whole.
                        if (fs.Read(tmpBuff, 0, 4) != 4)
                            break;
                        float param = BitConverter.ToSingle(tmpBuff, 0);
                        kparamList.Add(new KeyParameter(i, param));
                        // The cache is written before the send. Ids at or above the number of
                        // values read keep their current values.
                        m_currentParams[i] = param;
                    }

                    // Params is raised only after the send succeeds, so an exception from the send
                    // skips it.
                    cmdSetParameter(kparamList);
                    callParamsChangedDelegate(ParamsChangedType.Params);
                }
                else
                {
                    MyMessageBox.Show(Resources.saveSettingsWrongFileVersion, Resources.msgTitleError, MyMessageBox.Type.Ok);
                    fs.Close();
                    return;
                }

                fs.Close();
            }
        }

        /// <summary>
        /// Requires a connection. On success the new name is stored in the Description, so Desc and
        /// its ToString show it, and DevFrmCfg is raised synchronously.
        /// </summary>
        public void setName(string _newName)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            UTF8Encoding utf8 = new UTF8Encoding();

            // The encoded name is cut to 63 bytes, one character at a time, so that it fits
            // in the 64-byte name field that connect fills from it.
            byte[] nameBuff = utf8.GetBytes(_newName);
            while (nameBuff.Length > 63)
            {
                _newName = _newName.Remove(_newName.Length - 1);
                nameBuff = utf8.GetBytes(_newName);
            }

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetName(ref m_devicehandler, nameBuff, (UInt32)nameBuff.Length);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            m_description.name = _newName;

            callParamsChangedDelegate(ParamsChangedType.DevFrmCfg);
        }

        public KeyCommCore.IPConfig getIPConfig()
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            // Fields are zeroed before the ref call, and the native layer fills them in.
            KeyCommCore.IPConfig ipconfig = new KeyCommCore.IPConfig();
            ipconfig.ipAddr = 0;
            ipconfig.ipGateway = 0;
            ipconfig.ipMask = 0;

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetIPConfig(ref m_devicehandler, ref ipconfig);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            return ipconfig;
        }

        /// <summary>
        /// Stops the worker first, with the same steps as stopCommThread, so the keep-alive loop is
        /// not running during the change and cannot post a loss event of its own. After the new
        /// settings are sent, the device is disconnected and a ReconnectNoMessage is posted. If the
        /// native call fails, it throws with the worker already stopped and the device still
        /// connected.
        /// </summary>
        public void setIPConfig(KeyCommCore.IPConfig _config)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            m_stopThread = true;
            if (m_workerThread != null)
            {
                m_workerThread.Join();
                m_workerThread = null;
            }

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetIPConfig(ref m_devicehandler, ref _config);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            // disconnect calls stopCommThread again, which only sets the flag because the thread
            // reference is already null.
            disconnect();

            notifyDeviceLost(DeviceLostAction.ReconnectNoMessage);
        }

        /// <summary>
        /// Shares one native call with getOutputMirrorConfig. This method returns the matte part
        /// and drops the mirror value, and MD_BOTH is only the starting value for the ref argument.
        /// </summary>
        public KeyCommCore.MatteDisplay getOutputMatteConfig()
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.MatteDisplay matteDisplay = KeyCommCore.MatteDisplay.MD_BOTH;
            UInt32 mirror;

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetOutputConfig(ref m_devicehandler, ref matteDisplay, out mirror);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            return matteDisplay;
        }

        public bool getOutputMirrorConfig()
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.MatteDisplay matteDisplay = KeyCommCore.MatteDisplay.MD_BOTH;
            UInt32 mirror;

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetOutputConfig(ref m_devicehandler, ref matteDisplay, out mirror);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            // Any nonzero mirror value counts as enabled.
            if (mirror == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Writes matte and mirror together, with mirror sent as 1 or 0, then raises DevFrmCfg
        /// synchronously.
        /// </summary>
        public void setOutputConfig(KeyCommCore.MatteDisplay _config, bool _enableMirror)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            UInt32 mirror = (UInt32)(_enableMirror == true ? 1 : 0);
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetOutputConfig(ref m_devicehandler, _config, mirror);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            callParamsChangedDelegate(ParamsChangedType.DevFrmCfg);
        }

        public void getInputConfig(out KeyCommCore.InputType _cameraInputType, out KeyCommCore.InputType _backgroundInputType)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            // The IT_SDI values give the out arguments a value before they are passed by ref, and
            // the native layer overwrites them.
            _cameraInputType = KeyCommCore.InputType.IT_SDI;
            _backgroundInputType = KeyCommCore.InputType.IT_SDI;

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetInputConfig(ref m_devicehandler, ref _cameraInputType, ref _backgroundInputType);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);        
       }

        public void setInputConfig(KeyCommCore.InputType _cameraInputType, KeyCommCore.InputType _backgroundInputType)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetInputConfig(ref m_devicehandler, _cameraInputType, _backgroundInputType);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            callParamsChangedDelegate(ParamsChangedType.DevFrmCfg);
        }

        /// <summary>
        /// Read only; no event is raised.
        /// </summary>
        public void getVideoFormats(out KeyCommCore.VideoFormatDesc _cam, out KeyCommCore.VideoFormatDesc _bkg, out KeyCommCore.VideoFormatDesc _out)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetVideoFormats(ref m_devicehandler, out _cam, out _bkg, out _out);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);
        }

        /// <summary>
        /// Unlike the other getters, a native error returns false instead of throwing, and _color
        /// holds whatever the native call left in it.
        /// </summary>
        public bool findBackgroundColor(out KeyCommCore.BackgroundColor _color)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevFindBackgroundColor(ref m_devicehandler, out _color);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                return false;
            return true;
        }

        public void getRefColors(out KeyCommCore.ReferenceColors _colors)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetRefColors(ref m_devicehandler, out _colors);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);
        }

        /// <summary>
        /// Sends 1 or 0. resetToDefault calls this with false before sending the defaults.
        /// </summary>
        public void setAlphaMatte(bool _enable)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            UInt32 alphaMatte = (UInt32)(_enable ? 1 : 0);
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSetAlphaMatte(ref m_devicehandler, alphaMatte);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);
        }

        public bool getAlphaMatte()
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            UInt32 alphaMatte = 0;
            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetAlphaMatte(ref m_devicehandler, out alphaMatte);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            return alphaMatte != 0;
        }

        /// <summary>
        /// A native error throws before the cache is reloaded. On success every parameter is read
        /// back and Params is raised synchronously.
        /// </summary>
        public void loadPreset(UInt32 _idx)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevLoadPreset(ref m_devicehandler, _idx);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            //after loadPreset, we should readback all the params.
            reloadParams();
            callParamsChangedDelegate(ParamsChangedType.Params);
        }

        public void savePreset(UInt32 _idx, string _newName)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            UTF8Encoding utf8 = new UTF8Encoding();

            //New name can be cut off after 63 bytes!
            byte[] convtName;
            // Each pass encodes the name and then drops one character. The loop ends with the
            // encoding that fits in 63 bytes, which stays inside the 64-byte buffer getPresetName
            // reads. Example: a 70-byte name loses characters until its encoding is 63 bytes or
            // fewer. An empty name is sent as it is.
            do
            {
                convtName = utf8.GetBytes(_newName);
                if (_newName.Length > 0)
                    _newName = _newName.Remove(_newName.Length - 1);
            } while (convtName.Length > 63);

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevSavePreset(ref m_devicehandler, _idx, convtName, (UInt32)convtName.Length);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            // Raised only after a successful save.
            callParamsChangedDelegate(ParamsChangedType.Presets);
        }

        /// <summary>
        /// Reads up to 64 bytes and decodes them as UTF-8, trimming NUL characters at both ends so
        /// the zero padding after a short name is dropped. If decoding throws, the name falls back
        /// to Preset.
        /// </summary>
        public string getPresetName(UInt32 _idx)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            byte[] byteName = new byte[64];
            string strName = "";

            KeyCommCore.KCCErrorCodes ret;
            ret = KeyCommCore.ldevGetPresetName(ref m_devicehandler, _idx, byteName, (UInt32)byteName.Length);
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                throw new CommException(Resources.errorInternal + (int)ret);

            try
            {
                UTF8Encoding utf8 = new UTF8Encoding();
                strName = utf8.GetString(byteName).Trim('\0');
            }
            catch
            {
                strName = "Preset";
            }

            return strName;
        }


        /// <summary>
        /// Maps native results: KCC_OK to Success, KCC_OK_CONNECTION_RESET to SuccessAndReset,
        /// KCC_UPDATE_VERIFY_FAILED to GeneralError, and every other code to ConnectionError. It
        /// does not stop the worker thread itself.
        /// </summary>
        public FirmwareUpdateResult updateFirmware(Firmware _fw)
        {
            if (!m_connected)
                throw new CommException(Resources.errorDeviceNotConnected);

            KeyCommCore.FirmwareHandler kccFirmwareHandler = _fw.FirmwareHandler;

            KeyCommCore.KCCErrorCodes ret;

            ret = KeyCommCore.lfirmwareUpdate
            (
                ref m_devicehandler,
                ref kccFirmwareHandler
            );

            if (ret == KeyCommCore.KCCErrorCodes.KCC_OK)
                return FirmwareUpdateResult.Success;
            if (ret == KeyCommCore.KCCErrorCodes.KCC_OK_CONNECTION_RESET)
                return FirmwareUpdateResult.SuccessAndReset;
            if (ret == KeyCommCore.KCCErrorCodes.KCC_UPDATE_VERIFY_FAILED)
                return FirmwareUpdateResult.GeneralError;
            return FirmwareUpdateResult.ConnectionError;
        }

        /// <summary>
        /// Full disconnect, which stops the worker, followed by a posted ReconnectNoMessage for the
        /// handler to act on.
        /// </summary>
        public void reconnectDevice()
        {
            disconnect();

            notifyDeviceLost(DeviceLostAction.ReconnectNoMessage);
        }

        /// <summary>
        /// With _forFirmwareUpdate only the native link is dropped and no event is posted.
        /// Otherwise the worker is stopped and a Close action is posted.
        /// </summary>
        public void closeDevice(bool _forFirmwareUpdate = false)
        {
            disconnect(_forFirmwareUpdate);

            if (!_forFirmwareUpdate)
                notifyDeviceLost(DeviceLostAction.Close);
        }
    }
}
