using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxvaNor.Communication;

namespace IxvaNor.Wizard
{
    public partial class Page4 : System.Windows.Controls.Page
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
        /// Page for the edge correction step. Edge brightness ranges -1..1, and the matte starts
        /// off.
        /// </summary>
        public Page4()
        {
            InitializeComponent();

            // sliders
            this.sliderEdgeBright.setResultMinMax(-1.0f, 1.0f);

            // base methods
            m_base.initialize(new BaseDevicePage.EnableControls(this.enableControls),
                              new BaseDevicePage.UpdateValuesFromDevice(this.updateValuesFromDevice));

            // update display
            this.checkMatte.IsChecked = false;
            // Only the checkbox is cleared when no device is selected yet.
            if(m_base.Device != null)
            {
                m_base.Device.setAlphaMatte(false);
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
            // Slider, label and matte checkbox are all enabled or disabled together.
            this.sliderEdgeBright.IsEnabled = _enable;
            this.labelEdgeBright.IsEnabled = _enable;
            this.checkMatte.IsEnabled = _enable;
        }

        /// <summary>
        /// Ignores change reports without the Params bit. Otherwise it reloads edge brightness and
        /// the matte state.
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

                //slider
                this.sliderEdgeBright.Value = m_base.Device.getParameter(KeyParameter.KEY_EDGE_BRIGHTNESS_BL_ID);

                //checks
                this.checkMatte.IsChecked = m_base.Device.getAlphaMatte();
            }
        }

        #endregion

        #region control callbacks

        private void checkMatte_Click(object sender, RoutedEventArgs e)
        {
            // update matte display directly from checkbox
            bool _matte = (this.checkMatte.IsChecked == true) ? true : false;

            // enable or disable matte direct at device
            if (m_base.Device != null)
            {
                // A null (indeterminate) check state is sent as matte off.
                m_base.Device.setAlphaMatte(_matte);
            }
        }

        /// <summary>
        /// Slider value goes straight to the device, within the -1..1 range set in the constructor.
        /// </summary>
        private void sliderEdgeBright_Changed(object sender, RoutedEventArgs e)
        {
            m_base.setParameterR(KeyParameter.KEY_EDGE_BRIGHTNESS_BL_ID, this.sliderEdgeBright.Value);
        }

        #endregion
    }
}
