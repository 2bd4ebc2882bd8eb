// Stand-in for Android.Views, Android.Widget and Android.Util of Mono.Android: a tree of plain
// widgets with ids, text and click handlers, built from the app's layout files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidStub;

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string name);
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private readonly List<View> _children = new List<View>();

        public View(Context context) : this(context, null) { }

        public View(Context context, IAttributeSet attrs)
        {
            Context = context;
            Attributes = attrs;
            Id = -1;
        }

        public Context Context { get; }
        public IAttributeSet Attributes { get; }
        public int Id { get; set; }
        public string IdName { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public bool Enabled { get; set; } = true;
        public View Parent { get; private set; }
        public IReadOnlyList<View> Children => _children;
        public bool DrawingCacheEnabled { get; set; }
        public View RootView => Parent == null ? this : Parent.RootView;

        public event EventHandler Click;

        public virtual void PerformClick()
        {
            // A disabled view ignores the click here; Android's performClick calls the listener
            // whatever the enabled state.
            if (Enabled) Click?.Invoke(this, EventArgs.Empty);
        }

        public void AddView(View child)
        {
            // A child that already has a parent also stays in the old parent's list; Android
            // throws IllegalStateException instead.
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id && this is T self) return self;
            foreach (var c in _children)
            {
                var found = c.FindViewById<T>(id);
                if (found != null) return found;
            }
            return null;
        }

        public IEnumerable<View> Descendants() => _children.SelectMany(c => new[] { c }.Concat(c.Descendants()));

        public virtual bool OnTouchEvent(MotionEvent e) => false;
        /// <summary>
        /// Always true here; Android returns false when the view filters touches while obscured and
        /// the event is flagged as obscured.
        /// </summary>
        public virtual bool OnFilterTouchEventForSecurity(MotionEvent e) => true;

        /// <summary>A blank image the size of a phone screen.</summary>
        public Bitmap GetDrawingCache(bool autoScale)
        {
            // The image does not depend on the view, DrawingCacheEnabled or autoScale; Android
            // draws the view itself into the cache.
            var b = new Bitmap(480, 800);
            for (var i = 0; i < b.Pixels.Length; i++) b.Pixels[i] = -1;
            return b;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Window
    {
        public View DecorView { get; } = new ViewGroup(null);
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int resId);
        bool IsVisible { get; }
        int IconId { get; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IReadOnlyList<IMenuItem> Items { get; }
    }

    public class Menu : IMenu
    {
        internal readonly List<IMenuItem> List = new List<IMenuItem>();
        public IMenuItem FindItem(int id) => List.FirstOrDefault(i => i.ItemId == id);
        public IReadOnlyList<IMenuItem> Items => List;
    }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
        public bool IsVisible { get; set; } = true;
        public int IconId { get; set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int resId) { IconId = resId; return this; }
    }

    /// <summary>Reads Resources/menu/&lt;name&gt;.xml: one item per &lt;item&gt;, with its id, title and icon.</summary>
    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            var doc = AndroidStub.Resources.Load("menu", menuRes);
            // Items of a submenu join the same flat list, and attributes such as visible are not
            // read; Android builds submenus and applies those attributes.
            foreach (var item in doc.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                ((Menu)menu).List.Add(new MenuItem
                {
                    ItemId = AndroidStub.Resources.IdOf(item),
                    TitleFormatted = AndroidStub.Resources.Text(Attr(item, "title")),
                    IconId = Attr(item, "icon") == null ? 0 : AndroidStub.Resources.IdOf("Drawable", Attr(item, "icon").Substring(Attr(item, "icon").IndexOf('/') + 1)),
                });
            }
        }

        private static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
    }

    /// <summary>Builds the widget tree of a layout: one widget per element, with its id and attributes.</summary>
    public class LayoutInflater
    {
        private readonly Context _context;

        public LayoutInflater(Context context)
        {
            _context = context;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot = false)
        {
            var view = Build(AndroidStub.Resources.Load("layout", resource).Root);
            // The inflated view is returned even when it is attached; Android returns root in that
            // case.
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }

        public View Build(XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            var view = AndroidStub.Resources.CreateWidget(element.Name.LocalName, _context, attrs);
            var id = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")?.Value;
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = AndroidStub.Resources.IdOf(element);
            }
            if (view is Android.Widget.TextView tv && attrs.GetAttributeValue("text") != null)
                tv.Text = AndroidStub.Resources.Text(attrs.GetAttributeValue("text"));
            // Only "gone" is read, so visibility="invisible" and attributes such as enabled or
            // checked, which Android applies, keep their defaults.
            if (attrs.GetAttributeValue("visibility") == "gone") view.Visibility = ViewStates.Gone;
            foreach (var child in element.Elements())
                view.AddView(Build(child));
            return view;
        }

        private class XmlAttributeSet : IAttributeSet
        {
            private readonly XElement _element;

            public XmlAttributeSet(XElement element)
            {
                _element = element;
            }

            public string GetAttributeValue(string name) => _element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private string _text = string.Empty;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                // The event fires on every set, even with the same value; Android notifies only
                // when the checked state changes.
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChange;

        /// <summary>A tap toggles the check, then reports the click.</summary>
        public override void PerformClick()
        {
            // A disabled button neither toggles nor reports the click; Android's performClick
            // toggles and calls the listener even when disabled.
            if (!Enabled) return;
            Toggle();
            base.PerformClick();
        }

        protected virtual void Toggle() => Checked = !Checked;
    }

    /// <summary>One choice of its RadioGroup: a tap checks it and unchecks the group's others.</summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override void Toggle()
        {
            foreach (var other in (Parent as RadioGroup)?.Children.OfType<RadioButton>() ?? Enumerable.Empty<RadioButton>())
                if (other != this && other.Checked) other.Checked = false;
            Checked = true;
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The duration is dropped, where Android uses it to decide how long the toast stays up.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Screen.Toast(_text);
    }
}

