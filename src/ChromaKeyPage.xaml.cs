/*
 * Lets the user view and edit the chroma key settings of the selected device. The constructor sets
 * each slider's result range, binds the denoise radio buttons to a DenoiseSetter, and passes
 * enableControls and updateValuesFromDevice to a BaseDevicePage as callbacks. Device values reach
 * the controls through updateValuesFromDevice, and control events write back through m_base or
 * m_base.Device. The m_greenBkg flag is the state the handlers share: the background button
 * toggles it, the device sets it, and the default-colour button uses it to choose between the
 * green and blue reference colours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;
using IxvaNor.Properties;
using IxvaNor.Wizard;

namespace IxvaNor
{
	public partial class ChromaKeyPage : Page
    {
        /// <summary>
        /// Holds the current device and is the path for most parameter writes. Its Device can be
        /// null, which is why several methods check it first.
        /// </summary>
        private BaseDevicePage m_base = new BaseDevicePage();
        /// <summary>
        /// Owns the three denoise radio buttons and their section label, and sends the chosen level
        /// to the device.
        /// </summary>
        private DenoiseSetter m_denoise = new DenoiseSetter();
        /// <summary>
        /// True means a green background and false means blue. It is written to the device as 1.0
        /// or 0.0.
        /// </summary>
        private bool m_greenBkg = true;

        public ChromaKeyPage()
        {
            this.InitializeComponent();
            
            // Each slider reports results within the given pair. Colour tolerance runs 1 to 2, the
            // despill colour and edge brightness sliders run -1 to 1, and the matte and luminance
            // sliders run 0 to 1.
            sliderBlack.setResultMinMax(0.0f, 1.0f);
            sliderWhite.setResultMinMax(0.0f, 1.0f);
            sliderTolLuminance.setResultMinMax(0.0f, 1.0f);
            sliderTolColor.setResultMinMax(1.0f, 2.0f);
            sliderDespColor.setResultMinMax(-1.0f, 1.0f);
            // The pair is given high first (2.0, then 0.0), the reverse of every other slider
            // here.
            sliderDespCoarse.setResultMinMax(2.0f, 0.0f);
            sliderDespFine.setResultMinMax(0.0f, 2.0f);
            sliderEdgeBright.setResultMinMax(-1.0f, 1.0f);

            m_denoise.initialize(labelSDenoise, radioDenoiseOff, radioDenoiseStd, radioDenoiseHigh);
            m_base.initialize(enableControls, updateValuesFromDevice);
        }

        /// <summary>
        /// Enables or disables every interactive control and label on the page at once.
        /// BaseDevicePage calls it through the callback passed in the constructor.
        /// </summary>
        private void enableControls(bool _enable)
        {
            buttonBkgColor.IsEnabled = _enable;
            buttonDefColor.IsEnabled = _enable;
            buttonPickColor.IsEnabled = _enable;
            
            sliderBlack.IsEnabled = _enable;
            sliderWhite.IsEnabled = _enable;
            sliderTolLuminance.IsEnabled = _enable;
            sliderTolColor.IsEnabled = _enable;
            sliderDespColor.IsEnabled = _enable;
            sliderDespCoarse.IsEnabled = _enable;
            sliderDespFine.IsEnabled = _enable;
            sliderEdgeBright.IsEnabled = _enable;

            buttonNewSetup.IsEnabled = _enable;
            checkMatte.IsEnabled = _enable;
            
            labelBackground.IsEnabled = _enable;
            labelBlack.IsEnabled = _enable;
            labelDespillCoarse.IsEnabled = _enable;
            labelDespillCol.IsEnabled = _enable;
            labelDespillFine.IsEnabled = _enable;
            labelEdgeBright.IsEnabled = _enable;
            labelTolLuminance.IsEnabled = _enable;
            labelTolColor.IsEnabled = _enable;
            labelWhite.IsEnabled = _enable;
            
            labelSChromaKey.IsEnabled = _enable;
            labelSMatteControl.IsEnabled = _enable;
            labelSTolCorr.IsEnabled = _enable;
            labelSSpillCorr.IsEnabled = _enable;
            labelSEdgeCorr.IsEnabled = _enable;
            
            m_denoise.IsEnabled = _enable;
        }

        /// <summary>
        /// Shows the background colour on the button by reading the BL red, green and blue
        /// parameters, assumed to be in 0..1. Each is scaled by 255 and truncated to a byte. For
        /// example, 0.5 becomes 127.5 and then 127.
        /// </summary>
        private void updateBkgColorCtrl()
        {
            float bkg_r = m_base.Device.getParameter(KeyParameter.KEY_R_COLOR_BL_ID);
            float bkg_g = m_base.Device.getParameter(KeyParameter.KEY_G_COLOR_BL_ID);
            float bkg_b = m_base.Device.getParameter(KeyParameter.KEY_B_COLOR_BL_ID);
            System.Windows.Media.Color bkgColor = System.Windows.Media.Color.FromRgb(
                (byte)(bkg_r * 255.0f), (byte)(bkg_g * 255.0f), (byte)(bkg_b * 255.0f));
            buttonBkgColor.Background = new System.Windows.Media.SolidColorBrush(bkgColor);
        }

        /// <summary>
        /// Writes the green/blue choice to the device. It is called only after m_greenBkg has been
        /// toggled.
        /// </summary>
        private void updateBkgColorFromCtrl()
        {
            m_base.setParameter(KeyParameter.KEY_GREEN_BACK_ID, m_greenBkg ? 1.0f : 0.0f);
        }

        private void updateBkgColorFromDev()
        {
            if (m_base.Device != null)
            {
                // Any nonzero value counts as green, so only an exact 0.0 selects blue.
                m_greenBkg = (m_base.Device.getParameter(KeyParameter.KEY_GREEN_BACK_ID) != 0.0f);
            }
        }

        /// <summary>
        /// Reloads the page from the device. It does nothing when no device is set or when the
        /// change flags lack the Params bit.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (m_base.Device != null)
            {
                // _type is a flag set, so the Params bit is tested with a mask and not by
                // equality.
                if ((_type & Device.ParamsChangedType.Params) == 0) return;

                checkMatte.IsChecked = m_base.Device.getAlphaMatte();
                // The flag must be read from the device before the swatch is redrawn, so the
                // swatch matches the current device state.
                updateBkgColorFromDev();
                updateBkgColorCtrl();
                // validateSimple runs before the sliders are filled. This lets the sliders show
                // the adjusted values, for example black already clamped to white.
                validateSimple();

                m_denoise.updateDenoiseFromDev(m_base.Device);
                m_denoise.updateDenoiseFromCtrl(m_base.Device);

                sliderWhite.Value = m_base.Device.getParameter(KeyParameter.KEY_MATTE_WHITE_BL_ID);
                sliderBlack.Value = m_base.Device.getParameter(KeyParameter.KEY_MATTE_BLACK_BL_ID);
                sliderTolLuminance.Value = m_base.Device.getParameter(KeyParameter.KEY_YTOLERANCE_BL_ID);
                sliderTolColor.Value = m_base.Device.getParameter(KeyParameter.KEY_COLORTOLERANCE_BL_ID);
                sliderDespColor.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_COL_BL_ID);
                sliderDespCoarse.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_PWR_BL_ID);
                sliderDespFine.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_FINE_ID);
                sliderEdgeBright.Value = m_base.Device.getParameter(KeyParameter.KEY_EDGE_BRIGHTNESS_BL_ID);
            }
        }

        /// <summary>
        /// Normalises the key parameters on the device. flatRegionParam is applied to each one, and
        /// then the matte range is kept ordered. For example, black 0.7 and white 0.4 set black to
        /// 0.4.
        /// </summary>
        private void validateSimple()
        {
            if (m_base.Device != null)
            {
                m_base.Device.flatRegionParam(KeyParameter.KEY_MATTE_BLACK_BL_ID);
                m_base.Device.flatRegionParam(KeyParameter.KEY_MATTE_WHITE_BL_ID);
                
                float blackV = m_base.Device.getParameter(KeyParameter.KEY_MATTE_BLACK_BL_ID), whiteV = m_base.Device.getParameter(KeyParameter.KEY_MATTE_WHITE_BL_ID);
                if (blackV > whiteV)
                {
                    m_base.Device.setParameterR(KeyParameter.KEY_MATTE_BLACK_BL_ID, whiteV);
                }

                m_base.Device.flatRegionParam(KeyParameter.KEY_YTOLERANCE_BL_ID);
                m_base.Device.flatRegionParam(KeyParameter.KEY_COLORTOLERANCE_BL_ID);
                m_base.Device.flatRegionParam(KeyParameter.KEY_DESPILL_PWR_BL_ID);
                m_base.Device.flatRegionParam(KeyParameter.KEY_DESPILL_COL_BL_ID);
                m_base.Device.flatRegionParam(KeyParameter.KEY_EDGE_BRIGHTNESS_BL_ID);
            }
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

        private void buttonBkgColor_Click(object sender, RoutedEventArgs e)
        {
            // The button works as a toggle between green and blue. The new flag is written to the
            // device and the swatch is then refreshed.
            m_greenBkg = !m_greenBkg;
            updateBkgColorFromCtrl();
            updateBkgColorCtrl();
        }

        /// <summary>
        /// Keeps black at or below white. If black is dragged to 0.5 while white is 0.3, the slider
        /// snaps back to 0.3 and the tooltip switches to the special black-matte format. Any other
        /// value shows the plain number through "{0}".
        /// </summary>
        private void sliderBlack_Changed(object sender, RoutedEventArgs e)
        {
            float blackV = sliderBlack.Value, whiteV = sliderWhite.Value;
            if (blackV > whiteV)
            {
                blackV = whiteV;
                sliderBlack.Value = blackV;
            }
            if (blackV == whiteV) sliderBlack.setAutoToolTipFormat(Properties.Resources.matteToolTipBlack);
            else sliderBlack.setAutoToolTipFormat("{0}");
            
            m_base.setParameterR(KeyParameter.KEY_MATTE_BLACK_BL_ID, blackV);
        }

        /// <summary>
        /// The mirror of sliderBlack_Changed, keeping white at or above black. At equality its
        /// tooltip uses the white-matte resource format.
        /// </summary>
        private void sliderWhite_Changed(object sender, RoutedEventArgs e)
        {
            float blackV = sliderBlack.Value, whiteV = sliderWhite.Value;
            if (whiteV < blackV)
            {
                whiteV = blackV;
                sliderWhite.Value = whiteV;
            }
            if (blackV == whiteV) sliderWhite.setAutoToolTipFormat(Properties.Resources.matteToolTipWhite);
            else sliderWhite.setAutoToolTipFormat("{0}");
            
            m_base.setParameterR(KeyParameter.KEY_MATTE_WHITE_BL_ID, whiteV);
        }

        private void sliderTolLuminance_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_YTOLERANCE_BL_ID, sliderTolLuminance.Value);
        }

        private void sliderTolColor_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_COLORTOLERANCE_BL_ID, sliderTolColor.Value);
        }

        private void sliderDespColor_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_DESPILL_COL_BL_ID, sliderDespColor.Value);
        }

        private void sliderDespCoarse_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_DESPILL_PWR_BL_ID, sliderDespCoarse.Value);
        }

        private void sliderDespFine_Changed(object sender, RoutedEventArgs e)
        {
            // Unlike the neighbouring sliders, this writes through setParameter instead of
            // setParameterR.
            m_base.setParameter(KeyParameter.KEY_DESPILL_FINE_ID, sliderDespFine.Value);
        }

        private void sliderEdgeBright_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_EDGE_BRIGHTNESS_BL_ID, sliderEdgeBright.Value);
        }

        private void buttonNewSetup_Click(object sender, RoutedEventArgs e)
        {
            // The wizard runs only after the user confirms. Confirming first resets the device to
            // its defaults.
            if (MyMessageBox.Show(Properties.Resources.msgRunWizard, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                if (m_base.Device != null)
                {
                    m_base.Device.resetToDefault();
                }
                KeyWizard wizard = new KeyWizard();
                App myApp = (App)App.Current;
                wizard.Owner = myApp.MainWindow;
                // ShowDialog blocks until the wizard closes. Because the main window is the owner,
                // the wizard stays in front of it.
                wizard.ShowDialog();
                // Raises a parameter change once the wizard closes. Through the handler set up in
                // the constructor, this reloads every control on the page from the device, if one
                // is still selected.
                if (m_base.Device != null)
                {
                    m_base.Device.callParamsChangedDelegate(Device.ParamsChangedType.Params);
                }
            }
        }

        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state is sent as false.
            bool val = checkMatte.IsChecked == true;
            m_base.Device.setAlphaMatte(val);
        }

        /// <summary>
        /// Sets the key colour to the device's reference colour for the current background, green
        /// or blue. For each channel, the same value goes into the BL, GA and WH parameters in one
        /// setParameters batch. The swatch then shows the new BL values.
        /// </summary>
        private void buttonDefColor_Click(object sender, RoutedEventArgs e)
        {
            KeyCommCore.ReferenceColors refColors;
            m_base.Device.getRefColors(out refColors);

            List<KeyParameter> parameters = new List<KeyParameter>();
            float refR, refG, refB;

            if (m_greenBkg)
            {
                refR = refColors.green_r;
                refG = refColors.green_g;
                refB = refColors.green_b;
            }
            else
            {
                refR = refColors.blue_r;
                refG = refColors.blue_g;
                refB = refColors.blue_b;
            }

            parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_BL_ID, refR));
            parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_GA_ID, refR));
            parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_WH_ID, refR));

            parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_BL_ID, refG));
            parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_GA_ID, refG));
            parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_WH_ID, refG));

            parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_BL_ID, refB));
            parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_GA_ID, refB));
            parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_WH_ID, refB));
            m_base.Device.setParameters(parameters);
            updateBkgColorCtrl();
        }

        private void buttonPickColor_Click(object sender, RoutedEventArgs e)
        {
            KeyCommCore.BackgroundColor c;

            // Asks the device to detect the background colour. When detection succeeds, the
            // detected colour is written the same nine-parameter way as the reference colours.
            if (m_base.Device.findBackgroundColor(out c))
            {
                List<KeyParameter> parameters = new List<KeyParameter>();
                float cr = c.r, cg = c.g, cb = c.b;

                parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_BL_ID, cr));
                parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_GA_ID, cr));
                parameters.Add(new KeyParameter(KeyParameter.KEY_R_COLOR_WH_ID, cr));

                parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_BL_ID, cg));
                parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_GA_ID, cg));
                parameters.Add(new KeyParameter(KeyParameter.KEY_G_COLOR_WH_ID, cg));

                parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_BL_ID, cb));
                parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_GA_ID, cb));
                parameters.Add(new KeyParameter(KeyParameter.KEY_B_COLOR_WH_ID, cb));
                m_base.Device.setParameters(parameters);
            }
            else
            {
                // When detection fails, the user is told, and the reference colour for the current
                // green/blue choice is applied instead.
                MyMessageBox.Show(Properties.Resources.msgCantFindColor, Properties.Resources.msgTitleCantFindColor, MyMessageBox.Type.Ok);
                buttonDefColor_Click(sender, e);
            }
            // Runs on both paths, so the swatch always reflects whatever colour was finally
            // written.
            updateBkgColorCtrl();
        }

    }
}
