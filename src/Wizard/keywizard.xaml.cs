/*
 * Runs a six-step wizard window in which each step pairs a toggle button with a help file shown in
 * texView and a page shown in framePage. Every control goes through selectPage, which records the
 * step index, updates Back and Next, loads the help file if it exists, checks the step's button
 * and navigates the frame to a new page for that step. The step buttons jump directly to a step,
 * Back and Next move by one, and Next on the last step closes the window.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace IxvaNor.Wizard
{
	//=========================================================================
	/// <summary>
	/// Interaction logic for keywizard.xaml
	/// </summary>
	public partial class KeyWizard : System.Windows.Window
	{
		//---------------------------------------------------------------------
		private struct WizardPage
		{
			/// <summary>
			/// One wizard step: its toggle button and the full path of its help file.
			/// </summary>
			public System.Windows.Controls.Primitives.ToggleButton button;
			public string                                          fileName;

			public WizardPage(System.Windows.Controls.Primitives.ToggleButton _btn, string _fileName)
			{
				button   = _btn;
				fileName = _fileName;
			}
		};

		/// <summary>
		/// A step's index in this list is the step number used by selectPage and by its switch of
		/// pages.
		/// </summary>
		List<WizardPage> m_list = new List<WizardPage>();
		/// <summary>
		/// Starts at -1 so that the first selectPage(0) passes the changed-index check.
		/// </summary>
		int              m_currentPage = -1;

		//=====================================================================
		// CONSTRUCTOR
		public KeyWizard()
		{
			InitializeComponent();

			string sExePath = Assembly.GetExecutingAssembly().Location;
			// Help files are looked up in a help folder beside the running assembly; for step
			// index 2 the path is that folder's htmlStep3.htm.
			string sExeDir  = System.IO.Path.GetDirectoryName( sExePath );	//Set to Installation directory

			m_list.Add( new WizardPage(this.button1, sExeDir + "\\help\\htmlStep1.htm" ));
			m_list.Add( new WizardPage(this.button2, sExeDir + "\\help\\htmlStep2.htm" ));
			m_list.Add( new WizardPage(this.button3, sExeDir + "\\help\\htmlStep3.htm" ));
			m_list.Add( new WizardPage(this.button4, sExeDir + "\\help\\htmlStep4.htm" ));
			m_list.Add( new WizardPage(this.button5, sExeDir + "\\help\\htmlStep5.htm" ));
			m_list.Add( new WizardPage(this.button6, sExeDir + "\\help\\htmlStep6.htm" ));

			this.selectPage( 0 );
		}

		//---------------------------------------------------------------------
		private void updateButtons()
		{
			for( int i=0; i<m_list.Count; ++i )
			{
				// Leaves the current step's button as the only one checked.
				m_list[i].button.IsChecked = (i == m_currentPage);
			}
		}

		//---------------------------------------------------------------------
		private void selectPage( int _idx )
		{
			// Selecting the step already shown does nothing; _idx must lie in 0..Count-1, because
			// m_list[_idx] throws otherwise.
			if( _idx != m_currentPage )
			{
				m_currentPage = _idx;
				buttonBack.IsEnabled = (m_currentPage != 0);
				// On the last index (5 of 6) Next shows the done text instead.
				if( m_currentPage != (m_list.Count-1) )
				{
					buttonNext.Content = IxvaNor.Properties.Resources.buttonNext;
				}
				else
				{
					buttonNext.Content = IxvaNor.Properties.Resources.buttonDone;
				}
				string str = m_list[_idx].fileName;
				// A missing file leaves texView showing the previous step's help.
				if( System.IO.File.Exists(str) )
				{	
					Uri uri = new Uri( str );
					this.texView.Source = uri;
				}

				this.updateButtons();
				this.clearKeSettingsFrameHistory();

				// Cases 0 to 5 match the six list entries; an index without a case updates the
				// buttons and help but leaves the frame on the old page.
				switch( _idx )
				{
					case 0:
						{
							this.framePage.Navigate( new Page1() );
							break;
						}
					case 1:
						{
							this.framePage.Navigate( new Page2() );
							break;
						}
					case 2:
						{
							this.framePage.Navigate( new Page3() );
							break;
						}
					case 3:
						{
							this.framePage.Navigate( new Page4() );
							break;
						}
					case 4:
						{
							this.framePage.Navigate( new Page5() );
							break;
						}
					case 5:
						{
							this.framePage.Navigate( new Page6() );
							break;
						}
				}
			}
		}

		//---------------------------------------------------------------------
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 0 );
		}

		//---------------------------------------------------------------------
		private void button2_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 1 );
		}

		//---------------------------------------------------------------------
		private void button3_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 2 );
		}

		//---------------------------------------------------------------------
		private void button4_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 3 );
		}

		//---------------------------------------------------------------------
		private void button5_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 4 );
		}

		//---------------------------------------------------------------------
		private void button6_Click(object sender, RoutedEventArgs e)
		{
			this.selectPage( 5 );
		}

		//---------------------------------------------------------------------
		private void buttonExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		//---------------------------------------------------------------------
		private void clearKeSettingsFrameHistory()
		{
			// Called before each Navigate, so the frame's journal keeps no step except the one
			// just left.
			if( this.framePage.CanGoBack || this.framePage.CanGoForward )
			{
				JournalEntry je = this.framePage.RemoveBackEntry();
				while( je != null )
				{
					je = this.framePage.RemoveBackEntry();
				}
			}
		}

		//---------------------------------------------------------------------
		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			if( m_currentPage > 0 )
			{
				this.selectPage( m_currentPage - 1 );
			}
		}

		//---------------------------------------------------------------------
		private void buttonNext_Click(object sender, RoutedEventArgs e)
		{
			// With six steps, index 5 gives 6 == Count and the window closes, while index 2 gives
			// 3 < 6 and moves to step 3; the two tests exclude each other, so a close is never
			// followed by a page change.
			if( m_currentPage+1 == m_list.Count )
			{
				Close();
			}

			if( m_currentPage+1 < m_list.Count )
			{
				this.selectPage( m_currentPage + 1 );
			}
		}

		//---------------------------------------------------------------------
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