namespace AndroidStub
{
    /// <summary>
    /// The app's resources: names come from the app's generated Resource class, files from the
    /// Resources folder beside the app's assembly.
    /// </summary>
    public static class Resources
    {
        public static System.Reflection.Assembly AppAssembly { get; set; }

        private static Type ResourceClass(string kind)
        {
            var resource = AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            var nested = resource?.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, kind, StringComparison.OrdinalIgnoreCase));
            return nested ?? throw new InvalidOperationException("No Resource." + kind + " in the app");
        }

        public static string NameOf(string kind, int id)
        {
            var field = ResourceClass(kind).GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
            return field?.Name ?? throw new InvalidOperationException("No " + kind + " resource with id " + id);
        }

        public static int IdOf(string kind, string name)
        {
            var field = ResourceClass(kind).GetFields().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return field == null ? -1 : (int)field.GetValue(null);
        }

        public static int IdOf(XElement element)
        {
            var id = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")?.Value;
            return id == null ? -1 : IdOf("Id", id.Substring(id.IndexOf('/') + 1));
        }

        public static XDocument Load(string folder, int id)
        {
            var name = NameOf(folder, id);
            var dir = Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", folder);
            var file = new[] { ".axml", ".xml" }.Select(e => Path.Combine(dir, name + e)).FirstOrDefault(File.Exists)
                       ?? throw new FileNotFoundException("No resource file for " + folder + "/" + name);
            return XDocument.Load(file);
        }

        /// <summary>"@string/name" from Resources/values/strings.xml; other text as it is.</summary>
        public static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            var file = Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", "values", "strings.xml");
            var name = value.Substring(8);
            return File.Exists(file)
                ? XDocument.Load(file).Descendants("string").FirstOrDefault(s => (string)s.Attribute("name") == name)?.Value ?? value
                : value;
        }

        /// <summary>A widget by its element name: Android's own by short name, others by full class name.</summary>
        public static View CreateWidget(string elementName, Context context, Android.Util.IAttributeSet attrs)
        {
            var type = elementName.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(elementName)).FirstOrDefault(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + elementName) ?? typeof(View).Assembly.GetType("Android.Views." + elementName)
                  ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetExportedTypes()).FirstOrDefault(t => t.Name == elementName && typeof(View).IsAssignableFrom(t));
            if (type == null)
                type = elementName.EndsWith("ListView") ? typeof(Android.Widget.ListView) : elementName.EndsWith("Layout") ? typeof(Android.Widget.LinearLayout) : typeof(View);
            return (View)Activator.CreateInstance(type, context, attrs);
        }
    }
}
