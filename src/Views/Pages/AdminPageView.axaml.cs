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

        /// <summary>The page has no .axaml: its layout is built in code (AdminPageView.axaml.g.cs).</summary>
        private void InitializeComponent() => BuildLayout(App.Services!, this);
    }
}
