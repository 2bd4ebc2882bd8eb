// Stand-ins for the Android-side plug-ins: Plugin.Permissions (every permission the app asks
// for is granted), Plugin.CurrentActivity (the activity last resumed) and the SignaturePad
// control (a pad that takes strokes and draws them into an image).
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantedPermissions();

        private class GrantedPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new LastResumed();

        private class LastResumed : ICurrentActivity
        {
            public Android.App.Activity Activity => AndroidStub.Screen.Activity;
        }
    }
}

namespace Xamarin.Controls
{
    public class SignaturePadView : Android.Widget.LinearLayout
    {
        public SignaturePadView(Context context) : base(context) { }
        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SignaturePadView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
    }
}
