using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace IxvaNor.Config
{
    /// <summary>
    /// IPv4 address box. Address keeps the first octet in the lowest byte, as the unit's IPConfig
    /// does, so 192.168.0.1 is 0x0100A8C0.
    /// </summary>
    public class AddressCtrl : TextBox
    {
        private uint m_address = 0;
        /// <summary>
        /// Set while Address writes the text, so only the user's edits raise Changed.
        /// </summary>
        private bool m_settingText = false;

        public static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AddressCtrl));

        public event RoutedEventHandler Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        public AddressCtrl()
        {
            MinWidth = 120;
        }

        public uint Address
        {
            get { return m_address; }
            set
            {
                m_address = value;
                m_settingText = true;
                Text = new IPAddress(value).ToString();
                m_settingText = false;
            }
        }

        /// <summary>
        /// Only a complete dotted address such as 10.0.0.2 is taken; while the text is anything
        /// else, Address keeps its last value.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            IPAddress addr;
            if (!m_settingText && Text.Split('.').Length == 4 && IPAddress.TryParse(Text, out addr) && addr.AddressFamily == AddressFamily.InterNetwork)
            {
                m_address = BitConverter.ToUInt32(addr.GetAddressBytes(), 0);
                this.RaiseEvent(new RoutedEventArgs(ChangedEvent));
            }
        }
    }
}
