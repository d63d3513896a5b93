/*
 * Binds a luma key settings page to the current device. The page offers a black/white key color
 * toggle, cutoff and softness sliders, an alpha matte checkbox and a three-way denoise choice.
 * User actions write values out through m_base.setParameter, the DenoiseSetter or the device
 * itself. updateValuesFromDevice pulls the same values back into the controls. The key color lives
 * in m_blackCol, which is mirrored to the device as 1 for black and 0 for white, and to
 * buttonColor as its background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using IxvaNor.Communication;

namespace IxvaNor
{
    public partial class LumaKeyPage : Page
    {
        private BaseDevicePage m_base = new BaseDevicePage();
        DenoiseSetter m_denoise = new DenoiseSetter();
        /// <summary>
        /// True means black. It starts as black until a device read replaces it.
        /// </summary>
        private bool m_blackCol = true;

        public LumaKeyPage()
        {
            InitializeComponent();

            // Both sliders report results in the 0 to 1 range, which is the range written to the
            // cutoff and softness parameters.
            sliderCutoff.setResultMinMax(0f, 1f);
            sliderSoftness.setResultMinMax(0f, 1f);

            m_denoise.initialize(labelSDenoise, radioDenoiseOff, radioDenoiseStd, radioDenoiseHigh);

            // enableControls and updateValuesFromDevice are handed to m_base as delegates. Nothing
            // in this class calls them directly.
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), 
                new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
        }


        private void enableControls( bool _enable )
        {
            buttonColor.IsEnabled = _enable;
            sliderCutoff.IsEnabled = _enable;
            sliderSoftness.IsEnabled = _enable;
            labelBack.IsEnabled = _enable;
            labelCutoff.IsEnabled = _enable;
            labelSoft.IsEnabled = _enable;
            labelSLumaKey.IsEnabled = _enable;
            labelSToleranceControl.IsEnabled = _enable;
            checkMatte.IsEnabled = _enable;
            m_denoise.IsEnabled = _enable;
        }


        private void updateColorCtrl()
        {
            buttonColor.Background = new SolidColorBrush(m_blackCol ?
                                    Color.FromRgb(0, 0, 0) : Color.FromRgb(255, 255, 255));
        }


        private void updateColorFromCtrl()
        {
            m_base.setParameter(KeyParameter.KEY_LUMA_BLACK_COLOR_ID, m_blackCol ? 1f : 0f);
        }


        private void updateColorFromDev()
        {
            if (null != m_base.Device)
            {
                // Only an exact 0 reads as white; any other value, such as 0.5, counts as black.
                m_blackCol = (0.0f == m_base.Device.getParameter(KeyParameter.KEY_LUMA_BLACK_COLOR_ID)) ? false : true;
            }
        }


        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (null != m_base.Device)
            {
                // A change notification without the Params flag bit leaves every control
                // untouched.
                if (0 == (_type & Device.ParamsChangedType.Params))
                    return;

                checkMatte.IsChecked = m_base.Device.getAlphaMatte();

                m_denoise.updateDenoiseFromDev(m_base.Device);
                m_denoise.updateDenoiseFromCtrl(m_base.Device);
                
                updateColorFromDev();
                updateColorCtrl();

                sliderCutoff.Value = m_base.Device.getParameter(KeyParameter.KEY_LUMA_CUTOFF_ID);
                sliderSoftness.Value = m_base.Device.getParameter(KeyParameter.KEY_LUMA_SOFTNESS_ID);
            }
        }


        private void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            // The local flag is flipped first so that both the device write and the button color
            // use the new value.
            m_blackCol = !m_blackCol;
            updateColorFromCtrl();
            updateColorCtrl();
        }


        private void sliderCutoff_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_LUMA_CUTOFF_ID, sliderCutoff.Value);
        }

        private void sliderSoftness_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_LUMA_SOFTNESS_ID, sliderSoftness.Value);
        }


        private void radioDenoiseOff_Checked(object sender, RoutedEventArgs e)
        {
            m_denoise.denoiseOff(m_base.Device);
        }

        private void radioDenoiseStd_Checked(object sender, RoutedEventArgs e)
        {
            m_denoise.denoiseStd(m_base.Device);
        }

        private void radioDenoiseHigh_Checked(object sender, RoutedEventArgs e)
        {
            m_denoise.denoiseHigh(m_base.Device);
        }

        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked.
            bool matte = checkMatte.IsChecked == true;
            m_base.Device.setAlphaMatte(matte);
        }
    }
}
