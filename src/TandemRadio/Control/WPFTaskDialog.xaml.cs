/*
 * Builds a WPF window styled like a task dialog. Each constructor calls Init, which wires the
 * button handlers and collapses the details text, progress bar and percent label, and then fills
 * in the title, instruction, content and icon. The public fields AutoClose, CancelBt,
 * AutoShowDetails, ShowDetails and HideDetails are read only when their events fire, so they can
 * be set after construction as long as that happens before the dialog is shown. Showing or hiding
 * the details resizes the window by ExpandHeight, which Init captures, plus the progress bar's 15
 * units when that bar is visible. Hyperlinks open through Process.Start, and the percent label
 * follows the progress bar's value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Controls;


namespace TandemRadio.Control
{
    /// <summary>
    /// Lógica de interacción para WPFTaskDialog.xaml
    /// </summary>
    public partial class WPFTaskDialog : Window
    {
        /// <summary>
        /// Chooses the window's title-bar icon in TitleImage; None leaves the current Icon as it
        /// is.
        /// </summary>
        public enum TitleIcons
        {
            None,     // No icon
            Warning,    // Warning icon
            Info,       // Information icon
            Question    // Question icon
        }
        /// <summary>
        /// Chooses the large icon and the banner background in MainImage; the three SecurityShield
        /// variants share one image and differ only in background and text colour.
        /// </summary>
        public enum Icons
        {
            None,                   // No icon
            SecuritySuccess,        // Successfull Security
            SecurityWarning,        // Security warnings
            SecurityError,          // Security Error
            SecurityShield,         // Security Shield
            SecurityShieldBlue,     // Security Shield Blue
            SecurityShieldGray,     // Security Shield Gray
            ShieldQuestion,            // Question Security Gray 
            URLIcon,
        }


        /// <summary>
        /// Designed height of the details text, saved in Init before that height is zeroed; the
        /// details toggle adds this amount to the window height or removes it.
        /// </summary>
        private double ExpandHeight = 0;
        /// <summary>
        /// Initialisation
        /// </summary>
        public void Init()
        {
            // Must run first, because it creates the named elements from the XAML, and every later
            // line in Init and in the constructors uses them.
            InitializeComponent();
            ProgressBar.Visibility = System.Windows.Visibility.Hidden;           // ProgressBar invisible at start
            cancelButton.Visibility = System.Windows.Visibility.Visible;         // Cancel Visible
            cancelButton.Click += close_Click;                                  // Cancel click 
            CustomButton1.Click += CustomButton_Click;                          // Custom button 1 
            CustomButton2.Click += CustomButton_Click;                          // Custom button 2  
            ContentExpandedInfo.Visibility = System.Windows.Visibility.Hidden; // Details in hide

            // Starts the window without the designed details height; at this point
            // ContentExpandedInfo.Height still holds the XAML value.
            Height = Height - ContentExpandedInfo.Height;                       // Set correct height

            // Only the XAML text is seen here; the five-argument constructor runs after Init and
            // shows the button again when it is given details.
            if (ContentExpandedInfo.Text == "")
            { 
                ShowDetailsButton.Visibility = System.Windows.Visibility.Hidden; // Details Button invisible when no details defined
            }

            // ProgressBar was hidden a few lines above, so this branch always runs in Init and
            // removes the bar's rendered height as well.
            if (ProgressBar.Visibility == Visibility.Hidden)
            {   // If no progress does not exist
                Height = Height - ProgressBar.ActualHeight; // Reduce height
            }
            // Must come before the next line zeroes the height; otherwise ExpandHeight would be 0
            // and the details toggle would never grow the window.
            ExpandHeight = ContentExpandedInfo.Height;                      // Set Height
            ProgressBar.Height = 0;                                         // Progress bar hide
            ContentExpandedInfo.Height = 0;                                 // Details hide
            ContentExpandedInfo.Visibility = System.Windows.Visibility.Hidden; // Details hide
            Height = Height - ContentExpandedInfo.ActualHeight;                 // Set correct Height
            CustomButton1.Visibility = System.Windows.Visibility.Hidden;         // Custom Button hide
            CustomButton2.Visibility = System.Windows.Visibility.Hidden;         // Custom Button hide
            percentLabel.Visibility = System.Windows.Visibility.Hidden;         // Percent bar hide
            percentLabel.Height = 0;                                            // Percent bar hide
        }
        public WPFTaskDialog(string title, string instruction)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
        }
        public WPFTaskDialog(string title, string instruction, string content)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
        }
        public WPFTaskDialog(string title, string instruction, string content, Icons headicon)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
            MainImage(headicon);
        }
        public WPFTaskDialog(string title, string instruction, string content, string expandedInfo, Icons headicon)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
            MainImage(headicon);
            // Null and empty details are both skipped, which leaves the button hidden as Init set
            // it.
            if (expandedInfo!=null && expandedInfo != "") {
                ContentExpandedInfo.Text = expandedInfo;
                ShowDetailsButton.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Read by CustomButton_Click; when false, both custom buttons leave the dialog open.
        /// </summary>
        public bool AutoClose           = true;                     // Automatic Close
        /// <summary>
        /// Read by close_Click; when false, the cancel button does nothing.
        /// </summary>
        public bool CancelBt            = true;                     // Cancel Button
        /// <summary>
        /// Read once when the details button loads; true opens the details as if the user had
        /// clicked the button.
        /// </summary>
        public bool AutoShowDetails     = false;                    // Auto Show td
        /// <summary>
        /// Captions written into the toggle's inner TextBlock: ShowDetails at load and on collapse,
        /// HideDetails on expand.
        /// </summary>
        public string ShowDetails       = "Show Details";           // Show details
        public string HideDetails       = "Hide Details";           // Hide details

        /// <summary>
        /// Sets the window Icon from an image packed in the application resources; the uri variable
        /// declared in the Warning case stays in scope for the later cases of the same switch.
        /// </summary>
        public void TitleImage(TitleIcons image)
        {
            switch (image)
            {   // Icon Title
                case TitleIcons.None:                                   // None icon
                    break;
                case TitleIcons.Warning:                                // Warning icon
                    var uri = new Uri("pack://application:,,,/Control/TaskDialogImages/warnMIcon.png"); // Url Image
                    this.Icon = BitmapFrame.Create(uri);                  // Bitmap Image
                    break;
                case TitleIcons.Info:                                   // Info icon
                    uri = new Uri("pack://application:,,,/Control/TaskDialogImages/infoMIcon.png");   // Url Image
                    this.Icon = BitmapFrame.Create(uri);                  // Bitmap Image
                    break;
                case TitleIcons.Question:                               // Question icon
                    uri = new Uri("pack://application:,,,/Control/TaskDialogImages/questionMIcon.png");   // Url Image
                    this.Icon = BitmapFrame.Create(uri);                  // Bitmap Image
                    break;
            }
        }


        /// <summary>
        /// Loads the large icon between BeginInit and EndInit, because a BitmapImage only takes
        /// UriSource during that window, and recolours the banner from named brush resources;
        /// FindResource throws if a key is missing, and the cast requires a LinearGradientBrush.
        /// </summary>
        public void MainImage(Icons image)
        {
            // Icons TaskDialog
            BitmapImage bi;
            switch (image)
            {   // Icon
                // None changes only the instruction colour and leaves MainIcon and the banner
                // background as they were.
                case Icons.None:
                    MainInstruction.Foreground = Brushes.MediumBlue;
                    break;
                case Icons.SecuritySuccess:             // Successfull Security
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/okIcon.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("OKBg");
                    break;
                case Icons.SecurityWarning:             // Security Warning
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/warningIcon.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("WarningBg");
                    MainInstruction.Foreground = Brushes.Black;
                    break;
                case Icons.SecurityError:               // Security Error
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/errorIcon.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("ErrorBg");
                    break;
                case Icons.SecurityShield:              // Shield Security
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = Brushes.White;
                    MainInstruction.Foreground = Brushes.MediumBlue;
                    break;
                case Icons.SecurityShieldBlue:          // Shield Blue Security
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("BlueBg");
                    break;
                case Icons.SecurityShieldGray:          // Shield Gray Security
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("GrayBg");

                    break;
                case Icons.ShieldQuestion:              // Shield Question
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/questionIcon.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("BlueBg");
                    break;
                case Icons.URLIcon:         // Security URL
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/URLAdd32.png", UriKind.Absolute);
                    bi.EndInit();
                    MainIcon.Source = bi;
                    stackPanel1.Background = (LinearGradientBrush)FindResource("GrayBg");
                    break;
            }
        }

        //
        // Events
        //
        public void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            // Both custom buttons share this handler, so either one closes the dialog in the same
            // way.
            if (AutoClose)
            {
                // Custom button
                this.Close();
            }

        }
        public void close_Click(object sender, RoutedEventArgs e)
        {
            if (CancelBt)
            {   // If cancel set
                this.Close();
            }
        }



        /// <summary>
        /// Grows or shrinks the window to match the toggle state, then swaps the caption on the
        /// button's own TextBlock.
        /// </summary>
        private void ShowDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // Show Details Button
            var btn = sender as ToggleButton;                                 // Details button
            // The caption is the first TextBlock in the button's visual tree, so the button
            // template must already be applied when this runs.
            var textBlock = FindVisualChild<TextBlock>(btn);                     // Text block from Show Details
            if (ShowDetailsButton.IsChecked == true)                              // If details set

            {
                // Show info
                ContentExpandedInfo.Height = ExpandHeight;                        // Set expanded details height
                ContentExpandedInfo.Visibility = System.Windows.Visibility.Visible; // Set expanded details visible
                // For example, with ActualHeight 200 and ExpandHeight 100, the window becomes 300.
                this.Height = ActualHeight + ExpandHeight;                      // Increment heigth
                if (ProgressBar.Visibility == Visibility.Visible)
                {   // If progress bar visible
                    ProgressBar.Height = 15;                                    // Show progress bar
                    percentLabel.Visibility = System.Windows.Visibility.Visible; // Show percent label
                    percentLabel.Height = 15;                                   // Show progress bar
                    // Recomputed from ActualHeight, so it replaces the value set above instead of
                    // adding to it: 200 + 100 + 15 gives 315.
                    this.Height = ActualHeight + ExpandHeight + ProgressBar.Height;
                }
                // Replace text
                textBlock.Text = HideDetails; // Change text


            }
            else
            {
                // ActualHeight of the details is not updated until the next layout pass, so the
                // subtractions below still remove the height the details had while expanded.
                ContentExpandedInfo.Height = 0;                         // Collapse expanded details
                ContentExpandedInfo.Visibility = System.Windows.Visibility.Hidden; // Set expanded hidden
                if (ProgressBar.Visibility == Visibility.Visible)
                {   // If progress bar visible
                    // ProgressBar.Height is subtracted before it is set to 0 below; doing these
                    // steps in the other order would leave the bar's 15 units in the window
                    // height.
                    this.Height = ActualHeight - ContentExpandedInfo.ActualHeight - ProgressBar.Height; // Detail minimized
                    percentLabel.Visibility = System.Windows.Visibility.Hidden; // Set progress bar hidden
                    ProgressBar.Height = 0;                                 // Set progress bar minimized
                    percentLabel.Height = 0;                                // Set progress bar hidden
                }
                else
                {
                    this.Height = ActualHeight - ContentExpandedInfo.ActualHeight; // Set correct Height
                }
                textBlock.Text = ShowDetails;                               // Change text
            }
        }
        /// <summary>
        /// Depth-first search over the visual tree that returns the first descendant of type
        /// childItem, checking each child before that child's own children.
        /// </summary>
        private static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            // Find Visual Child
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            // No match in this subtree, so the caller moves on to the next sibling; if nothing
            // matches anywhere, the top-level call returns null.
            return null;
        }

        /// <summary>
        /// Runs once the toggle's template exists, so its TextBlock can be found and given the
        /// ShowDetails caption.
        /// </summary>
        private void ShowDetailsButton_Loaded(object sender, RoutedEventArgs e)
        {   // Initialisation of Show Details button
            var btn = sender as ToggleButton;                                     // Button
            var textBlock = FindVisualChild<TextBlock>(btn);                        // Find visual child
            textBlock.Text = ShowDetails;                                           // Initial text to show message
            if (AutoShowDetails == true)
            {
                ShowDetailsButton.IsChecked = true;
                // Setting IsChecked does not raise Click, so the handler is called directly to
                // resize the window and set the HideDetails caption.
                ShowDetailsButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Passes the link's URI text to Process.Start.
        /// </summary>
        private void MoreLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // More URL
            Process.Start(e.Uri.ToString());
        }

        private void ContentLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {   // Content URL
            Process.Start(e.Uri.ToString());
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {   // Progress Changed
            // The cast truncates, so a value of 42.7 shows as 42%.
            percentLabel.Content = (int)ProgressBar.Value + "%";
        }
    }
}
