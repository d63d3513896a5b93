/*
 * Wraps a native device-factory handle and turns its discovery results into managed device
 * descriptions. The constructor invalidates the handle. `initialize` creates it against a
 * communication channel and keeps that channel. `findDevices` sends a discovery packet, reads up
 * to MaxDeviceCount entries and copies each entry's fixed byte buffers into managed objects.
 * `createDevice` connects a new Device over the stored channel, so `initialize` must run first.
 * Native failures throw CommException carrying the error code, except in discovery reading, where
 * a failure yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace IxvaNor.Communication
{
    public class DeviceFactory
    {
        private KeyCommCore.DeviceFactoryHandler m_devFactoryHandler;
        private CommunicationChannel m_communicationChannel;

        public DeviceFactory()
        {
            // Puts the handle into a known invalid state before `initialize` creates the real one.
            KeyCommCore.linvalidateUniHandle(ref m_devFactoryHandler.uniHandle);
        }

        public void initialize(CommunicationChannel _commCh)
        {
            KeyCommCore.KCCErrorCodes kccErr = KeyCommCore.ldeviceFactoryCreate(_commCh.m_communicationChannelHandle, ref m_devFactoryHandler, FactoryTimeOut);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                throw new CommException(Properties.Resources.errorInternal + ((Int32)kccErr));
            }
            // The channel is stored only after native creation succeeds; `createDevice` later
            // connects each new device over it.
            m_communicationChannel = _commCh;
        }

        public void destroy()
        {
            // A non-OK close throws, with the integer error code appended to the resource message.
            KeyCommCore.KCCErrorCodes kccErr = KeyCommCore.ldeviceFactoryClose(ref m_devFactoryHandler);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                throw new CommException(Properties.Resources.errorInternal + ((Int32)kccErr));
            }
        }

        public Device createDevice(Device.Description _desc, bool _forFirmwareUpdate = false)
        {
            Device dev = new Device(_desc, m_devFactoryHandler);
            // Connects over the channel saved by `initialize` and passes the firmware-update flag
            // through unchanged.
            dev.connect(m_communicationChannel, _forFirmwareUpdate);

            return dev;
        }

        private unsafe void copyUnsafe(byte* _dst, byte* _src, int _count)
        {
            // Copies exactly _count bytes one at a time, so the caller must ensure both buffers
            // hold at least that many.
            for (int index = 0; index < _count; index++)
            {
                *_dst = *_src;
                _dst++;
                _src++;
            }
        }

        public unsafe List<Device.Description> findDevices()
        {
            // The discovery packet is sent before reading, so the find call below can collect the
            // replies.
            KeyCommCore.KCCErrorCodes kccErr = KeyCommCore.ldeviceFactorySendDiscoveryPacket(ref m_devFactoryHandler);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                throw new CommException(Properties.Resources.errorInternal + ((Int32)kccErr));
            }
            KeyCommCore.DeviceInfo[] devInfoArr = new KeyCommCore.DeviceInfo[MaxDeviceCount];
            List<Device.Description> result = new List<Device.Description>();
            // deviceCount is in/out: passed in as the array capacity, the native call writes back
            // how many entries it filled.
            UInt32 deviceCount = (UInt32)MaxDeviceCount;
            kccErr = KeyCommCore.ldeviceFactoryFindDevices(ref m_devFactoryHandler, devInfoArr, ref deviceCount);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                // A failed find is treated as zero devices, so the method returns an empty list
                // instead of throwing.
                deviceCount = 0;
            }
            if (deviceCount > 0)
            {
                for (UInt32 devCounter = 0; devCounter < deviceCount; devCounter++)
                {
                    Device.Description desc = new Device.Description();
                    Byte[] ipArr = new Byte[KeyCommCore.DeviceInfo.AddressSize];
                    Byte[] macArr = new Byte[KeyCommCore.DeviceInfo.macAddressSize];
                    Byte[] nameArr = new Byte[KeyCommCore.DeviceInfo.NameMaxSize];
                    // Pins the native struct's inline buffers and the managed arrays so the raw
                    // pointers stay valid during the copy. Each copy length comes from the managed
                    // array, sized by the DeviceInfo constants.
                    fixed (Byte* ipP = devInfoArr[devCounter].address)
                        fixed (Byte* bufIp = ipArr)
                            fixed (Byte* macP = devInfoArr[devCounter].mac)
                                fixed (Byte* macBuf = macArr)
                                    fixed (Byte* nameP = devInfoArr[devCounter].name)
                                        fixed (Byte* nameBuf = nameArr)
                                        {
                                            copyUnsafe(bufIp, ipP, ipArr.Length);
                                            copyUnsafe(macBuf, macP, macArr.Length);
                                            copyUnsafe(nameBuf, nameP, nameArr.Length);
                                        }
                    // IPAddress decides the family from the byte count: 4 bytes give IPv4 and 16
                    // give IPv6, while other lengths throw.
                    desc.address = new System.Net.IPAddress(ipArr);
                    desc.port = devInfoArr[devCounter].port;
                    desc.macAddress = new System.Net.NetworkInformation.PhysicalAddress(macArr);
                    desc.connected = devInfoArr[devCounter].connected;
                    desc.discoverVersion = devInfoArr[devCounter].discoverVersion;
                    desc.deviceVersion.armVersion.set(devInfoArr[devCounter].deviceVersion.armVersion);
                    desc.deviceVersion.niosVersion.set(devInfoArr[devCounter].deviceVersion.niosVersion);
                    desc.deviceVersion.hardwareVersion.set(devInfoArr[devCounter].deviceVersion.hardwareVersion);
                    desc.deviceVersion.fpgaVersion.set(devInfoArr[devCounter].deviceVersion.fpgaVersion);
                    UTF8Encoding encoding = new UTF8Encoding();
                    // The name buffer is fixed-size and NUL-padded, so Trim strips the padding at
                    // both ends, for example bytes "ab\0\0" become "ab".
                    desc.name = encoding.GetString(nameArr).Trim(new char[] { '\0' });
                    result.Add(desc);
                }
            }
            return result;
        }

        /// <summary>
        /// Capacity of the discovery array, so one call reports at most 30 devices.
        /// </summary>
        private static int MaxDeviceCount = 30;
        /// <summary>
        /// Timeout value passed to the native factory creation.
        /// </summary>
        private static int FactoryTimeOut = 10;
    }
}
