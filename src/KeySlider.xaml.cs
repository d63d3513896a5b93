/*
 * Pairs an integer slider with minus and plus buttons and a digit-only text box, all showing one
 * position, m_value, kept within Minimum to Maximum. Each input path changes m_value and calls
 * updateControls to clamp the position and sync the slider and text box. It then raises the
 * bubbling Changed event only if the position moved. Value converts between that position and a
 * float result range set by setResultMinMax, so callers work in their own units.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxvaNor
{
    /// <summary>
    /// Interaction logic for KeySlider.xaml
    /// </summary>
    public partial class KeySlider : UserControl
    {
        /// <summary>
        /// Integer position. Minimum and Maximum are truncated to int wherever they bound it.
        /// </summary>
        int m_value = 0;

        /// <summary>
        /// Position bounds, defaulting to 0 and 1000.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(KeySlider), new FrameworkPropertyMetadata((double)0));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(KeySlider), new FrameworkPropertyMetadata((double)1000));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(KeySlider));

        public event RoutedEventHandler Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        public float Value
        {
            // Linear map of the position into the result range. With Minimum 0, Maximum 1000 and a
            // result range of 0 to 100, position 250 gives 0 + 250 * 100 / 1000 = 25.
            get
            {
                return ( m_resMin + ((float)(m_value - (int)Minimum)) * (m_resMax - m_resMin)
                    / ((float)(int)Maximum - (float)(int)Minimum) );
            }
            set
            {
                // Inverse map with rounding to the nearest position: 33.3 on that range gives
                // 0.333, then 333 + 0.5, truncated to 333. The setter itself raises no Changed
                // event. Clamping happens in updateControls, which runs only when the position
                // changed.
                int oldVal = m_value;
                float val = (value - m_resMin) / (m_resMax - m_resMin);
                m_value = (int)((float)(int)Minimum + val * ((float)(int)Maximum - (float)(int)Minimum) + 0.5f);
                if (oldVal != m_value) updateControls();
            }
        }

        public int getVal()
        {
            return m_value;
        }

        public void setResultMinMax(float _min, float _max)
        {
            // Affects only later conversions; the stored position is not rescaled.
            m_resMin = _min;
            m_resMax = _max;
        }

        float m_resMin = 0;
        float m_resMax = 1;

        public KeySlider()
        {
            InitializeComponent();

            updateControls();
        }

        private void updateControls()
        {
            // Clamps before writing, so callers can set m_value freely and rely on this to bring
            // it back into range.
            if (m_value < (int)Minimum) m_value = (int)Minimum;
            if (m_value > (int)Maximum) m_value = (int)Maximum;

            // Writes only values that differ, so the slider and text box are not reassigned the
            // same value when their own handlers call back here.
            if (slider.Value != m_value)
            {
                slider.Value = m_value;
            } 
            if (textBox.Text != m_value.ToString())
            {
                textBox.Text = m_value.ToString();
            }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int oldVal = m_value;
            // The slider's double value is truncated toward zero to an integer position.
            m_value = (int)slider.Value;
            updateControls();
            if (oldVal != m_value)
            {
                this.RaiseEvent(new RoutedEventArgs(ChangedEvent));
            }
        }

        private void buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            int oldVal = m_value;
            // Steps by one and stops at the bounds; a press at a bound raises no event.
            if (m_value > (int)Minimum)
            {
                m_value--;
            }
            updateControls();

            if (oldVal != m_value)
            {
                this.RaiseEvent(new RoutedEventArgs(ChangedEvent));
            }
        }

        private void buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            int oldVal = m_value;
            if (m_value < (int)Maximum)
            {
                m_value++;
            }
            updateControls();

            if (oldVal != m_value)
            {
                this.RaiseEvent(new RoutedEventArgs(ChangedEvent));
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int oldVal = m_value;
            int newVal = m_value;
            try
            {
                // Text that does not parse, such as an empty box or a number too large for int,
                // leaves newVal at the current position.
                newVal = Convert.ToInt32(textBox.Text);
            }
            catch { }

            // Out-of-range numbers are rejected, and updateControls then rewrites the text box
            // with the kept position. With Maximum 1000, typing 2000 reverts the text.
            if (newVal >= (int)Minimum && newVal <= (int)Maximum)
            {
                m_value = newVal;
            }

            updateControls();

            if (oldVal != m_value)
            {
                this.RaiseEvent(new RoutedEventArgs(ChangedEvent));
            }
        }

        private void textBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Blocks any typed input that is not all digits, so signs and decimal points cannot be
            // entered.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private bool IsTextAllowed(string text)
        {
            foreach (char c in text.ToCharArray())
            {
                if (!Char.IsDigit(c)) return false;
            }
            return true;
        }

        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Pastes without string data are cancelled outright.
                e.CancelCommand();
            }
        }

        private void KeySliderCtrl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the control's enabled state onto each inner part.
            slider.IsEnabled = this.IsEnabled;
            buttonMinus.IsEnabled = this.IsEnabled;
            buttonPlus.IsEnabled = this.IsEnabled;
            textBox.IsEnabled = this.IsEnabled;
        }

        public void setAutoToolTipFormat(string _str)
        {
            slider.setAutoToolTipFormat(_str);
        }
    }
}
