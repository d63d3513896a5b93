/*
 * Renames the connected device. BaseDevicePage switches the controls on or off and fills the text
 * box with the device's current name when device parameters change. Save checks the length and
 * sends the new name to the current device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for SetNameWnd.xaml
    /// </summary>
    public partial class SetNameWnd : Window
    {
        BaseDevicePage m_base = new BaseDevicePage();

        public SetNameWnd()
        {
            InitializeComponent();
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
            // Limits typing to 31 characters, the same limit that buttonSave_Click checks.
            textBoxName.MaxLength = 31;
        }

        private void enableControls(bool _enable)
        {
            this.labelSName.IsEnabled = _enable;
            this.textBoxName.IsEnabled = _enable;
            this.buttonSave.IsEnabled = _enable;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device dev = m_base.Device;
            if (dev != null)
            {
                // The name is reloaded only when the change includes the DevFrmCfg flag, so other
                // updates leave the user's edits in place.
                if ((_type & Device.ParamsChangedType.DevFrmCfg) != Device.ParamsChangedType.DevFrmCfg)
                {
                    return;
                }

                this.textBoxName.Text = dev.Desc.name;
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            Device dev = ((App)Application.Current).CurrentDevice;
            if (dev != null)
            {
                // This check covers text longer than 31 characters that was set from code, which
                // MaxLength does not block; a too-long name keeps the window open.
                if (this.textBoxName.Text.Length > 31)
                {
                    int maxLen = 31;
                    MyMessageBox.Show(Properties.Resources.msgNameLength + maxLen + ".", Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    return;
                }
                try
                {
                    dev.setName(this.textBoxName.Text);
                }
                catch (Exception ex)
                {
                    MyMessageBox.Show(ex.Message, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                }
            }
            // The window closes after a save attempt even if setName threw, and also when there is
            // no current device.
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
