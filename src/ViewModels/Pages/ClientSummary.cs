namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>Immutable display record for a client preview.</summary>
public sealed record ClientSummary(string Company, int ProjectCount, int OpenTaskCount);
