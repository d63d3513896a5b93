using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxvaNor
{
    /// <summary>
    /// Section caption: a label drawn as a heading with a rule under it. The page gives it its
    /// Content.
    /// </summary>
    public class CaptionCtrl : Label
    {
        public CaptionCtrl()
        {
            FontWeight = FontWeights.Bold;
            FontSize = 14;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(0, 0, 0, 1);
            Margin = new Thickness(0, 6, 0, 2);
        }
    }
}
