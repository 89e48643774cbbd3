namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// A page of the shell: the navigation list shows its Title and keys it by NavKey. The shell
/// calls OnNavigatedToAsync each time the page is shown.
/// </summary>
public abstract class PageViewModel : ViewModelBase
{
    public abstract string NavKey { get; }
    public abstract string Title { get; }

    public virtual Task OnNavigatedToAsync(CancellationToken ct) => Task.CompletedTask;
}
