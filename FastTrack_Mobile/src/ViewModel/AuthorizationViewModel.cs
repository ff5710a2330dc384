/*
 * Checks five runtime permissions (camera, photos, location while in use, microphone and storage)
 * and requests only the ones not yet granted, all in one batch. It then merges the request results
 * into the earlier check results and shows a warning if any permission is still not granted. App
 * startup continues in every case, so the user is not blocked by a refusal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FastTrack_Mobile.Subviews;
using FastTrack_Mobile.ViewModel.Base;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using CalneZa;
using CalneZa.Model;

namespace FastTrack_Mobile.ViewModel
{
    public class AuthorizationViewModel : DSNavigationViewModel
    {
        public System.Windows.Input.ICommand AuthorizeCommand { get; set; }

        public AuthorizationViewModel() 
        {
            AuthorizeCommand = new DSAsyncCommand(Authorize);
        }

        private async Task Authorize()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var galleryStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
            var micStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            // Collects only the non-granted permissions, so permissions that are already granted
            // are not asked for again.
            List<Permission> check = new List<Permission>();
            if (cameraStatus != PermissionStatus.Granted)
                check.Add(Permission.Camera);

            if (galleryStatus != PermissionStatus.Granted)
                check.Add(Permission.Photos);

            if (micStatus != PermissionStatus.Granted)
                check.Add(Permission.Microphone);

            if (locationStatus != PermissionStatus.Granted)
                check.Add(Permission.LocationWhenInUse);

            if (storageStatus != PermissionStatus.Granted)
                check.Add(Permission.Storage);

            // The result dictionary need not contain permissions that were not requested, so each
            // status is overwritten only when its key is present. For example, if the camera was
            // already granted, Camera is not in the request, not in the result, and keeps its
            // Granted value from the check.
            var result = await CrossPermissions.Current.RequestPermissionsAsync(check.ToArray());
            if (result.ContainsKey(Permission.Camera))
                cameraStatus = result[Permission.Camera];
            if (result.ContainsKey(Permission.Photos))
                galleryStatus = result[Permission.Photos];
            if (result.ContainsKey(Permission.LocationWhenInUse))
                locationStatus = result[Permission.LocationWhenInUse];
            if (result.ContainsKey(Permission.Microphone))
                micStatus = result[Permission.Microphone];
            if (result.ContainsKey(Permission.Storage))
                storageStatus = result[Permission.Storage];

            // A single permission that is still not granted is enough to show the warning; it is
            // informational only and does not stop the method.
            if(cameraStatus != PermissionStatus.Granted ||
                galleryStatus != PermissionStatus.Granted ||
                locationStatus != PermissionStatus.Granted ||
                micStatus != PermissionStatus.Granted ||
                storageStatus != PermissionStatus.Granted)
                UserDialogs.Instance.Alert("Ohne Zugriff auf Kamera, Mikrofon und Location stehen einige Funktionen möglicherweise nicht zur Verfügung. Ggf. müssen die Berechtigungen in den Einstellungen des Gerätes freigeschaltet werden. ", "Es liegen nicht alle Berechtigungen vor", "Weiter");

            // Reached whether or not the warning was shown, so startup proceeds with whatever
            // permissions were granted.
            await (Xamarin.Forms.Application.Current as App).AppStartup();
        }
    }
}
