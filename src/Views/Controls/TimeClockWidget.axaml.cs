using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenraTor.Desktop.Views.Controls;

public partial class TimeClockWidget : UserControl
{
    public TimeClockWidget()
    {
        // Loads the XAML; its compiled bindings expect a TimeClockWidgetViewModel DataContext.
        InitializeComponent();
    }
}
