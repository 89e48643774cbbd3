/*
 * Settings page user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class SettingsPageView : UserControl
    {
        public SettingsPageView()
        {
            // Builds the controls declared in the paired AXAML markup.
            InitializeComponent();
        }
    }
}
