namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// One entry of the Settings page's microphone list: the WaveIn device number (-1 for the system
/// default) and the name the dropdown shows.
/// </summary>
public sealed record MicDeviceOption(int DeviceNumber, string DisplayName);
