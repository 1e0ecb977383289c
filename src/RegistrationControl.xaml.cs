/*
 * Lets the user enter a serial number and checks it with the licence service without blocking the
 * window. A click checks that the text is not blank, disables the button and starts the
 * asynchronous call. The completion handler enables the button again, then shows the error or the
 * refusal, or saves the trimmed number to the settings and collapses the control.
 */
using System.Windows;
using System.Windows.Controls;
using ActionRunner.Properties;
using ActionRunner.ProductRegistration;

namespace ActionRunner
{
    /// <summary>
    /// Interaction logic for RegistrationControl.xaml. The control hides itself once the licence
    /// server accepts the serial number; Window1 then sets the application up.
    /// </summary>
    public partial class RegistrationControl : UserControl
    {
        public RegistrationControl()
        {
            InitializeComponent();
        }

        private void Button_Register_Click(object sender, RoutedEventArgs e)
        {
            if (SerialNumber.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Please enter your serial number.", "Registration");
                return;
            }
            // The button stays disabled until the reply arrives, so a second click cannot start
            // another request in the meantime.
            Button_Register.IsEnabled = false;
            RegistrationMessage.Text = string.Empty;
            var registrationService = new RegistrationService();
            // The completion event is posted through the synchronization context that is current
            // at the async call, so the handler runs on the UI thread and may set controls
            // directly.
            registrationService.RegisterActionRunnerCompleted += RegisterActionRunnerCompleted;
            registrationService.RegisterActionRunnerAsync(SerialNumber.Text.Trim());
        }

        private void RegisterActionRunnerCompleted(object sender, RegisterActionRunnerCompletedEventArgs e)
        {
            Button_Register.IsEnabled = true;
            if (e.Error != null)
            {
                RegistrationMessage.Text = "The registration server could not be reached: " + e.Error.Message;
            }
            else if (!e.Result)
            {
                RegistrationMessage.Text = "This serial number was not accepted.";
            }
            else
            {
                Settings.Default.SerialNumber = SerialNumber.Text.Trim();
                Settings.Default.Save();
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
