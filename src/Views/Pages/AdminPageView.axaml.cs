using Avalonia.Controls;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class AdminPageView : UserControl
    {
        public AdminPageView()
        {
            // Loads the page's markup; named controls stay unset until it runs.
            InitializeComponent();
        }
    }
}
