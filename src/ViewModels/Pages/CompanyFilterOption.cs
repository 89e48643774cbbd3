namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>One entry of the customer filter; <see cref="CompanyId"/> 0 = every customer.</summary>
public sealed record CompanyFilterOption(int CompanyId, string Label);
