using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace SharedUI
{
    public partial class ContactGroupControl : UserControl
    {
        public ContactGroupControl()
        {
            // Loads the paired markup: the share prompt, the email text box and the Select
            // Contacts button.
            InitializeComponent();
        }
    }
}
