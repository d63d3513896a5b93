using System.Windows;
using IxvaNor.Communication;

namespace IxvaNor
{
    /// <summary>
    /// Joins a page or dialog to the App's current device. The owner hands in two callbacks:
    /// enableControls follows whether a device is selected, and updateValuesFromDevice refills the
    /// controls whenever the device reports a change.
    /// </summary>
    public class BaseDevicePage
    {
        public delegate void EnableControls(bool _enable);
        public delegate void UpdateValuesFromDevice(Device.ParamsChangedType _type);

        private EnableControls m_enableControls;
        private UpdateValuesFromDevice m_updateValuesFromDevice;
        /// <summary>
        /// The device whose ParamsChanged this object follows, so it can stop following it once
        /// another device is selected.
        /// </summary>
        private Device m_followedDevice;

        /// <summary>
        /// The device this object follows. Null until initialize and while no device is selected,
        /// so nothing the owner writes before initialize reaches a unit.
        /// </summary>
        public Device Device
        {
            get { return m_followedDevice; }
        }

        /// <summary>
        /// Calls both callbacks at once, also with no device, so the owner's constructor starts
        /// with its controls enabled and filled to match.
        /// </summary>
        public void initialize(EnableControls _enableControls, UpdateValuesFromDevice _updateValuesFromDevice)
        {
            m_enableControls = _enableControls;
            m_updateValuesFromDevice = _updateValuesFromDevice;

            ((App)Application.Current).SelectedDeviceChanged += new App.SelectedDeviceChangedHandler(selectedDeviceChanged);
            selectedDeviceChanged();
        }

        private void selectedDeviceChanged()
        {
            if (m_followedDevice != null)
                m_followedDevice.ParamsChanged -= new Device.ParamsChangedHandler(paramsChanged);
            m_followedDevice = ((App)Application.Current).CurrentDevice;
            if (m_followedDevice != null)
                m_followedDevice.ParamsChanged += new Device.ParamsChangedHandler(paramsChanged);

            m_enableControls(m_followedDevice != null);
            m_updateValuesFromDevice(Device.ParamsChangedType.Params | Device.ParamsChangedType.DevFrmCfg | Device.ParamsChangedType.Presets);
        }

        private void paramsChanged(Device.ParamsChangedType _type)
        {
            m_updateValuesFromDevice(_type);
        }

        public void setParameter(int _id, float _val)
        {
            Device dev = Device;
            if (dev != null)
                dev.setParameter(_id, _val);
        }

        public void setParameterR(int _id, float _val)
        {
            Device dev = Device;
            if (dev != null)
                dev.setParameterR(_id, _val);
        }
    }
}
