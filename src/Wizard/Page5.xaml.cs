using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxvaNor.Communication;

namespace IxvaNor.Wizard
{
    public partial class Page5 : System.Windows.Controls.Page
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
        /// Page for the garbage mask step. It has no sliders, and its content comes from a
        /// GarbagePage shown in the frame.
        /// </summary>
        public Page5()
        {
            InitializeComponent();

            // base methods
            m_base.initialize(new BaseDevicePage.EnableControls(this.enableControls),
                              new BaseDevicePage.UpdateValuesFromDevice(this.updateValuesFromDevice));

            // how to show Garbage Masking
            frameGarbageMask.Navigate(new GarbagePage());

            // update display
            this.checkMatte.IsChecked = false;
            // The matte starts off. Without a device only the checkbox is cleared.
            if(m_base.Device != null)
            {
                m_base.Device.setAlphaMatte(false);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Only the matte checkbox depends on the device here.
        /// </summary>
        private void enableControls(bool _enable)
        {
            this.checkMatte.IsEnabled = _enable;
        }

        /// <summary>
        /// The matte state is the only value this page reads back. Reports without the Params bit
        /// are ignored.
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

                // just checkbox for matte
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

        #endregion
    }
}
