/*
 * Loads the app's options from Settings.ini, shows them in the window's checkboxes, combo boxes
 * and path box, and writes each change back to the ini from that control's event handler.
 * Window_Loaded does the reading, because the backdrop call needs the window handle that exists
 * only after loading. Checkbox pairs store "true" or "false", comboBox1 stores its index, and
 * comboBox2 stores a keyword. The close button raises SettingEvent before closing the window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace TandemRadio
{
    public partial class SettingsWnd : Window
    {
        public delegate void SettingEventHandler();
        public event SettingEventHandler SettingEvent;

        /// <summary>
        /// The path is fixed when the window is constructed, from whatever the working directory is
        /// at that moment, and every read and write below goes to that one file.
        /// </summary>
        private Ini.IniFile ini = new Ini.IniFile(Environment.CurrentDirectory + "\\Settings.ini");
        /// <summary>
        /// Default recording folder under the user's Music folder. It is used when the stored
        /// destination is empty or no longer exists.
        /// </summary>
        string RecordPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\TandemRadio";

        public SettingsWnd()
        {
            InitializeComponent();
            // The match ignores case here, so "TRUE" or "True" also checks the box.
            istray.IsChecked = ini.IniReadValue("Settings", "Tray").Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Applies the given system backdrop type to the window frame.
        /// </summary>
        private void RefreshFrame(int mode)
        {
            // Only valid after the window has a native handle, which is why this is called from
            // Window_Loaded and not the constructor.
            var handle = new WindowInteropHelper(this).Handle;
            var hwndSource = HwndSource.FromHwnd(handle);
            // A fully transparent composition background lets the system backdrop show through the
            // client area.
            hwndSource.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);
            SystemBackdropTypes.ParameterTypes.MARGINS margins = new SystemBackdropTypes.ParameterTypes.MARGINS();
            // Margins of -1 on all sides extend the DWM frame over the whole client area.
            margins.cxLeftWidth = -1;
            margins.cxRightWidth = -1;
            margins.cyTopHeight = -1;
            margins.cyBottomHeight = -1;

            SystemBackdropTypes.Methods.SetWindowAttribute(handle, SystemBackdropTypes.ParameterTypes.DWMWINDOWATTRIBUTE.DWMWA_SYSTEMBACKDROP_TYPE, mode);
            SystemBackdropTypes.Methods.ExtendFrame(hwndSource.Handle, margins);
        }

        private void istray_Checked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Settings", "Tray", "true");  // method to commit it into the ini file                            
        }

        private void istray_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Settings", "Tray", "false");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the exact lowercase "true" enables the backdrop; a missing key or any other
            // text gives the opaque background instead.
            string blur = ini.IniReadValue("Settings", "Blur");
            if (blur == "true")
            {
                RefreshFrame(3); // apply the blurred (acrylic) backdrop once the window handle exists
                isblur.IsChecked = true;
            }
            else
            {
                isblur.IsChecked = false;
                this.Background = GetColorFromHexa("#F1F8FE");
            }

            // Reread with an exact, case-sensitive match, so this result replaces whatever the
            // constructor set.
            string tray = ini.IniReadValue("Settings", "Tray");
            if (tray == "true")
            {
                istray.IsChecked = true;
            }
            else
            {
                istray.IsChecked = false;
            }

            if (ini.IniReadValue("Updates", "UpdatesEnable") == "true")
            {
                isupdate.IsChecked = true;
            }
            else
            {
                isupdate.IsChecked = false;
            }

            verLb.Content = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();

            int setProgVal;
            // An empty or missing value leaves the combo box untouched. A non-numeric value makes
            // int.Parse throw a FormatException.
            if (ini.IniReadValue("Settings", "ProgressBar") != "")
            {
                setProgVal = int.Parse(ini.IniReadValue("Settings", "ProgressBar"));
                comboBox1.SelectedValue = setProgVal;
                comboBox1.SelectedIndex = setProgVal;
            }


            recPath.Text = ini.IniReadValue("Settings", "DestinationPath");

            // The stored folder is shown only if it still exists; otherwise the default is
            // displayed, but it is not written back here.
            if (!System.IO.Directory.Exists(recPath.Text))
            {
                recPath.Text = RecordPath;
            }

            if (ini.IniReadValue("Updates", "UpdateOnlyChannel") == "true")
            {
                isupdateCh.IsChecked = true;
            }
            else
            {
                isupdateCh.IsChecked = false;
            }

            // Maps "day" to index 0, "month" to 1 and "false" to 2, the reverse of
            // comboBox2_SelectionChanged; any other value leaves the selection as it is.
            if (ini.IniReadValue("Updates", "SkipUpdate") != "")
            {
                if (ini.IniReadValue("Updates", "SkipUpdate") == "day")
                {
                    comboBox2.SelectedValue = 0;
                    comboBox2.SelectedIndex = 0;
                }
                else if (ini.IniReadValue("Updates", "SkipUpdate") == "month")
                {
                    comboBox2.SelectedValue = 1;
                    comboBox2.SelectedIndex = 1;
                }
                else if (ini.IniReadValue("Updates", "SkipUpdate") == "false")
                {
                    comboBox2.SelectedValue = 2;
                    comboBox2.SelectedIndex = 2;
                }
            }
        }
        /// <summary>
        /// Convert an hexadecimal color value from a string to SolidColorBrush type.
        /// </summary>
        /// <param name="hexaColor"></param>
        /// <returns></returns>
        private SolidColorBrush GetColorFromHexa(string hexaColor)
        {
            // Expects the "#RRGGBB" form, reading hex pairs at offsets 1, 3 and 5 with alpha fixed
            // at 255. For example, "#F1F8FE" gives R=241, G=248, B=254. A shorter string makes
            // Substring throw.
            byte R = Convert.ToByte(hexaColor.Substring(1, 2), 16);
            byte G = Convert.ToByte(hexaColor.Substring(3, 2), 16);
            byte B = Convert.ToByte(hexaColor.Substring(5, 2), 16);
            return new SolidColorBrush(Color.FromArgb(255, R, G, B));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Raised without a null check, so at least one handler must be subscribed before this
            // button is clicked.
            SettingEvent();
            Close();
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stored as the index text, which Window_Loaded parses back with int.Parse.
            ini.IniWriteValue("Settings", "ProgressBar", comboBox1.SelectedIndex.ToString());
        }

        private void openFldrBt_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderSel = new System.Windows.Forms.FolderBrowserDialog();
            folderSel.Description = "Célmappa megadása:"; // window title
            // Starts the dialog at the shown folder, or puts the default folder in the box first
            // when it is empty.
            if (recPath.Text != "")
            {
                folderSel.SelectedPath = recPath.Text;
            }
            else
            {
                recPath.Text = RecordPath;
                folderSel.SelectedPath = recPath.Text;
            }
            if (folderSel.ShowDialog() == System.Windows.Forms.DialogResult.OK) // if ok button click
            {
                recPath.Text = folderSel.SelectedPath;
            }
            // Runs whether or not the dialog was confirmed, so a cancel still saves the text
            // currently in the box.
            ini.IniWriteValue("Settings", "DestinationPath", recPath.Text);
        }

        private void resetFldrBt_Click(object sender, RoutedEventArgs e)
        {
            recPath.Text = RecordPath;
            ini.IniWriteValue("Settings", "DestinationPath", recPath.Text);
        }

        private void isblur_Checked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Settings", "Blur", "true");  // method to commit it into the ini file
        }

        private void isblur_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Settings", "Blur", "false");
        }

        private void isupdate_Checked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Updates", "UpdatesEnable", "true");  // method to commit it into the ini file
        }

        private void isupdate_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Updates", "UpdatesEnable", "false");
        }

        private void isupdateCh_Checked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Updates", "UpdateOnlyChannel", "true");  // method to commit it into the ini file            
        }

        private void isupdateCh_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Updates", "UpdateOnlyChannel", "false");
        }

        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 (no selection) matches none of the branches and writes nothing.
            if(comboBox2.SelectedIndex == 0)
            {
                ini.IniWriteValue("Updates", "SkipUpdate", "day");
            }
            if (comboBox2.SelectedIndex == 1)
            {
                ini.IniWriteValue("Updates", "SkipUpdate", "month");
            }
            if (comboBox2.SelectedIndex == 2)
            {
                ini.IniWriteValue("Updates", "SkipUpdate", "false");
            }
        }
    }
}
