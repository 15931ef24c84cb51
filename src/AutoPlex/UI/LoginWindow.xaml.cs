/*
 * Runs the login window. On load it fills localized text, restores a saved account when the config
 * says to, and, if the command line holds --AUTOLOGIN followed by an id and a password, fills
 * those in and starts the login at once. The login handler checks that both fields are filled,
 * disables the button during the asynchronous AppClient call, and on success stores the
 * credentials and the save flag in AppConfig, opens MainWindow and closes itself. Failure codes
 * map to localization keys that are shown in a message box.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using AutoPlex.Config;
using F4U.Common;
using PelraVik;

namespace AutoPlex.UI
{
    /// <summary>
    /// LoginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetUIText();
            InitializeLoginData();

            // Command-line values overwrite any saved account loaded just above.
            if (false == TryGetCommantLine(out string id, out string password))
            {
                return;
            }

            UserIdTextBox.Text = id;
            PasswordTextBox.Password = password;

            // The handler is async void, so Window_Loaded returns before the login finishes.
            LoginButton_Click(this, new RoutedEventArgs());
        }
        private void SetUIText()
        {
            TitleBar.Text = Localization.Translate("Setting_Title");
            TitleBar.Text += "\t";
            // The assembly file version follows the title after a tab.
            TitleBar.Text += AssemblyInfoEx.GetCurrentAssemblyFileVersion(Assembly.GetExecutingAssembly());

            LoginButton.Content = Localization.Translate("Login");
            SaveCheckBox.Content = Localization.Translate("Remember_Account");
        }
        private static bool TryGetCommantLine(out string id, out string password)
        {
            id = password = "";

            string[] args = Environment.GetCommandLineArgs();
            // The search starts at index 1, which skips the executable path, and matches the flag
            // exactly and case-sensitively. For args [exe, --AUTOLOGIN, bob, pw] the flag is at
            // index 1, and 1+2=3 is below the length of 4, so it succeeds. For [exe, --AUTOLOGIN,
            // bob], 3 is not below 3, so it fails.
            int cmdIndex = Array.FindIndex(args, 1, (arg) => arg == "--AUTOLOGIN");
            if (cmdIndex < 0 || cmdIndex + 2 >= args.Length)
            {
                return false;
            }

            id = args[cmdIndex + 1];
            password = args[cmdIndex + 2];

            return true;
        }
        private void InitializeLoginData()
        {
            // A null config or account leaves both fields empty and the box unchecked.
            AppAccount? appAccount = AppConfig.Instance?.AppAccount;
            if (appAccount?.InfoSave == true)
            {
                UserIdTextBox.Text = appAccount?.Id ?? "";
                PasswordTextBox.Password = appAccount?.Password ?? "";
            }

            SaveCheckBox.IsChecked = appAccount?.InfoSave == true;
        }

        private bool ValidateInput()
        {
            // Only exactly empty text fails, so whitespace passes. Focus moves to the first empty
            // field.
            if (UserIdTextBox.Text == string.Empty)
            {
                UserIdTextBox.Focus();
                return false;
            }

            if (PasswordTextBox.Password == string.Empty)
            {
                PasswordTextBox.Focus();
                return false;
            }

            return true;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the user move the window by dragging this element with the left button.
                DragMove();
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }

            // Disabling the button stops a second login from starting while one is in flight. It
            // is re-enabled after the await, whatever the result.
            LoginButton.IsEnabled = false;

            AppErrorCode loginResult = await PelraVik.AppClient.Instance.LoginAsync(UserIdTextBox.Text, PasswordTextBox.Password, false);

            LoginButton.IsEnabled = true;

            if (loginResult == AppErrorCode.Success)
            {
                AppAccount? appAccount = AppConfig.Instance?.AppAccount;
                // The id and password are stored even when the box is unchecked; InfoSave only
                // decides whether InitializeLoginData restores them on the next start.
                appAccount.Id = UserIdTextBox.Text;
                appAccount.Password = PasswordTextBox.Password;
                appAccount.InfoSave = SaveCheckBox.IsChecked.GetValueOrDefault();
                AppConfig.Instance?.Save("");

                // The main window is shown before this window closes.
                MainWindow mainWindow = new();
                mainWindow.Show();


                Close();
            }
            else
            {
                string mainMessage = "";
                // Codes are grouped by message: an invalid or unknown id gets the id message, and
                // a wrong password or a blocked user both get the password message. Any code not
                // listed falls to the disconnected message.
                switch (loginResult)
                {
                    case AppErrorCode.InvalidUserId:
                    case AppErrorCode.NotExsistsUserId:
                        mainMessage = "LOGIN_NONE_ID";
                        break;
                    case AppErrorCode.InvalidPassword:
                    case AppErrorCode.UserBlocked:
                        mainMessage = "LOGIN_ERROR_PASSWORD";
                        break;
                    case AppErrorCode.LoginDuplicated:
                        mainMessage = "LOGIN_ALRADY_IN_USE";
                        break;
                    case AppErrorCode.NotMatchedMacAddress:
                        mainMessage = "LOGIN_ERROR_INVALID_DEVICE";
                        break;
                    case AppErrorCode.ExpiredUserId:
                        mainMessage = "LOGIN_EXPIRE_ID";
                        break;
                    default:
                        mainMessage = "MSG_SERVER_DISCONNECTED";
                        break;
                }

                // The key is translated only when the message is shown.
                MessageBox.Show(Localization.Translate(mainMessage));
            }
        }
    }
}
