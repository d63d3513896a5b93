/*
 * Lets the user set four mask edges (left, right, top and bottom) on a 0 to 100 scale and keeps
 * them in step with the device's garbage parameters. The edges live in four fields. Each slider
 * handler updates its field and clamps it, so left never passes right and top never passes bottom,
 * then sends the value through m_base. Device changes arrive through the updateValuesFromDevice
 * callback registered with m_base, and m_base also calls enableControls. The reset button restores
 * the full 0 to 100 frame on both axes.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor
{
    public partial class GarbagePage : Page
    {
        /// <summary>
        /// Current edges in result units. The handlers keep m_left &lt;= m_right and m_top &lt;=
        /// m_bottom.
        /// </summary>
        float m_left = 0;
        float m_right = 100;
        float m_top = 0;
        float m_bottom = 100;

        BaseDevicePage m_base = new BaseDevicePage();

        public GarbagePage()
        {
            InitializeComponent();

            // Maps each slider's integer positions onto 0 to 100, the range that the edge fields
            // and device parameters use.
            sliderLeft.setResultMinMax(0f, 100f);
            sliderRight.setResultMinMax(0f, 100f);
            sliderTop.setResultMinMax(0f, 100f);
            sliderBottom.setResultMinMax(0f, 100f);

            // Both callbacks are handed to m_base, which decides when they run.
            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));
        }

        private void enableControls(bool _enable)
        {
            sliderLeft.IsEnabled = _enable;
            sliderRight.IsEnabled = _enable;
            sliderTop.IsEnabled = _enable;
            sliderBottom.IsEnabled = _enable;
            buttonReset.IsEnabled = _enable;

            labelLeft.IsEnabled = _enable;
            labelBottom.IsEnabled = _enable;
            labelRight.IsEnabled = _enable;
            labelTop.IsEnabled = _enable;
            labelSGarbageMask.IsEnabled = _enable;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (m_base.Device != null)
            {
                // Notifications without the Params flag are ignored, so other kinds of change
                // leave the sliders alone.
                if ((_type & Device.ParamsChangedType.Params) == 0) return;
                
                m_left = m_base.Device.getParameter(KeyParameter.KEY_GARBAGE_LEFT_ID);
                m_right = m_base.Device.getParameter(KeyParameter.KEY_GARBAGE_RIGHT_ID);
                m_top = m_base.Device.getParameter(KeyParameter.KEY_GARBAGE_TOP_ID);
                m_bottom = m_base.Device.getParameter(KeyParameter.KEY_GARBAGE_BOTTOM_ID);
                
                // KeySlider rounds each value to its nearest integer position, so a slider may
                // show a slightly different edge than the field holds.
                sliderLeft.Value = m_left;
                sliderRight.Value = m_right;
                sliderTop.Value = m_top;
                sliderBottom.Value = m_bottom;
            }
        }

        void sliderLeft_Changed(object sender, RoutedEventArgs e)
        {
            m_left = sliderLeft.Value;
            
            // A left edge dragged past the right one is pulled back to it, so the two sliders meet
            // instead of crossing.
            if (m_left > m_right)
            {
                m_left = m_right;
                sliderLeft.Value = m_right;
            }
            // When the edges meet, the tooltip switches to the resource format for the left edge;
            // otherwise it shows the plain number. The exact comparison holds after the clamp
            // because m_left was copied from m_right.
            if (m_left == m_right)
            {
                sliderLeft.setAutoToolTipFormat(IxvaNor.Properties.Resources.garbageToolTipLeft);
            }
            else
            {
                sliderLeft.setAutoToolTipFormat("{0}");
            }

            // The clamped value is what gets sent, not the raw slider position.
            m_base.setParameter(KeyParameter.KEY_GARBAGE_LEFT_ID, m_left);
        }

        void sliderRight_Changed(object sender, RoutedEventArgs e)
        {
            m_right = sliderRight.Value;

            // Mirror of the left handler: right is held at or above left.
            if (m_right < m_left)
            {
                m_right = m_left;
                sliderRight.Value = m_left;
            }
            if (m_left == m_right)
            {
                sliderRight.setAutoToolTipFormat(IxvaNor.Properties.Resources.garbageToolTipRight);
            }
            else
            {
                sliderRight.setAutoToolTipFormat("{0}");
            }

            m_base.setParameter(KeyParameter.KEY_GARBAGE_RIGHT_ID, m_right);
        }

        void sliderTop_Changed(object sender, RoutedEventArgs e)
        {
            m_top = sliderTop.Value;

            // Same rule vertically: top is held at or below bottom.
            if (m_top > m_bottom)
            {
                m_top = m_bottom;
                sliderTop.Value = m_bottom;
            }
            if (m_top == m_bottom)
            {
                sliderTop.setAutoToolTipFormat(IxvaNor.Properties.Resources.garbageToolTipTop);
            }
            else
            {
                sliderTop.setAutoToolTipFormat("{0}");
            }

            m_base.setParameter(KeyParameter.KEY_GARBAGE_TOP_ID, m_top);
        }

        void sliderbottom_Changed(object sender, RoutedEventArgs e)
        {
            m_bottom = sliderBottom.Value;

            // Bottom is held at or above top, and the meeting tooltip uses the bottom resource
            // format.
            if (m_bottom < m_top)
            {
                m_bottom = m_top;
                sliderBottom.Value = m_top;
            }
            if (m_top == m_bottom)
            {
                sliderBottom.setAutoToolTipFormat(IxvaNor.Properties.Resources.garbageToolTipBottom);
            }
            else
            {
                sliderBottom.setAutoToolTipFormat("{0}");
            }

            m_base.setParameter(KeyParameter.KEY_GARBAGE_BOTTOM_ID, m_bottom);
        }

        void buttonReset_Click(object sender, RoutedEventArgs e)
        {           
            m_left = 0;
            m_right = 100;
            m_top = 0;
            m_bottom = 100;

            sliderLeft.Value = m_left;
            sliderRight.Value = m_right;
            sliderTop.Value = m_top;
            sliderBottom.Value = m_bottom;

            // All four edges are sent, including any that were already at their defaults.
            m_base.setParameter(KeyParameter.KEY_GARBAGE_LEFT_ID, m_left);
            m_base.setParameter(KeyParameter.KEY_GARBAGE_RIGHT_ID, m_right);
            m_base.setParameter(KeyParameter.KEY_GARBAGE_TOP_ID, m_top);
            m_base.setParameter(KeyParameter.KEY_GARBAGE_BOTTOM_ID, m_bottom);
        }
    }
}
