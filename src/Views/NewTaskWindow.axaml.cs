/*
 * Shows a modal dialog for creating a portal task or ticket and returns the created task, or null
 * on cancel. The view model's Created and Cancelled events close the window with that result, and
 * setup runs after opening, with errors reported instead of thrown.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class NewTaskWindow : Window
{
    public NewTaskWindow()
    {
        InitializeComponent();
    }

    public NewTaskWindow(NewTaskViewModel vm, bool isTicket) : this()
    {
        DataContext = vm;
        vm.Created += (_, created) => Close(created);
        vm.Cancelled += (_, _) => Close(null);
        Opened += async (_, _) =>
        {
            try { await vm.InitializeAsync(isTicket); }
            catch (Exception ex) { ErrorReporter.Capture("NewTaskInit", ex); }
        };
    }

    public static Task<PortalTask?> ShowAsync(Window? owner, IServiceProvider services, bool isTicket)
    {
        // ActivatorUtilities builds a fresh view model per dialog, resolving its constructor
        // dependencies from services.
        var vm = ActivatorUtilities.CreateInstance<NewTaskViewModel>(services);
        return new NewTaskWindow(vm, isTicket).ShowDialog<PortalTask?>(owner);
    }
}
