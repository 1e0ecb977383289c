/*
 * Shows the stored user settings in check boxes and radio buttons and writes them back when the
 * user saves. Loading copies settings into controls, and the save button reverses the mapping and
 * persists. NamingConvention values 2 to 4 map to Naming2 to Naming4; any other value maps to
 * Naming1.
 */
using System.Windows;
using System.Windows.Controls;

namespace ActionRunner
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public Options()
        {
            InitializeComponent();

        }

        private Window1 owner;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AllowImageResize.IsChecked = Properties.Settings.Default.AllowImageResize;
            Checkbox_DirectoriesOption.IsChecked = Properties.Settings.Default.DirectoryConvention;

            // A stored value such as 0 or 7 falls through to Naming1, and saving would then store
            // 1.
            if (Properties.Settings.Default.NamingConvention == 4)
            {
                Naming4.IsChecked = true;
            }
            else if (Properties.Settings.Default.NamingConvention == 3)
            {
                Naming3.IsChecked = true;
            }
            else if (Properties.Settings.Default.NamingConvention == 2)
            {
                Naming2.IsChecked = true;
            }
            else
            {
                Naming1.IsChecked = true;
            }


            owner = (Window1)Owner;
        }

        private void SaveOptionsButton_Click(object sender, RoutedEventArgs e)
        {

            // An indeterminate (null) check box leaves the stored setting as it was.
            if (AllowImageResize.IsChecked != null)
                Properties.Settings.Default.AllowImageResize = (bool)AllowImageResize.IsChecked;

            if (Checkbox_DirectoriesOption.IsChecked != null)
                Properties.Settings.Default.DirectoryConvention = (bool)Checkbox_DirectoriesOption.IsChecked;


            // If none of Naming2 to Naming4 is checked, the setting becomes 1.
            if (Naming4.IsChecked == true)
            {
                Properties.Settings.Default.NamingConvention = 4;
            }
            else if (Naming3.IsChecked == true)
            {
                Properties.Settings.Default.NamingConvention = 3;
            }
            else if (Naming2.IsChecked == true)
            {
                Properties.Settings.Default.NamingConvention = 2;
            }
            else
            {
                Properties.Settings.Default.NamingConvention = 1;
            }


            // Without Save the new values would last only for this run. Closing the window without
            // this button discards changes.
            Properties.Settings.Default.Save();
            this.Close();


        }

    }
}
