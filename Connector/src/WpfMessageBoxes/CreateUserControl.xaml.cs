/*
 * A WPF sign-up control collects a name, email and password, checks them, and hands them to an
 * IUserCreator stored by Initialize. RegisterClick needs the terms box ticked before it checks the
 * fields and calls CreateUser. On success it raises OnCreated and clears the inputs. A separate
 * static BusinessCheck runs a chain of validators over controls the caller passes in and stops at
 * the first failure. Each validator shows an error message, and most move focus to the field at
 * fault.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Utilities;
using System.IO;
using System.Reflection;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for CreateUserControl.xaml
    /// </summary>
    public partial class CreateUserControl : UserControl
    {
        /// <summary>
        /// Set only by Initialize and used by RegisterClick. If it is still null, CreateUser throws
        /// inside the try, and the failure is reported as an error message.
        /// </summary>
        private IUserCreator _dbConnect;

        public event EventHandler OnClose;
        public event EventHandler OnCreated;

        /// <summary>
        /// Password entered by the user
        /// </summary>
        public string Password
        {
            get { return textPassword.Password; }
        }
        /// <summary>
        /// Email entered by the user
        /// </summary>
        public string Email
        {
            get { return textEmail.Text; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public facade, initializing the control
        /// </summary>
        /// <param name="dbConnect"></param>
        public void Initialize(IUserCreator dbConnect)
        {
            _dbConnect = dbConnect;
        }

        /// <summary>
        /// Clears all input fields
        /// </summary>
        internal void NewClick()
        {
            TextBox textBox;
            PasswordBox passwordBox;
            // Only direct children of the root Grid are cleared. Boxes nested inside other panels
            // keep their contents.
            foreach (FrameworkElement element in (this.Content as Grid).Children)
            {
                textBox = element as TextBox;
                if (textBox != null)
                {
                    textBox.Text = String.Empty;
                }
                else
                {
                    passwordBox = element as PasswordBox;
                    if (passwordBox != null)
                    {
                        passwordBox.Password = String.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the user in the database or repository
        /// </summary>
        internal void RegisterClick()
        {
            int userId;

            // IsChecked is a nullable bool, so both unticked and indeterminate states end
            // registration silently, with no message.
            if (checkTerms.IsChecked == false || checkTerms.IsChecked == null)
            {
                return;
            }

            // The value -1 marks failure. It remains if any input condition below fails or if
            // CreateUser throws, and the generic error further down then fires.
            userId = -1;
            if (BusinessCheck() == false)
                return;

            try
            {
                // Short-circuiting means the email is validated only when a password is present.
                // An invalid email shows its own message and then also the generic creation error.
                if (textPassword.Password.Length > 0
                && CheckEmail(textEmail.Text)
                && textName.Text.Length > 0)
                {
                    // The email is passed as both the first and third arguments. All spaces are
                    // stripped from the password, so "blue fox red sun" is stored as
                    // "bluefoxredsun".
                    userId = _dbConnect.CreateUser(textEmail.Text, textPassword.Password.Replace(" ", String.Empty)
                        , textEmail.Text, textName.Text);
                }
            }
            catch (Exception ex)
            {
                Messages.ErrorMessage(ex.Message);
            }

            // After an exception, the user sees the exception text and then this generic message,
            // because userId was never assigned.
            if (userId < 0)
            {
                Messages.ErrorMessage("Error during user creation");
                return;
            }
            // Raised before NewClick clears the fields, so handlers can still read Password and
            // Email.
            if (OnCreated != null)
            {
                OnCreated(this, EventArgs.Empty);
            }
            NewClick();
        }

        /// <summary>
        /// Business validation before registration; always succeeds
        /// </summary>
        /// <returns></returns>
        private bool BusinessCheck()
        {
            return true;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure. Local checks come first,
        /// so the username and email lookups reach the creator only for input that is already well
        /// formed.
        /// </summary>
        public static bool BusinessCheck(Control parentForm, PasswordBox textPassword1, PasswordBox textPassword2, TextBox txt_email, IUserCreator dbConnect, TextBox txt_Username, TextBox txtHint)
        {
            if (CheckPasswords(textPassword1, textPassword2) == false)
                return false;
            if (CheckHint(txtHint) == false)
                return false;
            if (CheckTextBox(textPassword1) == false)
                return false;
            if (CheckTextBoxes(txt_email, txt_Username) == false)
                return false;
            if (CheckEmail(txt_email) == false)
                return false;
            if (CheckUserName(dbConnect, txt_Username) == false)
                return false;
            if (CheckEmailExists(dbConnect, txt_email) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Only an exactly empty password fails; a password of spaces passes here.
        /// </summary>
        private static bool CheckTextBox(PasswordBox text)
        {
            if (text.Password == String.Empty)
            {
                Messages.ErrorMessage("Not all necessary fields were filled.");
                text.Focus();
                return false;
            }
            return true;
        }
        private static bool CheckHint(TextBox txtHint)
        {
            bool success = true;
            // A hint of 200 characters passes, and one of 201 fails.
            if (txtHint.Text.Length > 200)
            {
                Messages.ErrorMessage("Hint shouldn't exceed 200 characters.");
                txtHint.Focus();
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Boxes are checked in argument order, so the first empty one receives focus.
        /// </summary>
        private static bool CheckTextBoxes(params TextBox[] textboxes)
        {
            foreach (TextBox textbox in textboxes)
            {
                if (textbox.Text == String.Empty)
                {
                    Messages.ErrorMessage("Not all necessary fields were filled.");
                    textbox.Focus();
                    return false;
                }
            }
            return true;

        }
        private static bool CheckEmailExists(IUserCreator dbConnect, TextBox textEmail)
        {
            try
            {
                // Any exception from the lookup counts as a failed check after its message is
                // shown.
                if (dbConnect.IsEmailExist(textEmail.Text))
                {
                    Messages.ErrorMessage("The Email is already exist in database.");
                    textEmail.Focus();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Messages.ErrorMessage(ex.Message);
                return false;
            }
            return true;
        }
        private static bool CheckUserName(IUserCreator dbConnect, TextBox textUserName)
        {
            try
            {
                if (dbConnect.IsUsernameExist(textUserName.Text))
                {
                    Messages.ErrorMessage("The Username is duplicated in database.");
                    textUserName.Focus();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Messages.ErrorMessage(ex.Message);
                return false;
            }
            return true;
        }

        private static bool CheckEmail(TextBox textEmail)
        {
            bool correct = CheckEmail(textEmail.Text);
            if (!correct)
            {
                textEmail.Focus();
            }
            return correct;
        }

        private static bool CheckEmail(string textEmail)
        {
            string pattern = @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
            Regex regex = new Regex(pattern);
            if (!regex.IsMatch(textEmail))
            {
                Messages.ErrorMessage("The Email is invalid.");
                return false;
            }
            return true;
        }

        private static bool CheckPasswords(PasswordBox textPassword1, PasswordBox textPassword2)
        {
            bool success = true;

            // On a mismatch both boxes are cleared. The rules below are then skipped through the
            // success flag, although the phrase is still computed.
            if (!textPassword1.Password.Equals(textPassword2.Password))
            {
                Messages.ErrorMessage("The passwords is not equal. Please check.");
                textPassword1.Password = String.Empty;
                textPassword2.Password = String.Empty;
                textPassword1.Focus();
                success = false;
            }
            // A Tag of "Graphical" skips the word-count and length rules, leaving only the
            // equality check.
            if (textPassword1.Tag as string != "Graphical")
            {
                string phrase = textPassword1.Password.Trim();
                int index;
                // Let's remove double spaces surrounded by words
                while ((index = phrase.IndexOf("  ")) >= 0)
                {
                    // Each pass removes one space, so a run of three spaces takes two passes to
                    // become one.
                    phrase = phrase.Remove(index, 1);
                }
                if (success)
                {
                    // The phrase was trimmed and its spaces collapsed, so "one two three four"
                    // splits into 4 parts and passes, while "one two three" fails.
                    if (phrase.Split(' ').Length < 4)
                    {
                        Messages.ErrorMessage("Please use at least 4 words in the phrase.");
                        textPassword1.Focus();
                        success = false;
                    }
                }
                if (success)
                {
                    // Length is measured on the raw password, leading and trailing spaces
                    // included, not on the trimmed phrase.
                    if (textPassword1.Password.Length < 15)
                    {
                        Messages.ErrorMessage("Password should have at least 15 characters");
                        textPassword1.Focus();
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Helper method to close the control (the user control hides)
        /// </summary>
        internal void CloseClick()
        {
            // The control is hidden before OnClose is raised, so handlers see it already hidden.
            Visibility = Visibility.Hidden;
            if (OnClose != null)
            {
                OnClose(this, EventArgs.Empty);
            }
        }

        private void buttonCreate_Click(object sender, RoutedEventArgs e)
        {
            RegisterClick();
        }

        private void Underline_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                string folder = Path.GetDirectoryName(assembly.Location);
                // The file licence.rtf is looked for next to the entry assembly and opened through
                // the shell's default handler. Any failure, such as a missing file, is ignored
                // without a message.
                System.Diagnostics.Process.Start(Path.Combine(folder, "licence.rtf"));
            }
            catch
            {

            }
        }

    }
}
