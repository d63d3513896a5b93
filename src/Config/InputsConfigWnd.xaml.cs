/*
 * A modal dialog for choosing the camera input type (SDI or HDMI) and the background input type
 * (SDI, HDMI or VGA). It loads the current choices from the device through a BaseDevicePage helper
 * and keeps them in two fields, which the radio buttons' Checked handlers overwrite. Save sends
 * both fields to the application's current device and then closes. Cancel closes without sending
 * anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

using InputType = IxvaNor.Communication.KeyCommCore.InputType;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for InputsConfigWnd.xaml
    /// </summary>
    public partial class InputsConfigWnd : Window
    {
        /// <summary>
        /// These hold the choices that Save will send. They are written by the device read and by
        /// the radio handlers, and keep the enum's default until one of these runs.
        /// </summary>
        InputType m_cameraInputType;
        InputType m_backgroundInputType;
        private BaseDevicePage m_base = new BaseDevicePage();
        public InputsConfigWnd()
        {
            InitializeComponent();

            m_base.initialize(enableControls, updateValuesFromDevice);
        }

        private void enableControls(bool _enable)
        {
            labelSCamInt.IsEnabled = _enable;
            labelSBkgInt.IsEnabled = _enable;
         
            radioCamIntSDI.IsEnabled = _enable;
            radioCamIntHDMI.IsEnabled = _enable;
            radioBKGIntSDI.IsEnabled = _enable;
            radioBKGIntHDMI.IsEnabled = _enable;
            radioBKGIntVGA.IsEnabled = _enable;
            
            buttonSave.IsEnabled = _enable;
        }

        /// <summary>
        /// Loads both input types into the fields and checks the matching radio buttons, but only
        /// for notifications that include DevFrmCfg. A null device changes nothing here.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device d = m_base.Device;
            if (d != null)
            {
                if ((_type & Device.ParamsChangedType.DevFrmCfg) == 0)
                    return;
   
                // The field is assigned directly, so a type that has no radio button here is still
                // kept and written back unchanged by Save.
                d.getInputConfig(out m_cameraInputType, out m_backgroundInputType);

                switch (m_cameraInputType)
                {
                    case InputType.IT_SDI:
                        // Checking a radio button raises its Checked handler, which writes the
                        // same value back into the field.
                        radioCamIntSDI.IsChecked = true;
                        break;
                    case InputType.IT_HDMI:
                        radioCamIntHDMI.IsChecked = true;
                        break;
                }
                switch (m_backgroundInputType)
                {
                    case InputType.IT_SDI:
                        radioBKGIntSDI.IsChecked = true;
                        break;
                    case InputType.IT_HDMI:
                        radioBKGIntHDMI.IsChecked = true;
                        break;
                    case InputType.IT_VGA:
                        radioBKGIntVGA.IsChecked = true;
                        break;
                }
            }
        }
          
        
        /// <summary>
        /// Sends the two chosen input types to the application's current device, not to
        /// m_base.Device. The window closes in every case: when there is no device, after success,
        /// and after an error has been shown.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            App a = (App)Application.Current;
            Device curDevice = a.CurrentDevice;
            if (curDevice != null)
			    try
                {
                    // A failed write is reported in a message box instead of being thrown out of
                    // the click handler.
                    curDevice.setInputConfig(m_cameraInputType, m_backgroundInputType);
                }
                catch (Exception ex)
                {
                    MyMessageBox.Show(ex.Message, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                }
            
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
      
     
        /// <summary>
        /// Each Checked handler records its radio button's input type. Unchecking is not handled,
        /// because checking the other button in the same group sets the new value.
        /// </summary>
        private void radioCamIntSDI_Checked(object sender, RoutedEventArgs e)
        {
            m_cameraInputType = InputType.IT_SDI;
        }

        private void radioCamIntHDMI_Checked(object sender, RoutedEventArgs e)
        {
            m_cameraInputType = InputType.IT_HDMI;
        }

        private void radioBKGIntSDI_Checked(object sender, RoutedEventArgs e)
        {
            m_backgroundInputType = InputType.IT_SDI;
        }

        private void radioBKGIntHDMI_Checked(object sender, RoutedEventArgs e)
        {
            m_backgroundInputType = InputType.IT_HDMI;
        }

        private void radioBKGIntVGA_Checked(object sender, RoutedEventArgs e)
        {
            m_backgroundInputType = InputType.IT_VGA;
        }
    }
}
