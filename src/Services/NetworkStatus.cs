using System.Net.NetworkInformation;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Whether the Portal can be reached. IsAvailable asks the operating system for a network;
/// IsOnline also needs the last Portal call to have got through.
/// </summary>
public static class NetworkStatus
{
    private static bool _portalReachable = true;

    public static bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();

    public static bool IsOnline => IsAvailable && _portalReachable;

    public static event EventHandler? Changed;

    public static void ReportPortalReachable(bool reachable)
    {
        if (_portalReachable == reachable) return;
        _portalReachable = reachable;
        Changed?.Invoke(null, EventArgs.Empty);
    }
}
