/*
 * Defines a slider whose drag tooltip text is wrapped in a format string, and a main page that
 * shows one settings page at a time in framePage. The page keeps two pieces of state, the chosen
 * tab and the keying mode. Each tab button or mode radio sets one of them and calls
 * showProperPage, which clears the frame's history, checks the matching tab button and navigates
 * to a fresh page instance; for key pages it also writes the keying mode to the device through
 * m_base. m_base calls back into enableControls and updateValuesFromDevice, and the latter pushes
 * the device's matte flag and keying mode into the controls, whose radio Checked events then rerun
 * showProperPage.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Navigation;
using IxvaNor.Communication;

namespace IxvaNor
{
	//=========================================================================
    public class SliderWithToolTip : Slider
    {
        /// <summary>
        /// Cached reference to the slider's own tooltip, filled lazily by AutoToolTip.
        /// </summary>
        private ToolTip _autoToolTip;
        private string _autoToolTipFormat;

        /// <summary>
        /// Composite format string applied with the tooltip's current text as argument {0}; a null
        /// or empty format leaves the text as the slider set it.
        /// </summary>
        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set { _autoToolTipFormat = value; }
        }
        protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The base handler runs first because it is the part that puts the slider's value text
            // into the tooltip, and the format then wraps that text.
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }
        protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // On each drag step the base writes fresh value text, so the format is applied to that
            // new text rather than to the string formatted on the previous step.
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }
        private void FormatAutoToolTipContent()
        {
            if (!string.IsNullOrEmpty(AutoToolTipFormat))
            {
				// Example: the format "{0} dB" with content "3.5" gives "3.5 dB".
				AutoToolTip.Content = string.Format(AutoToolTipFormat, AutoToolTip.Content);
            }
        }
        private ToolTip AutoToolTip
        {
            get
            {
                // A null lookup result is stored as null, so the reflection lookup is repeated on
                // the next access until the slider has created its tooltip.
                if (_autoToolTip == null)
                {
                    // for some reason Slider doesn't expose the AutoToolTip instance that it creates
                    // so we must reflect it out and interrogate it
                    System.Reflection.FieldInfo tooltipFieldInfo = typeof(Slider).GetField("_autoToolTip", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    // The slider's tooltip sits in a private field, so it is fetched once by
                    // reflection and cached. The slider creates it when a drag starts, as long as
                    // AutoToolTipPlacement is not None (KeySlider.xaml sets one).
                    _autoToolTip = tooltipFieldInfo.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
        }

        /// <summary>
        /// Has the same effect as setting AutoToolTipFormat.
        /// </summary>
        public void setAutoToolTipFormat( string _str )
        {
            AutoToolTipFormat = _str;
        }
    }


	//=========================================================================
	public partial class TabbedPage : Page
	{
		//---------------------------------------------------------------------
		private enum KeyMode {
			/// <summary>
			/// Keying mode chosen by the three mode radios; showProperPage maps each value to one
			/// KEY_KEYING_MODE value.
			/// </summary>
			Chroma,
			Luma,
			Disable
		};

		//---------------------------------------------------------------------
		private enum PageType {
			/// <summary>
			/// Tab shown in framePage; each value has one tab button that showProperPage checks.
			/// </summary>
			Key,
			Garbage,
			Post,
			Hw,
			Config
		};

		//---------------------------------------------------------------------
		private KeyMode m_currentMode 	= KeyMode.Chroma;
		/// <summary>
		/// Tab and mode start as Key and Chroma, matching the radio the constructor checks;
		/// showProperPage reads both.
		/// </summary>
		private PageType m_currentPage 	= PageType.Key;
		/// <summary>
		/// Bridge to the device: it sets parameters, exposes Device and calls back the two
		/// delegates passed to initialize; the handlers below do nothing while Device is null.
		/// </summary>
		private BaseDevicePage m_base 	= new BaseDevicePage();

		//=====================================================================
		// CONSTRUCTOR
		public TabbedPage()
		{
			InitializeComponent();

			// Checking the radio here raises radioModeChroma_Checked. That runs showProperPage,
			// which loads the first key page. Its write of parameter 46 reaches no unit, because
			// m_base follows no device until it is initialized on the next line, which then checks
			// the radio of the unit's own mode.
			radioModeChroma.IsChecked = true;

			// The two delegates are how m_base enables or disables the controls and reports
			// changes read from the device.
			m_base.initialize( new BaseDevicePage.EnableControls(this.enableControls), new BaseDevicePage.UpdateValuesFromDevice(this.updateValuesFromDevice) );
		}

		//---------------------------------------------------------------------
		private void enableControls( bool _enable )
		{
			// The mode radios, the matte box, and the reset, setup, file and config buttons follow
			// the flag; the other tab buttons and Exit stay usable.
			radioModeChroma.IsEnabled = _enable;
			radioModeLuma.IsEnabled = _enable;
			radioModeDisabled.IsEnabled = _enable;
			checkMatte.IsEnabled = _enable;
			buttonResetAll.IsEnabled = _enable;
			buttonNewSetup.IsEnabled = _enable;
			buttonLoad.IsEnabled = _enable;
			buttonSave.IsEnabled = _enable;
			buttonConfig.IsEnabled = _enable;
		}

		//---------------------------------------------------------------------
		private void updateValuesFromDevice( IxvaNor.Communication.Device.ParamsChangedType _type )
		{
			if( m_base.Device != null )
			{
				// _type is a set of flags, and a change without the Params bit is ignored, so only
				// parameter changes refresh these controls.
				if( (_type & IxvaNor.Communication.Device.ParamsChangedType.Params) == 0 )
				{
					return;
				}
				if ( m_base.Device.getAlphaMatte() )
				{
					checkMatte.IsChecked = true;
				}
				else
				{
					checkMatte.IsChecked = false;
				}
				// Setting a radio raises its Checked handler only if it was not already checked;
				// that handler reruns showProperPage, which writes the same mode back. Any value
				// other than chroma or luma shows as Disabled.
				if (m_base.Device.getParameter( KeyParameter.KEY_KEYING_MODE_ID ) == KeyParameter.KEY_KEYING_MODE_CHROMA)
				{
					radioModeChroma.IsChecked = true;
				}
				else if (m_base.Device.getParameter( KeyParameter.KEY_KEYING_MODE_ID ) == KeyParameter.KEY_KEYING_MODE_LUMA)
				{
					radioModeLuma.IsChecked = true;
				}
				else
				{
					radioModeDisabled.IsChecked = true;
				}
			}
		}

		//---------------------------------------------------------------------
		private void buttonCollapse_Click(object sender, RoutedEventArgs e)
		{
			// RemoveBackEntry returns null once the back stack is empty, so the loop clears the
			// host's whole back history before leaving for FullFramePage.
			if( NavigationService.CanGoBack || NavigationService.CanGoForward )
			{
				JournalEntry je = NavigationService.RemoveBackEntry();
				while( je != null )
				{
					je = NavigationService.RemoveBackEntry();
				}
			}
			NavigationService.Navigate( new FullFramePage() );

			Window window = System.Windows.Window.GetWindow(this);
			window.WindowState = WindowState.Maximized;
		}

		//---------------------------------------------------------------------
		// NOTE: since this page is technically a 'frame', we still need to manage
		// its forward & back history for navigation, so that when we 'show' the new
		// page, the old page does not still clamor for CPU time in the background.
		private void clearKeSettingsFrameHistory()
		{
			if( framePage.CanGoBack || framePage.CanGoForward )
			{
				JournalEntry je = framePage.RemoveBackEntry();
				while( je != null )
				{
					je = framePage.RemoveBackEntry();
				}
			}
		}

		//---------------------------------------------------------------------
		private void showProperPage()
		{
			// History is cleared before navigating, so after Navigate the frame's back stack holds
			// at most the page just left.
			clearKeSettingsFrameHistory();
			// All tab buttons are unchecked first and the chosen one is rechecked below, so
			// exactly one stays checked even after the clicked button has toggled itself.
			buttonKeySettings.IsChecked = false;
			buttonGarbage.IsChecked = false;
			buttonPost.IsChecked = false;
			buttonHwInfo.IsChecked = false;
			buttonConfig.IsChecked = false;

			switch( m_currentPage )
			{
				case PageType.Key:
				{
					// The mode is written to the device before its page loads, and only while the
					// Key tab is shown; on other tabs a mode change just reloads the current tab.
					switch( m_currentMode )
					{
						case KeyMode.Chroma:
							m_base.setParameter( KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_CHROMA );
							framePage.Navigate( new ChromaKeyPage() );
							break;

						case KeyMode.Luma:
							m_base.setParameter( KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_LUMA );
							framePage.Navigate( new LumaKeyPage() );
							break;

						case KeyMode.Disable:
							m_base.setParameter( KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_DISABLED );
							framePage.Navigate( new DisabledKeyPage() );
							break;
					}

					buttonKeySettings.IsChecked = true;
					break;
				}
				case PageType.Garbage:
				{
					framePage.Navigate( new GarbagePage() );
					buttonGarbage.IsChecked = true;
					break;
				}
				case PageType.Post:
				{
					framePage.Navigate( new PostCorrectionPage() );
					buttonPost.IsChecked = true;
					break;
				}
				case PageType.Hw:
				{
					framePage.Navigate( new HardwareStatusPage() );
					buttonHwInfo.IsChecked = true;
					break;
				}
				case PageType.Config:
				{
					framePage.Navigate( new IxvaNor.Config.ConfigPage() );
					buttonConfig.IsChecked = true;
					break;
				}
			}
		}

		//---------------------------------------------------------------------
		private void buttonKeySettings_Click(object sender, RoutedEventArgs e)
		{
			// Each tab click records the tab and reloads through showProperPage, creating a new
			// page instance even when the tab is already shown.
			m_currentPage = PageType.Key;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonGarbage_Click(object sender, RoutedEventArgs e)
		{
			m_currentPage = PageType.Garbage;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonPost_Click(object sender, RoutedEventArgs e)
		{
			m_currentPage = PageType.Post;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonHwInfo_Click(object sender, RoutedEventArgs e)
		{
			m_currentPage = PageType.Hw;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonConfig_Click(object sender, RoutedEventArgs e)
		{
			m_currentPage = PageType.Config;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonExit_Click(object sender, RoutedEventArgs e)
		{
			Window window = System.Windows.Window.GetWindow(this);
			window.Close();
		}

		//---------------------------------------------------------------------
		private void radioModeChroma_Checked(object sender, RoutedEventArgs e)
		{
			// Runs on programmatic checks too, such as from the constructor or from
			// updateValuesFromDevice, not only on user clicks.
			m_currentMode = KeyMode.Chroma;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void radioModeLuma_Checked(object sender, RoutedEventArgs e)
		{
			m_currentMode = KeyMode.Luma;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void radioModeDisabled_Checked(object sender, RoutedEventArgs e)
		{
			m_currentMode = KeyMode.Disable;
			showProperPage();
		}

		//---------------------------------------------------------------------
		private void buttonResetAll_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing while no device is attached.
			if( m_base.Device != null )
			{
				m_base.Device.resetToDefault();
			}
		}

		//---------------------------------------------------------------------
		private void checkMatte_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, and an indeterminate state counts as false. Click
			// fires on user action and not on the IsChecked writes in updateValuesFromDevice, so
			// those writes do not echo back to the device.
			bool isMatte = checkMatte.IsChecked == true;
			if( m_base.Device != null )
			{
				m_base.Device.setAlphaMatte( isMatte );
			}
		}

		//---------------------------------------------------------------------
		private void buttonLoad_Click(object sender, RoutedEventArgs e)
		{
			if( m_base.Device != null )
			{
				m_base.Device.loadPresets();
			}
		}

		//---------------------------------------------------------------------
		private void buttonSave_Click(object sender, RoutedEventArgs e)
		{
			if( m_base.Device != null )
			{
				m_base.Device.savePresets();
			}
		}
	}
}
