// Stand-in for the Android runtime-permissions plugin: a device that asks once for each permission and grants it when requested.
using System.Collections.Generic;

public static class AndroidRuntimePermissions
{
    public enum Permission { Denied, Granted, ShouldAsk }

    private static readonly HashSet<string> granted = new HashSet<string>();

    public static Permission CheckPermission(string permission)
    {
        return granted.Contains(permission) ? Permission.Granted : Permission.ShouldAsk;
    }

    public static Permission RequestPermission(string permission)
    {
        granted.Add(permission);
        return Permission.Granted;
    }
}
