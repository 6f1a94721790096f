using System;
using System.Windows;

namespace Permissions.Views;

public sealed partial class CredentialsDialog
{
    private string _username = string.Empty;
    private string _password = string.Empty;
    
    public CredentialsDialog()
    {
        InitializeComponent();
    }

    public string GetUserName()
    {
        return _username;
    }

    public void SetUserName(string value)
    {
        _username = value;
    }

    public string GetPassword()
    {
        return _password;
    }

    public void SetPassword(string value)
    {
        _password = value;
    }

    private void CredentialsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        UserNameTextBox.Text = !string.IsNullOrEmpty(Environment.UserDomainName)
            ? Environment.UserDomainName + "\\" + Environment.UserName
            : Environment.UserName;
        // Focus goes to the password box because the username is already filled in.
        PasswordBox.Focus();
    }
        
    private void ButtonSave_Click(object sender, RoutedEventArgs e)
    {
        // Values are stored before validation, so a failed attempt still leaves them readable
        // through the getters.
        SetUserName(UserNameTextBox.Text.Trim());

        SetPassword(PasswordBox.Password.Trim());

        var password2 = ConfirmPasswordBox.Password.Trim();
        switch (string.IsNullOrEmpty(GetUserName()))
        {
            case true:
                Dialogs2.ShowError("You must enter a username.", this);
                return;
        }

        switch (string.IsNullOrEmpty(GetPassword()))
        {
            case true:
                Dialogs2.ShowError("You must enter a password.", this);
                return;
        }

        switch (GetPassword() == password2)
        {
            case false:
                Dialogs2.ShowError("The specified passwords do not match.", this);
                return;
        }
        DialogResult = true;
    }
        
        
}
