/*
 * Binds a post-correction settings page to the current device. The page has an enable checkbox,
 * brightness, contrast, saturation and ambient-intensity sliders, and an ambient color chosen in a
 * color picker. Control events write single parameters through m_base.setParameter, and
 * updateValuesFromDevice reads all of them back when a change carries the Params flag. The detail
 * controls are gated by two conditions, the page-level state kept in m_enabled and the checkbox,
 * which enablePostControls combines. The ambient color is held in m_selColor as bytes and
 * exchanged with the device as three separate 0 to 1 channel values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using IxvaNor.Communication;
using IxvaNor.ColorPicker;

namespace IxvaNor
{

    public partial class PostCorrectionPage : Page
    {
        private BaseDevicePage m_base = new BaseDevicePage();
        /// <summary>
        /// Yellow until updateAmbientColorFromDev replaces it with the device's color.
        /// </summary>
        private Color m_selColor = Color.FromRgb(255, 255, 0);
        /// <summary>
        /// Holds the last value passed to enableControls, so enablePostControls can re-evaluate
        /// after the checkbox changes.
        /// </summary>
        private bool m_enabled;

        public PostCorrectionPage()
        {
            InitializeComponent();

            // Brightness, contrast and saturation span 0 to 2; ambient intensity spans 0 to 2.5.
            sliderBrightness.setResultMinMax(0f, 2f);
            sliderContrast.setResultMinMax(0f, 2f);
            sliderSaturation.setResultMinMax(0f, 2f);
            sliderIntensity.setResultMinMax(0f, 2.5f);

            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), 
                            new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
        }

        private void enablePostControls()
        {
            // Detail controls are enabled only when the page is enabled and the checkbox is
            // checked. A null IsChecked counts as off.
            bool enable = m_enabled && (checkPostEnabled.IsChecked == true);

            sliderBrightness.IsEnabled = enable;
            sliderContrast.IsEnabled = enable;
            sliderSaturation.IsEnabled = enable;
            sliderIntensity.IsEnabled = enable;
            buttonAmbientColor.IsEnabled = enable;
            labelAmbient.IsEnabled = enable;
            labelBrightness.IsEnabled = enable;
            labelContrast.IsEnabled = enable;
            labelIntensity.IsEnabled = enable;
            labelSaturation.IsEnabled = enable;
        }


        private void enableControls(bool _enable)
        {
            m_enabled = _enable;
            labelSPostCorr.IsEnabled = _enable;
            checkPostEnabled.IsEnabled = _enable;

            enablePostControls();
        }


        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device device = m_base.Device;
            if (null != device )
            {
                if (0 != ( _type & Device.ParamsChangedType.Params))
                {
                    // Any nonzero value reads as enabled. The checkbox is set before
                    // enablePostControls so that the detail controls follow the device's state.
                    checkPostEnabled.IsChecked = (device.getParameter(KeyParameter.KEY_POST_ENABLE_ID) != 0f);

                    enablePostControls();

                    sliderBrightness.Value = device.getParameter(KeyParameter.KEY_POST_BRIGHTNESS_ID);
                    sliderContrast.Value = device.getParameter(KeyParameter.KEY_POST_CONTRAST_ID);
                    sliderSaturation.Value = device.getParameter(KeyParameter.KEY_POST_SATURATION_ID);
                    sliderIntensity.Value = device.getParameter(KeyParameter.KEY_POST_AMBIENT_INTENSITY_ID);

                    updateAmbientColorFromDev();
                }
            }
        }


        private void updateAmbientColorFromCtrl()
        {
            // Each byte channel is scaled to 0 to 1; for example, 255 becomes 1.0 and 128 about
            // 0.502.
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_R_ID, m_selColor.R / 255f);
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_G_ID, m_selColor.G / 255f);
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_B_ID, m_selColor.B / 255f);

            buttonAmbientColor.Background = new SolidColorBrush(m_selColor);
        }


        private void updateAmbientColorFromDev()
        {
            if (null != m_base.Device)
            {
                float r = m_base.Device.getParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_R_ID);
                float g = m_base.Device.getParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_G_ID);
                float b = m_base.Device.getParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_B_ID);
                // The cast truncates, so a stored 0.5 gives 127.5, which becomes byte 127.
                m_selColor = Color.FromRgb((byte)(r * 255f), (byte)(g * 255f), (byte)(b * 255f));

                buttonAmbientColor.Background = new SolidColorBrush(m_selColor);
            }
        }



        private void checkPostEnabled_Click(object sender, RoutedEventArgs e)
        {
            bool enabled = checkPostEnabled.IsChecked == true;

            // Written as 1 for checked and 0 for unchecked, the same encoding
            // updateValuesFromDevice reads back.
            m_base.setParameter(KeyParameter.KEY_POST_ENABLE_ID, enabled ? 1f : 0f);

            enablePostControls();
        }


        private void sliderBrightness_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_POST_BRIGHTNESS_ID, sliderBrightness.Value);
        }

        private void sliderContrast_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_POST_CONTRAST_ID, sliderContrast.Value);
        }

        private void sliderSaturation_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_POST_SATURATION_ID, sliderSaturation.Value);
        }

        private void sliderIntensity_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_INTENSITY_ID, sliderIntensity.Value);
        }

        private void buttonAmbientColor_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerWnd colorPicker = new ColorPickerWnd(PickerMode.Full);
            colorPicker.StartingColor = m_selColor;
            // Registers colorPicker_SelectedColorChanged, which writes each reported color to the
            // device without touching m_selColor.
            colorPicker.registerSelectedColorChanged(
                    new RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(colorPicker_SelectedColorChanged));
            colorPicker.Owner = ((App)App.Current).MainWindow;

            bool? result = colorPicker.ShowDialog();
            if (result == true)
            {
                m_selColor = colorPicker.SelectedColor;
            }

            // Runs whether or not the dialog was accepted. On cancel, m_selColor still holds the
            // starting color, so that color is written back over any colors sent by
            // colorPicker_SelectedColorChanged, and the button background is refreshed.
            updateAmbientColorFromCtrl();
        }


        /// <summary>
        /// Unlike updateAmbientColorFromCtrl, this leaves m_selColor and the button background
        /// unchanged, so a cancelled pick can be restored.
        /// </summary>
        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            var col = e.NewValue;
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_R_ID, col.R / 255f);
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_G_ID, col.G / 255f);
            m_base.setParameter(KeyParameter.KEY_POST_AMBIENT_COLOR_B_ID, col.B / 255f);
        }

    }
}
