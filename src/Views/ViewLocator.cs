/*
 * Turns a page view model into its view by rewriting the view model's type name and creating that
 * control; only PageViewModel instances are matched.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views;

public sealed class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null) return null;

        // Example: RenraTor.Desktop.ViewModels.Pages.FooViewModel becomes
        // RenraTor.Desktop.Views.Pages.FooView.
        var name = data.GetType().FullName!
            .Replace(".ViewModels.", ".Views.")
            .Replace("ViewModel", "View");

        // Without an assembly-qualified name, GetType searches only the calling assembly and the
        // core library.
        var type = Type.GetType(name);
        if (type is null) return new TextBlock { Text = "View not found: " + name };

        // The view type needs a public parameterless constructor.
        return (Control)Activator.CreateInstance(type)!;
    }

    public bool Match(object? data) => data is PageViewModel;
}
