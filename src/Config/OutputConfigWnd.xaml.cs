/*
 * Edits two output options, which output shows the matte (preview, program or both) and whether
 * the output is mirrored. BaseDevicePage drives enableControls and updateValuesFromDevice; the
 * latter loads the settings into the radio buttons, the check box and m_matteDisplay. The radio
 * handlers keep m_matteDisplay in step with the selection, and Save sends it to the current device
 * together with the check box state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for OutputConfigWnd.xaml
    /// </summary>
    public partial class OutputConfigWnd : Window
    {
        BaseDevicePage m_base = new BaseDevicePage();

        private KeyCommCore.MatteDisplay m_matteDisplay;

        public OutputConfigWnd()
        {
            InitializeComponent();

            // Registers the callbacks that switch the controls on or off and reload the values
            // when device parameters change.
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
        }

        private void enableControls(bool _enable)
        {
            this.checkBoxMirror.IsEnabled = _enable;
            this.radioAlphaPRV.IsEnabled = _enable;
            this.radioAlphaPGM.IsEnabled = _enable;
            this.radioAlphaBoth.IsEnabled = _enable;
            this.buttonSave.IsEnabled = _enable;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device dev = m_base.Device;
            if (dev != null)
            {
                // The output settings are read again only when the change includes the DevFrmCfg
                // flag.
                if ((_type & Device.ParamsChangedType.DevFrmCfg) != Device.ParamsChangedType.DevFrmCfg)
                {
                    return;
                }

                m_matteDisplay = dev.getOutputMatteConfig();
                this.checkBoxMirror.IsChecked = m_base.Device.getOutputMirrorConfig();

                // Checking a radio button also runs its Checked handler, which writes the same
                // value back into m_matteDisplay. A value not listed here leaves all three radios
                // as they were.
                switch (m_matteDisplay)
                {
                    case KeyCommCore.MatteDisplay.MD_PREVIEW:
                        {
                            this.radioAlphaPRV.IsChecked = true;
                            break;
                        }
                    case KeyCommCore.MatteDisplay.MD_PROGRAM:
                        {
                            this.radioAlphaPGM.IsChecked = true;
                            break;
                        }
                    case KeyCommCore.MatteDisplay.MD_BOTH:
                        {
                            this.radioAlphaBoth.IsChecked = true;
                            break;
                        }
                }
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            Device dev = ((App)Application.Current).CurrentDevice;
            if (dev != null)
            {
                try
                {
                    // IsChecked is a nullable bool, so an indeterminate (null) state is sent as no
                    // mirroring.
                    bool bMirror = checkBoxMirror.IsChecked == true;
                    dev.setOutputConfig(m_matteDisplay, bMirror);
                }
                catch (Exception ex)
                {
                    MyMessageBox.Show(ex.Message, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                }
            }
            // The window closes whether the save succeeded, failed with a shown error, or had no
            // current device.
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void radioAlphaPRV_Checked(object sender, RoutedEventArgs e)
        {
            // These three handlers are the only place where the selection changes m_matteDisplay;
            // Save reads the field and not the radio buttons.
            this.m_matteDisplay = KeyCommCore.MatteDisplay.MD_PREVIEW;
        }

        private void radioAlphaPGM_Checked(object sender, RoutedEventArgs e)
        {
            this.m_matteDisplay = KeyCommCore.MatteDisplay.MD_PROGRAM;
        }

        private void radioAlphaBoth_Checked(object sender, RoutedEventArgs e)
        {
            this.m_matteDisplay = KeyCommCore.MatteDisplay.MD_BOTH;
        }

        private void checkBoxMirror_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
