// Stands in for Plugin.Permissions and Plugin.Permissions.Abstractions: checks and requests against the
// stand-in permission store (StandIns.PermissionStore).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIns;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Photos, LocationWhenInUse, Microphone, Storage }

    public enum PermissionStatus { Unknown, Denied, Granted }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;
        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }
    public class PhotosPermission : BasePermission { public PhotosPermission() : base(Permission.Photos) { } }
    public class LocationWhenInUsePermission : BasePermission { public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { } }
    public class MicrophonePermission : BasePermission { public MicrophonePermission() : base(Permission.Microphone) { } }
    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            => Task.FromResult(PermissionStore.Read(permission.ToString(), PermissionStatus.Unknown));

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => CheckPermissionStatusAsync(new T().Permission);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                // No system dialog appears, unlike in the plugin. Each permission goes to
                // PermissionStore.Request in turn, and the result holds whatever the store then
                // reads, with Unknown as the fallback.
                PermissionStore.Request(permission.ToString());
                result[permission] = PermissionStore.Read(permission.ToString(), PermissionStatus.Unknown);
            }
            return Task.FromResult(result);
        }
    }
}
