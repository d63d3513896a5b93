/*
 * Shows a modal message window with either a single Ok button or a Yes/No pair, and returns which
 * button closed it. Show builds the window and fills in the wrapped message and caption. It then
 * blocks in ShowDialog until a button handler records its Result in m_result and closes the
 * window. On load the window strips its system menu, which removes the title-bar close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using IxvaNor.Communication;

namespace IxvaNor
{
    public partial class MyMessageBox : Window
    {
        public enum Type
        {
            Ok = 0,
            YesNo = 1
        }

        public enum Result
        {
            Ok = 0,
            Yes = 1,
            No = 2,
        }

        /// <summary>
        /// Defaults to Result.Ok, which Show returns if the window closes without any button click.
        /// </summary>
        private Result m_result;

        private MyMessageBox()
        {
            InitializeComponent();
        }


        public static Result Show(string _message, string _caption, Type _type = Type.Ok)
        {
            MyMessageBox myMessageBox = new MyMessageBox();


            myMessageBox.labelInfo.Content = new TextBlock() { Text = _message, TextWrapping = TextWrapping.Wrap };
            myMessageBox.Title = _caption;

            // Any type other than Ok gets the Yes/No layout. Hidden buttons keep their layout
            // space, so the visible ones stay in place.
            if( _type == Type.Ok)
            {
                myMessageBox.buttonOk.Visibility = System.Windows.Visibility.Visible;
                myMessageBox.buttonYes.Visibility = System.Windows.Visibility.Hidden;
                myMessageBox.buttonNo.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                myMessageBox.buttonOk.Visibility = System.Windows.Visibility.Hidden;
                myMessageBox.buttonYes.Visibility = System.Windows.Visibility.Visible;
                myMessageBox.buttonNo.Visibility = System.Windows.Visibility.Visible;
            }

            myMessageBox.ShowDialog();

            // m_result is read after ShowDialog returns, so it holds whatever the last button
            // handler set.
            return myMessageBox.m_result;
        }


        private void Window_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            m_result = Result.Yes;
            Close();
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            m_result = Result.No;
            Close();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            m_result = Result.Ok;
            Close();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;
          
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr HWND = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // Clears only the WS_SYSMENU bit of the current style; the mask ~0x00080000 keeps all
            // other style bits. The handle is taken here because the window has one by the time
            // Loaded fires.
            SetWindowLong(HWND, GWL_STYLE, GetWindowLong(HWND, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
