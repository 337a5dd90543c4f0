using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TALRORO.DriveMapping.Control;

public class PasswordBox:TextBox
{
    
    public PasswordBox()
    {
        PasswordChar = '*';

        // Also fires when Password is set in code.
        TextChanged += (_, _) => PasswordChanged?.Invoke(this, new RoutedEventArgs());
    }

    protected override Type StyleKeyOverride => typeof(TextBox);

    // Event to notify the view about password changes
    public event EventHandler<RoutedEventArgs> PasswordChanged;

    // Property to access the password as a string
    public string Password
    {
        // Never null: an empty box yields an empty string.
        get => Text ?? string.Empty;
        set => Text = value;
    }
}
