using Avalonia.Controls;
using Avalonia.Input;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class LoginView : Window
{
    /// <summary>Parameterless ctor required by Avalonia XAML loader.</summary>
    public LoginView() => InitializeComponent();

    /// <summary>Production ctor takes the injected view model.</summary>
    public LoginView(LoginViewModel vm) : this() => DataContext = vm;
}
