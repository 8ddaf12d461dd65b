using System.Windows;
using WPFMessageBox;

namespace System
{
    /// <summary>
    /// Message boxes of the program; call them on the UI thread.
    /// </summary>
    public static class Messages
    {
        public static void ErrorMessage(string text)
        {
            ErrorMessage(text, "Error");
        }

        public static void ErrorMessage(string text, string title)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void InfoMessage(string text)
        {
            MessageBox.Show(text, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Asks for a text in a modal prompt, then gives the callback the answer.
        /// </summary>
        public static void TextInputMessage(string prompt, string defaultText, EventHandler<TextInputEventArgs> callback)
        {
            var window = new TextInputWindow { Owner = Application.Current.MainWindow };
            window.textPrompt.Text = prompt;
            window.textInput.Text = defaultText;
            var result = window.ShowDialog();
            callback(window, new TextInputEventArgs { DialogResult = result, PromptResult = window.textInput.Text });
        }
    }
}
