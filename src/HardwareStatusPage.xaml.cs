/*
 * Shows the selected device's description, input types and video formats as read-only labels.
 * m_base supplies the device and calls enableControls to grey the labels. It also calls
 * updateValuesFromDevice, which refills the labels when format or configuration changes are
 * reported and clears them when there is no device.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor
{
    public partial class HardwareStatusPage : Page
    {
        BaseDevicePage m_base = new BaseDevicePage();

        public HardwareStatusPage()
        {
            InitializeComponent();

            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
        }

        private void enableControls(bool _enable)
        {
            labelBKG.IsEnabled = _enable;
            labelCAM.IsEnabled = _enable;
            labelWFRM.IsEnabled = _enable;
            labelInfo.IsEnabled = _enable;
            labelSBKG.IsEnabled = _enable;
            labelSCAM.IsEnabled = _enable;
            labelSWFRM.IsEnabled = _enable;
            labelSelDev.IsEnabled = _enable;
            labelSHardwareStatus.IsEnabled = _enable;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (m_base.Device != null)
            {
                // Only notifications carrying the DevFrmCfg flag refresh the labels. The
                // null-device branch below clears them whatever the flag.
                if ((_type & Device.ParamsChangedType.DevFrmCfg) == 0) return;
                
                KeyCommCore.VideoFormatDesc camFormat, bkFormat, wrFormat;
                KeyCommCore.InputType camInput, bkInput;
                // Input types come from getInputConfig and formats from getVideoFormats, for
                // camera and background. getVideoFormats also returns the output format, which is
                // shown in labelWFRM.
                m_base.Device.getInputConfig(out camInput, out bkInput);
                m_base.Device.getVideoFormats(out camFormat, out bkFormat, out wrFormat);

                string camInputDesc = KeyCommCore.inputTypeToString(camInput);
                string bkInputDesc = KeyCommCore.inputTypeToString(bkInput);

                labelInfo.Content = m_base.Device.Desc.ToString();
                labelWFRM.Content = KeyCommCore.videoFormatToString(wrFormat);

                // Stays empty unless the camera format check below adds the resource text, so in
                // the usual case the camera label ends without it.
                string formatUnsupported = "";
                // The camera is marked unsupported when its format differs from the output format,
                // unless the camera has no format (VF_UNDEFINED).
                if (camFormat.format != wrFormat.format && camFormat.format != KeyCommCore.VideoFormats.VF_UNDEFINED)
                {
                    formatUnsupported = " " + IxvaNor.Properties.Resources.formatUnsupported;
                }
                labelCAM.Content = camInputDesc + " " + KeyCommCore.videoFormatToString(camFormat) + formatUnsupported;
                labelBKG.Content = bkInputDesc + " " + KeyCommCore.videoFormatToString(bkFormat) ;
            }
            else
            {
                // Only the four value labels are cleared; the caption labels keep their text.
                labelCAM.Content = "";
                labelBKG.Content = "";
                labelWFRM.Content = "";
                labelInfo.Content = "";
            }
        }
    }
}
