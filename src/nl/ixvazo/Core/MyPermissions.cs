/*
 * Declares the permission set that AppUtils.CheckPermissions checks and requests through
 * Xamarin.Essentials: storage read and write plus fine and coarse location, each marked as a
 * runtime permission the user must grant.
 */
using Xamarin.Essentials;
using System.Collections.Generic;
using Android.Content;
using IxvaZo;

namespace nl.ixvazo.Core
{
    public class MyPermissions : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            (Android.Manifest.Permission.ReadExternalStorage, true),
            (Android.Manifest.Permission.WriteExternalStorage, true),
            (Android.Manifest.Permission.AccessFineLocation, true),
            (Android.Manifest.Permission.AccessCoarseLocation, true)
        }.ToArray();
    }
}
