namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>One notebook in the AI Studio notebook multi-select.</summary>
public sealed class NotebookSelection
{
    public bool Selected { get; set; }

    public Guid BookId { get; set; }
}
