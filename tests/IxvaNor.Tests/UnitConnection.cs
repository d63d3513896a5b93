using System;
using System.Collections.Generic;
using IxvaNor.Communication;
using Xunit;

namespace IxvaNor.Tests
{
    /// <summary>
    /// The stand-in keeps one unit in global state, so the tests that use it run one at a time.
    /// </summary>
    [CollectionDefinition("Unit", DisableParallelization = true)]
    public class UnitCollection
    {
    }

    /// <summary>
    /// Joins the Communication classes as App does: a channel, a factory on it, discovery, then
    /// devices from the factory. Dispose frees the unit and closes everything again.
    /// </summary>
    public class UnitConnection : IDisposable
    {
        private CommunicationChannel m_channel = new CommunicationChannel();
        private DeviceFactory m_factory = new DeviceFactory();
        private List<Device> m_devices = new List<Device>();

        public UnitConnection()
        {
            m_channel.initialize();
            m_factory.initialize(m_channel);
        }

        public DeviceFactory Factory { get { return m_factory; } }

        public Device.Description findUnit()
        {
            List<Device.Description> descs = m_factory.findDevices();
            Assert.Single(descs);
            return descs[0];
        }

        public Device open(bool _forFirmwareUpdate = false)
        {
            Device dev = m_factory.createDevice(findUnit(), _forFirmwareUpdate);
            m_devices.Add(dev);
            return dev;
        }

        /// <summary>
        /// Frees the unit and connects again, so the values read come from the unit, not from
        /// the device object's cache.
        /// </summary>
        public Device reopen(Device _dev)
        {
            _dev.disconnect();
            return open();
        }

        public void Dispose()
        {
            foreach (Device dev in m_devices)
                dev.disconnect();
            m_factory.destroy();
            m_channel.destroy();
        }
    }
}
