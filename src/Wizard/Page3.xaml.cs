using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxvaNor.Communication;

namespace IxvaNor.Wizard
{
    public partial class Page3 : System.Windows.Controls.Page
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
        /// Page for the spill correction step. The matte is switched off here, unlike the first two
        /// pages.
        /// </summary>
        public Page3()
        {
            InitializeComponent();

            // sliders
            this.sliderDespColor.setResultMinMax(-1.0f, 1.0f);
            // The coarse range is given high-to-low, 2.0 then 0.0, so it runs opposite to the fine
            // slider's 0.0 to 2.0.
            this.sliderDespCoarse.setResultMinMax(2.0f, 0.0f);
            this.sliderDespFine.setResultMinMax(0.0f, 2.0f);

          // base methods
          m_base.initialize (new BaseDevicePage.EnableControls (enableControls), new BaseDevicePage.UpdateValuesFromDevice (updateValuesFromDevice));

            // update display
          checkMatte.IsChecked = false;
          // Without a device only the checkbox is cleared. A later parameter update then syncs it.
          if (m_base.Device != null)
          {
            m_base.Device.setAlphaMatte (false);
          }
        }

        #endregion

        #region private methods

/// <summary>
/// Enables or disables the controls of this page.
/// </summary>
/// <param name="_enable">
/// The state of the controls to set.
/// <list type="bullet">
/// <item>
/// <description>
/// true to set the controls to enabled.
/// </description>
/// </item>
/// <item>
/// <description>
/// false to set the controls to disabled.
/// </description>
/// </item>
/// </list>
/// </param>
/// <param lang="de" name="_enable">
/// Der Zustand für die Steuerelemente.
/// <list type="bullet">
/// <item>
/// <description>
/// true, um die Steuerelemente zu aktivieren.
/// </description>
/// </item>
/// <item>
/// <description>
/// false, um die Steuerelemente zu deaktivieren.
/// </description>
/// </item>
/// </list>
/// </param>
/// <returns>
/// -/-
/// </returns>
        private void enableControls (bool _enable)
        {
          // despill
          this.sliderDespColor.IsEnabled = _enable;
          this.sliderDespCoarse.IsEnabled = _enable;
          this.sliderDespFine.IsEnabled = _enable;
          this.labelDespillCoarse.IsEnabled = _enable;
          this.labelDespillCol.IsEnabled = _enable;
          this.labelDespillFine.IsEnabled = _enable;

          // matte
          this.checkMatte.IsEnabled = _enable;
        }

/// <summary>
/// Update the shown values of the controls to the values read from the keyer.
/// </summary>
/// <param name="_type">
/// The type which identifies which params changed at the keyer.
/// </param>
/// <param lang="de" name="_type">
/// Der Typ der für die geänderten Parameter steht.
/// </param>
/// <returns>
/// -/-
/// </returns>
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

              // despill sliders
              this.sliderDespColor.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_COL_BL_ID);
              // The colour slider is bound to Despill_Black, and coarse and fine to the SC gain
              // parameters. The same pairing is used in the change handlers.
              this.sliderDespCoarse.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_PWR_BL_ID);
              this.sliderDespFine.Value = m_base.Device.getParameter(KeyParameter.KEY_DESPILL_FINE_ID);

              // checks
              this.checkMatte.IsChecked = m_base.Device.getAlphaMatte();
            }
        }

        #endregion

        #region control callbacks

/// <summary>
/// When the matte checkbox gets clicked the keyer is set to matte view until it gets unchecked again by the user.
/// </summary>
/// <param name="sender">
/// The object that initiated the event.
/// </param>
/// <param name="e">
/// The event arguments.
/// </param>
/// <returns>
/// -/-
/// </returns>
/// <exception>
/// (COMMUNICATION EXCEPTIONS)
/// </exception>
        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // update matte display directly from checkbox
            bool _matte = (this.checkMatte.IsChecked == true) ? true : false;

            // enable or disable matte direct at device
            if(m_base.Device != null)
            {
                // A null (indeterminate) check state is sent as matte off.
                m_base.Device.setAlphaMatte(_matte);
            }
        }

        /// <summary>
        /// Writes to Despill_Black, the same parameter this slider is read from.
        /// </summary>
        private void sliderDespColor_Changed(object sender, RoutedEventArgs e)
        {
          // write despillColor setting to device
          m_base.setParameterR (KeyParameter.KEY_DESPILL_COL_BL_ID, this.sliderDespColor.Value);
        }

        private void sliderDespCoarse_Changed(object sender, RoutedEventArgs e)
        {
          // write despill coarse setting to device
          m_base.setParameterR (KeyParameter.KEY_DESPILL_PWR_BL_ID, this.sliderDespCoarse.Value);
        }

        /// <summary>
        /// Written through setParameter, not setParameterR as the other sliders on this page are.
        /// </summary>
        private void sliderDespFine_Changed(object sender, RoutedEventArgs e)
        {
          // write despill fine setting to device
          m_base.setParameter (KeyParameter.KEY_DESPILL_FINE_ID, this.sliderDespFine.Value);
        }

        #endregion
    }
}
