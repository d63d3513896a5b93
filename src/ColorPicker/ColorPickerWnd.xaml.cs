using System.Windows;
using System.Windows.Media;

namespace IxvaNor.ColorPicker
{
    /// <summary>
    /// Colour dialog: red, green and blue sliders with a swatch. The mode says which channels the
    /// user may change; every change is reported to the registered handler, so the caller can
    /// preview it live.
    /// </summary>
    public partial class ColorPickerWnd : Window
    {
        private Color m_selectedColor = Color.FromRgb(0, 0, 0);
        private RoutedPropertyChangedEventHandler<Color> m_selectedColorChanged;

        public ColorPickerWnd(PickerMode _mode)
        {
            InitializeComponent();

            sliderRed.IsEnabled = (_mode == PickerMode.Full);
            sliderGreen.IsEnabled = (_mode == PickerMode.Full || _mode == PickerMode.GOnly);
            sliderBlue.IsEnabled = (_mode == PickerMode.Full || _mode == PickerMode.BOnly);
            borderSwatch.Background = new SolidColorBrush(m_selectedColor);
        }

        /// <summary>
        /// Set before the dialog is shown; the sliders start at this colour.
        /// </summary>
        public Color StartingColor
        {
            set
            {
                sliderRed.Value = value.R;
                sliderGreen.Value = value.G;
                sliderBlue.Value = value.B;
            }
        }

        public Color SelectedColor
        {
            get { return m_selectedColor; }
        }

        public void registerSelectedColorChanged(RoutedPropertyChangedEventHandler<Color> _handler)
        {
            m_selectedColorChanged += _handler;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color oldColor = m_selectedColor;
            m_selectedColor = Color.FromRgb((byte)sliderRed.Value, (byte)sliderGreen.Value, (byte)sliderBlue.Value);
            borderSwatch.Background = new SolidColorBrush(m_selectedColor);

            if (oldColor != m_selectedColor && m_selectedColorChanged != null)
                m_selectedColorChanged(this, new RoutedPropertyChangedEventArgs<Color>(oldColor, m_selectedColor));
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
