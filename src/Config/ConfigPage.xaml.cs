/*
 * Shows a read-only summary of the current device's settings (name, firmware, network, inputs,
 * output matte and mirroring) and opens a modal dialog for each group when its button is clicked.
 * The page hands two callbacks to a BaseDevicePage helper: one enables or disables every label and
 * button together, and the other refills the value labels from the device. Refilling happens only
 * for change notifications that carry the DevFrmCfg flag. With no device, all value labels are
 * blanked. The dialogs change settings themselves; this page only displays them.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;
using System.Net;
using IPConfig = IxvaNor.Communication.KeyCommCore.IPConfig;
using MatteDisplay = IxvaNor.Communication.KeyCommCore.MatteDisplay;
using InputType = IxvaNor.Communication.KeyCommCore.InputType;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage : Page
    {
        /// <summary>
        /// Owns the device link for this page and calls back into enableControls and
        /// updateValuesFromDevice.
        /// </summary>
        private BaseDevicePage m_base = new BaseDevicePage();

        public ConfigPage()
        {
            InitializeComponent();

            // Registers the two callbacks after InitializeComponent, so the named controls they
            // touch already exist.
            m_base.initialize(enableControls, updateValuesFromDevice);
        }

        /// <summary>
        /// Switches the caption labels (the "labelS…" ones), the change buttons and the value
        /// labels to the same enabled state.
        /// </summary>
        private void enableControls(bool _enable)
        {
            labelSInfo.IsEnabled = _enable;
            labelSName.IsEnabled = _enable;
            labelSFirmwareCap.IsEnabled = _enable;
            labelSFirmware.IsEnabled = _enable;

            labelSNet.IsEnabled = _enable;
            labelSMAC.IsEnabled = _enable;
            labelSDHCP.IsEnabled = _enable;
            labelSIP.IsEnabled = _enable;
            labelSIPMask.IsEnabled = _enable;
            labelSIPGeteway.IsEnabled = _enable;

            labelSInputsConf.IsEnabled = _enable;
            labelSCamInt.IsEnabled = _enable;
            labelSBkgInt.IsEnabled = _enable;

            labelSOutputsConf.IsEnabled = _enable;
            labelSAlphaMatte.IsEnabled = _enable;
            labelSMirror.IsEnabled = _enable;
            
            


            buttonChangeName.IsEnabled = _enable;
            buttonChangeFirmware.IsEnabled = _enable;

            buttonChangeNet.IsEnabled = _enable;
            buttonInputsConf.IsEnabled = _enable;
            buttonChangeAlphaMatte.IsEnabled = _enable;
            
            labelName.IsEnabled = _enable;
            labelFirmware.IsEnabled = _enable;
            labelMAC.IsEnabled = _enable;
            labelDHCP.IsEnabled = _enable;
            labelIP.IsEnabled = _enable;
            labelIPMask.IsEnabled = _enable;
            labelGateway.IsEnabled = _enable;
            labelCamInt.IsEnabled = _enable;
            labelBkgInt.IsEnabled = _enable;
            labelAlphaMatte.IsEnabled = _enable;
            labelMirror.IsEnabled = _enable;
           
        }

        /// <summary>
        /// Fills the value labels from the current device. _type is a flag set, and only
        /// notifications that include DevFrmCfg trigger a refresh. If the device is null, the
        /// labels are cleared whatever the flags are.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device d = m_base.Device;
            if (d != null)
            {
                // Other kinds of change leave the displayed values as they are.
                if ((_type & Device.ParamsChangedType.DevFrmCfg) == 0)
                    return;
                labelName.Content = d.Desc.name;
                labelFirmware.Content = d.DeviceVersion;
                labelMAC.Content = d.Desc.macToString();
                
                IPConfig ipcfg = d.getIPConfig();
                // An address, mask and gateway that are all zero are shown as DHCP enabled with
                // automatic values, rather than as 0.0.0.0.
                if (ipcfg.ipAddr == 0 && ipcfg.ipGateway == 0 && ipcfg.ipMask == 0)
                {
                    labelDHCP.Content = Properties.Resources.enabled;
                    labelIP.Content = Properties.Resources.auto;
                    labelIPMask.Content = Properties.Resources.auto;
                    labelGateway.Content = Properties.Resources.auto;
                }
                else
                {
                    // The IPAddress(long) constructor reads the lowest byte as the first octet, so
                    // a stored value of 0x0100A8C0 displays as 192.168.0.1.
                    IPAddress ip = new IPAddress(ipcfg.ipAddr);
                    
                    labelDHCP.Content = Properties.Resources.disabled;
                    labelIP.Content = ip;
                    ip = new IPAddress(ipcfg.ipMask);
                    labelIPMask.Content = ip;
                    ip = new IPAddress(ipcfg.ipGateway);
                    labelGateway.Content = ip;
                }

                MatteDisplay outMatte = d.getOutputMatteConfig();
                // A value outside these three cases leaves the label showing whatever it held
                // before.
                switch(outMatte)
                {
                    case MatteDisplay.MD_BOTH:
                        labelAlphaMatte.Content = Properties.Resources.outBoth;
                        break;
                    case MatteDisplay.MD_PREVIEW:
                        labelAlphaMatte.Content = Properties.Resources.outPreview;
                        break;
                    case MatteDisplay.MD_PROGRAM:
                        labelAlphaMatte.Content = Properties.Resources.outProgram;
                        break;
                }
                
                InputType bkgInput;
                InputType camInput;
                // The getter returns the camera input first and the background input second.
                d.getInputConfig(out camInput, out bkgInput);
                labelBkgInt.Content = KeyCommCore.inputTypeToString(bkgInput);
                labelCamInt.Content = KeyCommCore.inputTypeToString(camInput);

                bool mirrorOut = d.getOutputMirrorConfig();
                if (mirrorOut)
                    labelMirror.Content = Properties.Resources.enabled;
                else
                    labelMirror.Content = Properties.Resources.disabled;
            }
            else
            {
                // With no device, every value label is emptied so no settings from an earlier
                // device stay visible.
                labelName.Content = "";
                labelFirmware.Content = "";
                labelMAC.Content = "";
                labelDHCP.Content = "";
                labelIP.Content = "";
                labelIPMask.Content = "";
                labelGateway.Content = "";
                labelCamInt.Content = "";
                labelBkgInt.Content = "";
                labelAlphaMatte.Content = "";
                labelMirror.Content = "";
            }
        }

        /// <summary>
        /// Each change button opens its dialog modally, owned by the main window. ShowDialog blocks
        /// until that dialog closes.
        /// </summary>
        private void buttonChangeName_Click(object sender, RoutedEventArgs e)
        {
            SetNameWnd dlg = new SetNameWnd();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();            
        }

        private void buttonChangeFirmware_Click(object sender, RoutedEventArgs e)
        {
            ChangeFirmware dlg = new ChangeFirmware();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        private void buttonInputsConf_Click(object sender, RoutedEventArgs e)
        {
            InputsConfigWnd dlg = new InputsConfigWnd();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
           
        }

        private void buttonChangeAlphaMatte_Click(object sender, RoutedEventArgs e)
        {
            OutputConfigWnd dlg = new OutputConfigWnd();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        private void buttonChangeNet_Click(object sender, RoutedEventArgs e)
        {
            IPConfigWnd dlg = new IPConfigWnd();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }
    }
}
