// Stand-ins for the Android-side plug-ins: Plugin.Permissions (every permission the app asks
// for is granted), Plugin.CurrentActivity (the activity last resumed) and the SignaturePad
// control (a pad that takes strokes and draws them into an image).
using System.Collections.Generic;
using System.Linq;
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
            /// <summary>
            /// Every check and every request answers Granted at once, with no prompt. The real
            /// plug-in asks Android and can answer Denied.
            /// </summary>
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
    /// <summary>A pad that keeps the strokes drawn on it and draws them into an image.</summary>
    public class SignaturePadView : Android.Widget.LinearLayout
    {
        private readonly List<System.Drawing.PointF[]> _strokes = new List<System.Drawing.PointF[]>();

        public SignaturePadView(Context context) : base(context) { }
        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SignaturePadView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        public System.Drawing.PointF[][] Strokes => _strokes.ToArray();

        /// <summary>A stroke of the finger across the pad.</summary>
        public void AddStroke(System.Drawing.PointF[] stroke)
        {
            if (!OnFilterTouchEventForSecurity(null) || OnTouchEvent(null)) return;
            _strokes.Add(stroke);
        }

        public void LoadStrokes(System.Drawing.PointF[][] strokes)
        {
            _strokes.Clear();
            _strokes.AddRange(strokes);
        }

        /// <summary>The strokes drawn in black on white, scaled into the size asked.</summary>
        public Android.Graphics.Bitmap GetImage(System.Drawing.Size size)
        {
            var image = new Android.Graphics.Bitmap(size.Width, size.Height);
            for (var i = 0; i < image.Pixels.Length; i++) image.Pixels[i] = -1;
            var all = _strokes.SelectMany(s => s).ToList();
            if (all.Count == 0) return image;
            float maxX = System.Math.Max(1, all.Max(p => p.X)), maxY = System.Math.Max(1, all.Max(p => p.Y));
            foreach (var stroke in _strokes)
                for (var i = 1; i < stroke.Length; i++)
                    for (var t = 0f; t <= 1f; t += 0.01f)
                    {
                        var x = (int)((stroke[i - 1].X + (stroke[i].X - stroke[i - 1].X) * t) * (size.Width - 1) / maxX);
                        var y = (int)((stroke[i - 1].Y + (stroke[i].Y - stroke[i - 1].Y) * t) * (size.Height - 1) / maxY);
                        image.Pixels[y * size.Width + x] = unchecked((int)0xFF000000);
                    }
            return image;
        }
    }
}
