using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxvaNor.Communication;
using IxvaNor.Properties;

namespace IxvaNor.Wizard
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    /// <summary lang="de">
    /// Interaktionslogik für Page1.xaml
    /// </summary>
    ///
    public partial class Page1 : System.Windows.Controls.Page
    {
        #region members

/// <member name="m_base">
/// BaseDevicePage instance which is used when the device is changed.
/// </member>
/// <member lang="de" name="m_base">
/// BaseDevicePage Instanz;
/// wird genutzt wenn das ausgewählte Gerät verändert wird.
/// </member>
/// <member name="m_denoise">
/// Instance of denoise control object.
/// </member>
/// <member lang="de" name="m_denoise">
/// Instanz des Denoise Steuerungsobjektes.
/// </member>
/// <member name="m_greenBkg">
/// Flag to keep the state of the background colour control button.
/// <list type="bullet">
/// <item>
/// <description>
/// true, if the background colourkey should be green.
/// </description>
/// </item>
/// <item>
/// <description>
/// false, if the background colourkey should be blue.
/// </description>
/// </item>
/// </list>
/// </member>
/// <member lang="de" name="m_greenBkg">
/// Schlüssel der Status des Hintergrundfarb-Steuerungsbutton speichert.
/// <list type="bullet">
/// <item>
/// <description>
/// true, wenn der Hintergrund ein grüner Farbschlüssel sein soll.
/// </description>
/// </item>
/// <item>
/// <description>
/// false, wenn der Hintergrund ein blauer Farbschlüssel sein soll.
/// </description>
/// </item>
/// </list>
/// </member>
        private BaseDevicePage m_base = new BaseDevicePage();
        /// <summary>
        /// Holds the denoise radio buttons and label once initialize is called in the constructor,
        /// and is enabled or disabled along with the page.
        /// </summary>
        private DenoiseSetter m_denoise = new DenoiseSetter();
        /// <summary>
        /// Starts as green. Toggled by the colour button and overwritten from the device's
        /// Screen_Colour on every parameter update.
        /// </summary>
        private bool m_greenBkg = true;

        #endregion

        #region construction

        /// <summary>
        /// Page for the background and matte step. Slider ranges are set before the callbacks are
        /// registered, and the matte is switched on for this page.
        /// </summary>
        public Page1()
        {
            InitializeComponent();

            // sliders
            this.sliderBlack.setResultMinMax(0.0f, 1.0f);
            // Both clip sliders share the 0..1 range, so the black-versus-white comparisons in the
            // handlers compare like with like.
            this.sliderWhite.setResultMinMax(0.0f, 1.0f);

            // denoise controls
            m_denoise.initialize(this.labelSDenoise,
                                 this.radioDenoiseOff,
                                 this.radioDenoiseStd,
                                 this.radioDenoiseHigh);

            // base methods
            m_base.initialize(new BaseDevicePage.EnableControls(this.enableControls),
                              new BaseDevicePage.UpdateValuesFromDevice(this.updateValuesFromDevice));

            // member init (sets device too)
            this.checkMatte.IsChecked = true;
            // A device may not be selected yet when the page is built. The checkbox is still
            // ticked, so the view and the device agree once one is present.
            if (m_base.Device != null)
            {
                // Matte view is on by default for this step.
                m_base.Device.setAlphaMatte(true);
            }
        }

        #endregion

        #region private methods

/// <summary>
/// Enable/disable controls for page.
/// </summary>
/// <summary lang="de">
/// De/aktivieren der Steuerelemente der Seite.
/// </summary>
/// <param name="_enable">
/// New state of controls.
/// <list type="bullet">
/// <item>
/// <description>
/// true, if the controls should be enabled.
/// </description>
/// </item>
/// <item>
/// <description>
/// false, if the controls should be disabled.
/// </description>
/// </item>
/// </list>
/// </param>
/// <param lang="de" name="_enable">
/// Der neue Zustand der Steuerelemente.
/// <list type="bullet">
/// <item>
/// <description>
/// true, wenn die Steuerelemente aktiviert sein sollen.
/// </description>
/// </item>
/// <item>
/// <description>
/// false, wenn die Steuerelemente deaktiviert sein sollen.
/// </description>
/// </item>
/// </list>
/// </param>
        private void enableControls(bool _enable)
        {
            // background
            this.buttonBkgColor.IsEnabled = _enable;
            this.buttonDefColor.IsEnabled = _enable;
            this.buttonPickColor.IsEnabled = _enable;
            this.sliderBlack.IsEnabled = _enable;
            this.sliderWhite.IsEnabled = _enable;
            this.labelBackground.IsEnabled = _enable;
            this.labelBlack.IsEnabled = _enable;
            this.labelWhite.IsEnabled = _enable;
            this.checkMatte.IsEnabled = _enable;

            // denoise
            this.m_denoise.IsEnabled = _enable;
        }

        /// <summary>
        /// Paints the colour button from the left key colour only. Centre and right are written
        /// with the same values by the default and pick handlers. Expects a device to be present.
        /// </summary>
        private void updateBkgColorCtrl()
        {
            // set background colour in control
            float red = m_base.Device.getParameter(KeyParameter.KEY_R_COLOR_BL_ID);
            float green = m_base.Device.getParameter(KeyParameter.KEY_G_COLOR_BL_ID);
            float blue = m_base.Device.getParameter(KeyParameter.KEY_B_COLOR_BL_ID);
            // Device components are 0..1 and scaled to a byte with truncation. For example, 0.5 *
            // 255 = 127.5 becomes 127, and 1.0 becomes 255.
            System.Windows.Media.Color bkgColor = System.Windows.Media.Color.FromRgb((byte)(red * 255.0f),
                                           (byte)(green * 255.0f),
                                           (byte)(blue * 255.0f));
            this.buttonBkgColor.Background = new System.Windows.Media.SolidColorBrush(bkgColor);
        }

        /// <summary>
        /// Writes the screen choice as a float flag: 1.0 for green, 0.0 for blue.
        /// </summary>
        private void updateBkgColorFromCtrl()
        {
            // update device from control and re-init
            m_base.setParameter(KeyParameter.KEY_GREEN_BACK_ID, m_greenBkg ? 1.0f : 0.0f);
        }

        private void updateBkgColorFromDev()
        {
            // get value from device
            if (m_base.Device != null)
            {
                // Any non-zero Screen_Colour is read as green, matching the 1.0/0.0 values written
                // from the control.
                m_greenBkg = (m_base.Device.getParameter(KeyParameter.KEY_GREEN_BACK_ID) != 0.0f);
            }
        }

        /// <summary>
        /// Runs when the device reports changes. Any report without the Params bit leaves the
        /// controls untouched.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            // updates values in controls from device

            // parameters
            if (m_base.Device != null)
            {
                // only react to param changes
                if (0 == (_type & Device.ParamsChangedType.Params))
                    return;

                // control background
                updateBkgColorFromDev();
                // The flag is read before the button is repainted, so the button shows the
                // device's current key colour.
                updateBkgColorCtrl();

                // denoise control
                m_denoise.updateDenoiseFromDev(m_base.Device);
                // Writes the denoise state just read from the device back to it, so the device
                // ends up matching the radio buttons.
                m_denoise.updateDenoiseFromCtrl(m_base.Device); // if something got wrong with dev resetting

                //sliders
                this.sliderBlack.Value = m_base.Device.getParameter(KeyParameter.KEY_MATTE_BLACK_BL_ID);
                // Slider values come straight from the device, so they are expected to lie in the
                // 0..1 range set in the constructor.
                this.sliderWhite.Value = m_base.Device.getParameter(KeyParameter.KEY_MATTE_WHITE_BL_ID);

                //checks
                this.checkMatte.IsChecked = m_base.Device.getAlphaMatte();
            }
        }

        #endregion

        #region control callbacks

        private void buttonBkgColor_Click(object sender, RoutedEventArgs e)
        {
            // The flag is toggled first so the device receives the new screen choice, and the
            // button is then repainted from the device.
            m_greenBkg = !m_greenBkg;
            updateBkgColorFromCtrl();
            updateBkgColorCtrl();
        }

        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // update matte display directly from checkbox
            bool _matte = (this.checkMatte.IsChecked == true) ? true : false;

            // enable or disable matte direct at device
            if(m_base.Device != null)
            {
                m_base.Device.setAlphaMatte(_matte);
            }
        }

        private void sliderBlack_Changed(object sender, RoutedEventArgs e)
        {
          // set new clip black value and, if necessary, fix view
          float newBlack = this.sliderBlack.Value;
          // Keeps clip black at or below clip white. For example, black 0.7 with white 0.5 is
          // pulled back to 0.5.
          float whitePoint = this.sliderWhite.Value;
          if(newBlack > whitePoint)
          {
            // new black spoils condition
            newBlack = whitePoint;
            // The slider is moved so the display matches the clamped value sent to the device.
            this.sliderBlack.Value = newBlack;
          }
          // indicate white=black
          if(newBlack == whitePoint)
            this.sliderBlack.setAutoToolTipFormat(Properties.Resources.matteToolTipBlack);
          else
            this.sliderBlack.setAutoToolTipFormat("{0}");
          // write settings
          m_base.setParameterR(KeyParameter.KEY_MATTE_BLACK_BL_ID, newBlack);
        }

        /// <summary>
        /// Mirror of the black handler: clip white is kept at or above clip black. For example,
        /// white 0.2 with black 0.4 is raised to 0.4.
        /// </summary>
        private void sliderWhite_Changed(object sender, RoutedEventArgs e)
        {
          // set new clip white value and, if necessary, fix view
          float blackPoint = this.sliderBlack.Value;
          float newWhite = this.sliderWhite.Value;
          if(newWhite < blackPoint)
          {
            // new white spoils condition
            newWhite = blackPoint;
            // The slider is moved so it shows the clamped value that is written.
            this.sliderWhite.Value = newWhite;
          }
          // indicate white=black
          if(newWhite == blackPoint)
            this.sliderWhite.setAutoToolTipFormat(Properties.Resources.matteToolTipWhite);
          else
            this.sliderWhite.setAutoToolTipFormat("{0}");
          // write settings
          m_base.setParameterR(KeyParameter.KEY_MATTE_WHITE_BL_ID, newWhite);
        }

        /// <summary>
        /// Loads the device's reference colours for the current screen choice, green or blue, and
        /// sends them in one batch.
        /// </summary>
        private void buttonDefColor_Click(object sender, RoutedEventArgs e)
        {
            // set backgroundcolour to pre-programmed values
            KeyCommCore.ReferenceColors _colors;
            m_base.Device.getRefColors(out _colors);

            // assign refcolour
            List<KeyParameter> _params = new List<KeyParameter>();

            float red;
            float green;
            float blue;

            // The green or blue reference set is chosen by the current screen flag, not by the
            // colour currently on the device.
            if (m_greenBkg)
            {
                red = _colors.green_r;
                green = _colors.green_g;
                blue = _colors.green_b;
            }
            else
            {
                red = _colors.blue_r;
                green = _colors.blue_g;
                blue = _colors.blue_b;
            }

            // Left, centre and right key colours all get the same component values, so the button,
            // which reads only the left value, shows the whole key.
            _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_BL_ID, red));
            _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_GA_ID, red));
            _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_WH_ID, red));
            _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_BL_ID, green));
            _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_GA_ID, green));
            _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_WH_ID, green));
            _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_BL_ID, blue));
            _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_GA_ID, blue));
            _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_WH_ID, blue));

            // set params directly in device at once
            m_base.Device.setParameters(_params);

            // set background in control
            updateBkgColorCtrl();
        }

        /// <summary>
        /// Asks the device to detect the background colour. If detection fails, the user is told
        /// and the reference colour is applied instead.
        /// </summary>
        private void buttonPickColor_Click(object sender, RoutedEventArgs e)
        {
            // try to find colours automatically
            KeyCommCore.BackgroundColor _colors;
            if (m_base.Device.findBackgroundColor(out _colors))
            {
                // assign colour
                List<KeyParameter> _params = new List<KeyParameter>();

                float red = _colors.r;
                float green = _colors.g;
                float blue = _colors.b;

                _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_BL_ID, red));
                _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_GA_ID, red));
                _params.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_WH_ID, red));
                _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_BL_ID, green));
                _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_GA_ID, green));
                _params.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_WH_ID, green));
                _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_BL_ID, blue));
                _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_GA_ID, blue));
                _params.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_WH_ID, blue));

                // set params directly in device at once
                m_base.Device.setParameters(_params);
            }
            else
            {
                // message and button of default colour
                MyMessageBox.Show(Properties.Resources.msgCantFindColor, Properties.Resources.msgTitleCantFindColor, MyMessageBox.Type.Ok);
                // The fallback already repaints the button, so the repaint below runs a second
                // time on this path.
                this.buttonDefColor_Click(sender, e);
            }

            // Repaints the button after either path so it reflects what the device now holds.
            updateBkgColorCtrl();
        }

        /// <summary>
        /// Each denoise radio hands the current device to the shared denoise setter.
        /// </summary>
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

        #endregion
    }
}
