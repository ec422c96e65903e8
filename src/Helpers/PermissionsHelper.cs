/*
 * Wraps the Plugin.Permissions API to check and request runtime permissions. CheckPermissions
 * requests silently when a permission is not granted and uses a static flag so overlapping calls
 * do not open a second request. RequestPermissionAsync and AskForAllRequiredPermissionsAtOnce
 * instead show a confirm dialog when a permission is refused, and that dialog can open the app's
 * settings page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Dialog;
using System.Collections.Generic;

namespace Zalraria.Helpers
{
    /// <summary>
    /// Permissions helper.
    /// </summary>
    public class PermissionsHelper
    {
        /// <summary>
        /// Set while CheckPermissions has a request pending; a concurrent call sees it and returns
        /// false instead of requesting again.
        /// </summary>
        static bool AlreadyRequestingPermissions = false;

        private static readonly List<Permission> RequiredPermissionsList = new List<Permission>()
        {
           Permission.Location,
           Permission.Camera,
           Permission.Storage
        };

        /// <summary>
        /// Checks the permissions.
        /// </summary>
        /// <returns>The permissions.</returns>
        /// <param name="permission">Permission.</param>
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            // Any status other than Granted, such as Unknown, comes here, not only Denied.
            if (status == PermissionStatus.Denied || status != PermissionStatus.Granted)
            {
                if (!AlreadyRequestingPermissions)
                {
                    AlreadyRequestingPermissions = true;

                    Dictionary<Permission, PermissionStatus> results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                    // If the result has no entry for the permission, the method falls through and
                    // returns true.
                    if (results.ContainsKey(permission))
                    {
                        if (results[permission] != PermissionStatus.Granted)
                        {
                            AlreadyRequestingPermissions = false;
                            return false;
                        }
                    }

                    // The flag is reset on the granted path too, so later calls can request again.
                    AlreadyRequestingPermissions = false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether this instance is permission granted the specified permission.
        /// </summary>
        /// <returns><c>true</c> if this instance is permission granted the specified permission; otherwise, <c>false</c>.</returns>
        /// <param name="permission">Permission.</param>
        public static async Task<bool> IsPermissionGranted(Permission permission)
        {
            return await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted;
        }

        /// <summary>
        /// Requests the permission async.
        /// </summary>
        /// <returns>The permission async.</returns>
        /// <param name="permission">Permission.</param>
        public static async Task<bool> RequestPermissionAsync(Permission permission)
        {
            Dictionary<Permission, PermissionStatus> results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

            // As in CheckPermissions, a result with no entry for the permission counts as granted.
            if (results.ContainsKey(permission))
            {
                if (results[permission] != PermissionStatus.Granted)
                {
                    // The enum name, such as Location, is inserted into the message.
                    var confirm = await Locator.Instance.Resolve<IDialogService>().ShowConfirmAsync($"Permiso {permission} requerido para completar tu viaje. Actívalo en Configuración.", "Permisos", "Configuración", "Cancelar");

                    if (confirm)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    // Returns false even if the user opens settings, since any change there is
                    // only seen by a later check.
                    return false;
                }
            }

            return true;
        }

        public static async Task AskForAllRequiredPermissionsAtOnce()
        {
            List<Permission> permissionsNotGranted = new List<Permission>();

            // Only permissions not yet granted are collected, so the system prompt covers just
            // those.
            foreach (Permission permission in RequiredPermissionsList)
            {
                bool alreadyGranted = await IsPermissionGranted(permission);

                if (!alreadyGranted)
                {
                    permissionsNotGranted.Add(permission);
                }
            }

            Dictionary<Permission, PermissionStatus> results = await CrossPermissions.Current.RequestPermissionsAsync(permissionsNotGranted.ToArray());

            foreach (Permission permission in permissionsNotGranted)
            {
                if (results.ContainsKey(permission))
                {
                    if (results[permission] != PermissionStatus.Granted)
                    {
                        var confirm = await Locator.Instance.Resolve<IDialogService>().ShowConfirmAsync($"Permiso {permission} es requerido para que puedas completar tu viaje. Actívalo en Configuración.", "Permisos", "Configuración", "Cancelar");

                        if (confirm)
                        {
                            CrossPermissions.Current.OpenAppSettings();
                        }

                        // Stops at the first refused permission, so at most one dialog is shown
                        // per call.
                        break;
                    }
                }
            }
        }
    }
}
