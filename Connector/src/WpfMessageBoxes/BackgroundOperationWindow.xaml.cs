using System;
using System.Threading;
using System.Windows;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for BackgroundOperationWindow.xaml
    /// </summary>
    public partial class BackgroundOperationWindow : Window
    {
        public BackgroundOperationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs action on a background thread while a modal window over owner shows the text and a
        /// spinner, and returns when action has ended. With a stopHandler the window has a Stop
        /// button that calls it. An exception in action is shown as an error.
        /// </summary>
        public static void Start(Window owner, string text, Action action, RoutedEventHandler stopHandler = null)
        {
            var window = new BackgroundOperationWindow { Owner = owner };
            window.textOperation.Text = text;
            if (stopHandler != null)
            {
                window.buttonStop.Click += stopHandler;
                window.buttonStop.Visibility = Visibility.Visible;
            }
            window.Loaded += (sender, e) => new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    window.Dispatcher.Invoke(new Action(() => Messages.ErrorMessage(ex.Message)));
                }
                window.Dispatcher.BeginInvoke(new Action(window.Close));
            }).Start();
            window.ShowDialog();
        }
    }
}
