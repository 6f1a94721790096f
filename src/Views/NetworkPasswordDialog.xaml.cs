using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for NetworkPasswordDialog.xaml
    /// </summary>
    public sealed partial class TextInputDialog
    {
        /// <summary>
        /// Stays empty until OK is clicked, so closing the dialog any other way returns an empty
        /// string.
        /// </summary>
        private string _password;

        /// <summary>
        /// Constructor for the text input dialog
        /// </summary>
        public TextInputDialog()
        {
            InitializeComponent();
            // The last remembered value is only shown in the box. It is not returned unless OK is
            // clicked.
            InputBox.Text = PromptSettings.GetLastValue();
            InputBox.Focus();
            SetEnteredValue(string.Empty);
        }

        /// <summary>
        /// Get the value entered by the user
        /// </summary>
        /// <returns></returns>
        public string GetEnteredValue()
        {
            return _password;
        }

        /// <summary>
        /// Sets the entered value to the parameter passed in
        /// </summary>
        /// <param name="password"></param>
        public void SetEnteredValue(string password)
        {
            _password = password;
        }

        /// <summary>
        /// Event handler for the button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPwd_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is both the result and the value remembered for next time.
            SetEnteredValue(InputBox.Text.Trim());
            PromptSettings.SetLastValue(GetEnteredValue());

            DialogResult = true;
        }
    }
}
