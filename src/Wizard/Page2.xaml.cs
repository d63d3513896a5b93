using System.Windows;

using IxvaNor.Communication;

namespace IxvaNor.Wizard
{
    /// <summary>
    /// Contains the second Wizard step Tolerance.
    /// </summary>
    /// <summary lang="de">
    /// Enthält den zweiten Assistentenschritt Toleranz.
    /// </summary>
    public partial class Page2 : System.Windows.Controls.Page
    {
        #region members

/// <member name="m_base">
/// BaseDevicePage instance which is used when the device is changed.
/// </member>
/// <member lang="de" name="m_base">
/// BaseDevicePage Instanz;
/// wird genutzt wenn das ausgewählte Gerät verändert wird.
/// </member>
        private BaseDevicePage m_base = new BaseDevicePage();

        #endregion

        #region construction

        /// <summary>
        /// Page for the tolerance step. The matte is switched on for this page.
        /// </summary>
        public Page2()
        {
            InitializeComponent();

            // sliders
            sliderTolLuminance.setResultMinMax (0.0f, 1.0f);
            // Colour tolerance maps to 1..2, unlike luminance at 0..1, so device values for
            // Tol_Color are expected in that range.
            sliderTolColor.setResultMinMax (1.0f, 2.0f);

            // base methods
            m_base.initialize (new BaseDevicePage.EnableControls (enableControls), new BaseDevicePage.UpdateValuesFromDevice (updateValuesFromDevice));

            // update display
            checkMatte.IsChecked = true;
            // Without a device only the checkbox is set. The next parameter update then syncs it
            // with the device's matte state.
            if (m_base.Device != null)
            {
              m_base.Device.setAlphaMatte (true);
            }
        }

        #endregion

        #region private methods

/// <summary>
/// Enables/disables the controls for this page.
/// </summary>
/// <summary lang="de">
/// Aktiviert/deaktiviert die Steuerelemente dieser Seite.
/// </summary>
/// <param name="_enable">
/// The new state of the controls.
/// <list type="bullet">
/// <item>
/// <description>
///   true, to enable the controls.
/// </description>
/// </item>
/// <item>
/// <description>
///   false, to disable the controls.
/// </description>
/// </item>
/// </list>
/// </param>
/// <param lang="de" name="_enable">
/// Der neue Zustand der Steuerelemente.
/// <list type="bullet">
/// <item>
/// <description>
///   true, wenn die Steuerelemente aktiviert sein sollen.
/// </description>
/// </item>
/// <item>
/// <description>
///   false, wenn die Steuerelemente deaktiviert sein sollen.
/// </description>
/// </item>
/// </list>
/// </param>
        private void enableControls (bool _enable)
        {
          // tolerance
          this.sliderTolLuminance.IsEnabled = _enable;
          this.sliderTolColor.IsEnabled = _enable;
          this.labelTolLuminance.IsEnabled = _enable;
          this.labelTolColor.IsEnabled = _enable;

          // matte
          this.checkMatte.IsEnabled = _enable;
        }

/// <summary>
/// Updates the controls for this page from the device.
/// </summary>
/// <summary lang="de">
/// Aktualisiert die Steuerelemente dieser Seite basierend auf den
/// aktuellen Werten des Keyers.
/// </summary>
/// <param name="_type">
/// Contains the information which params changed at the device.
/// </param>
/// <param lang="de" name="_type">
/// Enthält die Information für welche Params sich die Werte im Gerät geändert haben.
/// </param>
/// <exception>
/// (COMMUNICATION EXCEPTIONS)
/// </exception>
        private void updateValuesFromDevice (Device.ParamsChangedType _type)
        {
            // updates values in controls from device

            // parameters
            if (m_base.Device != null)
            {
              // only react to param changes
              if (0 == (_type & Device.ParamsChangedType.Params))
                return;

              // sliders
              this.sliderTolLuminance.Value = m_base.Device.getParameter(KeyParameter.KEY_YTOLERANCE_BL_ID);
              // Written back unclamped from the device value.
              this.sliderTolColor.Value = m_base.Device.getParameter(KeyParameter.KEY_COLORTOLERANCE_BL_ID);

              // checks
              this.checkMatte.IsChecked = m_base.Device.getAlphaMatte();
            }
        }

        #endregion

        #region control callbacks

/// <summary>
/// Handles the Click event of the checkMatte control.
/// </summary>
/// <summary lang="de">
/// Behandelt das Click Ereignis des checkMatte Steuerelementes.
/// </summary>
        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // update matte display directly from checkbox
            bool _matte = (this.checkMatte.IsChecked == true) ? true : false;

            // enable or disable matte direct at device
            if(m_base.Device != null)
            {
                // Sets the matte at the device directly. A null (indeterminate) check state counts
                // as off.
                m_base.Device.setAlphaMatte(_matte);
            }
        }

/// <summary>
/// Handles the Changed event of the sliderTolLuminance control.
/// </summary>
/// <summary lang="de">
/// Behandelt das Changed Ereignis des sliderTolLuminance Steuerelementes.
/// </summary>
        private void sliderTolLuminance_Changed(object sender, RoutedEventArgs e)
        {
          // write tol_luminance setting to device
          m_base.setParameterR (KeyParameter.KEY_YTOLERANCE_BL_ID, this.sliderTolLuminance.Value);
        }

/// <summary>
/// Handles the Changed event of the sliderTolColor control.
/// </summary>
/// <summary lang="de">
/// Behandelt das Changed Ereignis des sliderTolColor Steuerelementes.
/// </summary>
        private void sliderTolColor_Changed(object sender, RoutedEventArgs e)
        {
          // write tol_color setting to device
          m_base.setParameterR (KeyParameter.KEY_COLORTOLERANCE_BL_ID, this.sliderTolColor.Value);
        }

        #endregion
    }
}
