/*
 * Edits the device's network settings, choosing between DHCP and a static address with mask and
 * gateway. BaseDevicePage calls enableControls when the controls should be switched on or off, and
 * calls updateValuesFromDevice when device parameters change. That method loads the IP
 * configuration into m_ip and the address controls. The radio handlers switch m_dhcp, and the
 * address change handlers copy typed values into m_ip. Save asks for confirmation and writes m_ip
 * to the current device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for IPConfigWnd.xaml
    /// </summary>
    public partial class IPConfigWnd : Window
    {
        BaseDevicePage m_base = new BaseDevicePage();

        private KeyCommCore.IPConfig m_origIp;
        private KeyCommCore.IPConfig m_ip;

        private bool m_dhcp = true;

        public IPConfigWnd()
        {
            InitializeComponent();

            // Both callbacks are handed over here, so the window reacts to device changes from
            // construction onward.
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
       }

        private void enableControls(bool _enable)
        {
            this.labelSDescription.IsEnabled = _enable;
            this.radioDHCP.IsEnabled = _enable;
            this.radioStaticIP.IsEnabled = _enable;
            this.labelSIP.IsEnabled = _enable;
            this.ipAddress.IsEnabled = _enable;
            this.labelSIPMask.IsEnabled = _enable;
            this.ipMask.IsEnabled = _enable;
            this.labelSIPGeteway.IsEnabled = _enable;
            this.ipGateway.IsEnabled = _enable;
            this.buttonSave.IsEnabled = _enable;
            // The lines above enable every control at once, so updateControls must run afterwards
            // to disable the static-address fields again while DHCP is selected.
            if (_enable)
            {
                updateControls();
            }
        }

        private void updateControls()
        {
            // In WPF, checking a radio button that was unchecked raises its Checked handler. That
            // handler stores the same m_dhcp value and calls this method again, and the repeated
            // call raises no further event.
            if (m_dhcp)
            {
                radioDHCP.IsChecked = true;
            }
            else
            {
                radioStaticIP.IsChecked = true;
            }

            // For example, with m_dhcp true the address, mask and gateway fields and their labels
            // are disabled, and they become editable only for a static address.
            bool bNewState = !m_dhcp;
            ipAddress.IsEnabled  = bNewState;
            ipMask.IsEnabled = bNewState;
            ipGateway.IsEnabled = bNewState;

            labelSIP.IsEnabled = bNewState;
            labelSIPMask.IsEnabled = bNewState;
            labelSIPGeteway.IsEnabled = bNewState;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device dev = m_base.Device;
            if (dev != null)
            {
                // Only a change that includes the DevFrmCfg flag reloads the settings; a change
                // carrying other flags alone leaves the fields as they are.
                if ((_type & Device.ParamsChangedType.DevFrmCfg) != Device.ParamsChangedType.DevFrmCfg)
                {
                    return;
                }

                m_ip = dev.getIPConfig();
                m_origIp = m_ip;
                // The DHCP choice comes from the loaded configuration, and the address controls
                // are then filled from m_ip whichever mode is set.
                m_dhcp = m_origIp.dhcpEnabled();

                updateControls();
                updateControlsValues();
            }
        }

        /// <summary>
        /// Refresh IPAddress Control values with the new settings
        /// </summary>
        private void updateControlsValues()
        {
            this.ipAddress.Address = m_ip.ipAddr;
            this.ipMask.Address = m_ip.ipMask;
            this.ipGateway.Address = m_ip.ipGateway;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show(Properties.Resources.msgIPCfgChange, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                Device dev = ((App)Application.Current).CurrentDevice;
                if (dev != null)
                {
                    // In DHCP mode all three addresses are sent as 0 rather than the values typed
                    // into the fields.
                    if (m_dhcp)
                    {
                        m_ip.ipAddr = 0;
                        m_ip.ipMask = 0;
                        m_ip.ipGateway = 0;
                    }

                    else
                    {
                        m_ip.ipAddr = this.ipAddress.Address;
                        m_ip.ipMask = this.ipMask.Address;
                        m_ip.ipGateway = this.ipGateway.Address;
                    }

                    try
                    {
                        dev.setIPConfig(m_ip);
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    }
                    // The window closes after the attempt even if setIPConfig threw. If there is
                    // no current device it stays open.
                    Close();
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void radioDHCP_Checked(object sender, RoutedEventArgs e)
        {
            m_dhcp = true;
            updateControls();
        }

        private void radioStaticIP_Checked(object sender, RoutedEventArgs e)
        {
            m_dhcp = false;
            updateControls();
        }
        
        /// <summary>
        /// Stores the typed IP address so it is kept when switching the type of setting.
        /// </summary>
        private void addrIP_Changed(object sender, RoutedEventArgs e)
        {
            // Because of this copy, m_ip already holds the edited address before Save reads the
            // controls again in static mode.
            m_ip.ipAddr = ipAddress.Address;
        }

        /// <summary>
        /// Stores the typed IP address mask so it is kept when switching the type of setting.
        /// </summary>
        private void addrMask_Changed(object sender, RoutedEventArgs e)
        {
            m_ip.ipMask = ipMask.Address;
        }

        /// <summary>
        /// Stores the typed gateway address so it is kept when switching the type of setting.
        /// </summary>
        private void addrG_Changed(object sender, RoutedEventArgs e)
        {
            m_ip.ipGateway = ipGateway.Address;
        }
    }
}
