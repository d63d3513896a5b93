/*
 * A page with no code of its own beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxvaNor
{
    public partial class DisabledKeyPage : Page
    {
        public DisabledKeyPage()
        {
            InitializeComponent();
        }
    }
}
