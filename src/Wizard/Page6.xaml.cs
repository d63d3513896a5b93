/*
 * Wizard page that switches the alpha matte option of the selected device on and off, with a
 * post-correction page shown in a nested frame. BaseDevicePage calls back into enableControls and
 * updateValuesFromDevice, and the checkbox writes straight to the device.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Config;
using IxvaNor.Communication;

namespace IxvaNor.Wizard
{
    public partial class Page6 : Page
    {
        BaseDevicePage m_base = new BaseDevicePage();

        /// <summary>
        /// Opening the page always switches the matte off, both in the checkbox and on the device
        /// when one is selected.
        /// </summary>
        public Page6()
        {
            InitializeComponent();
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
            framePostCorrection.Navigate(new PostCorrectionPage());

            checkMatte.IsChecked = false;
            if (m_base.Device != null)
            {
                m_base.Device.setAlphaMatte(false);
            }
        }

        private void enableControls(bool _enable)
        {
            checkMatte.IsEnabled = _enable;
        }

        /// <summary>
        /// Only changes that carry the Params flag refresh the checkbox; other changes return
        /// early.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (m_base.Device != null)
            {
                if ((_type & IxvaNor.Communication.Device.ParamsChangedType.Params) == 0)
                {
                    return;
                }

                checkMatte.IsChecked = m_base.Device.getAlphaMatte();
            }
        }

        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as off.
            bool doMatte = checkMatte.IsChecked == true;
            if (m_base.Device != null)
            {
                m_base.Device.setAlphaMatte(doMatte);
            }
        }
    }
}
