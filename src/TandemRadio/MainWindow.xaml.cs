using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using TandemRadio.Control;

namespace TandemRadio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The same Settings.ini that SettingsWnd writes.
        /// </summary>
        private Ini.IniFile ini = new Ini.IniFile(Environment.CurrentDirectory + "\\Settings.ini");
        private DispatcherTimer progressTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The engine is first touched here: its Initialize needs the main window's handle.
            DataContext = BassEngine.Instance;
            SetRecordFile();
            progressTimer.Interval = TimeSpan.FromMilliseconds(500);
            progressTimer.Tick += progressTimer_Tick;
            progressTimer.Start();
        }

        /// <summary>
        /// Points the record file at the destination folder of the settings, when it exists.
        /// </summary>
        private void SetRecordFile()
        {
            string folder = ini.IniReadValue("Settings", "DestinationPath");
            if (Directory.Exists(folder))
            {
                BassEngine.Instance.RecordFileName = Path.Combine(folder, Path.GetFileName(BassEngine.Instance.RecordFileName));
            }
        }

        private void progressTimer_Tick(object sender, EventArgs e)
        {
            // progress is NaN or Infinity while the stream's end position is 0; a ProgressBar
            // refuses both.
            float progress = BassEngine.Instance.progress;
            if (!float.IsNaN(progress) && !float.IsInfinity(progress))
            {
                progressBar.Value = progress;
            }
        }

        private void openBt_Click(object sender, RoutedEventArgs e)
        {
            if (BassEngine.Instance.OpenURL(urlBox.Text))
            {
                BassEngine.Instance.Play();
            }
            else
            {
                WPFTaskDialog dialog = new WPFTaskDialog("TandemRadio", "The stream could not be opened.", urlBox.Text, WPFTaskDialog.Icons.SecurityError);
                dialog.Owner = this;
                dialog.ShowDialog();
            }
        }

        private void playBt_Click(object sender, RoutedEventArgs e)
        {
            BassEngine.Instance.Play();
        }

        private void pauseBt_Click(object sender, RoutedEventArgs e)
        {
            BassEngine.Instance.Pause();
        }

        private void stopBt_Click(object sender, RoutedEventArgs e)
        {
            BassEngine.Instance.Stop();
        }

        private void recBt_Checked(object sender, RoutedEventArgs e)
        {
            BassEngine.Instance.Rec(true);
        }

        private void recBt_Unchecked(object sender, RoutedEventArgs e)
        {
            BassEngine.Instance.Rec(false);
        }

        private void settingsBt_Click(object sender, RoutedEventArgs e)
        {
            SettingsWnd settings = new SettingsWnd();
            settings.Owner = this;
            // OK raises SettingEvent, which may have changed the destination folder.
            settings.SettingEvent += SetRecordFile;
            settings.ShowDialog();
        }
    }
}
