// Stand-in for MAUI's permission service as iOS answers it: the network state needs no permission
// there, so it is granted. MAUI's net10.0 build has no permission service (it throws).
namespace Microsoft.Maui.ApplicationModel;

public static class Permissions
{
    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : new()
    {
        return Task.FromResult(PermissionStatus.Granted);
    }

    public static bool ShouldShowRationale<TPermission>() where TPermission : new()
    {
        return false;
    }

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : new()
    {
        return CheckStatusAsync<TPermission>();
    }

    public class NetworkState
    {
    }
}
