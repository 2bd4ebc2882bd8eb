// Stand-in for MvvmCross 6.x's Android layout bindings: each widget's local:MvxBind
// ("Text Name; Click SaveCommand; Visibility IsBusy, Converter=Visibility") binds the widget to
// the view model, a converter is the core's XxxConverter for "Xxx", and a list's
// local:MvxItemTemplate is inflated per item with the item as its data context.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public static class MvxLayoutBinder
    {
        static MvxLayoutBinder()
        {
            MvxTargetSetter.Custom = SetOnWidget;
        }

        public static int TemplateId(global::Android.Util.IAttributeSet attrs)
        {
            var value = attrs?.GetAttributeValue("MvxItemTemplate");
            return value == null ? -1 : AndroidStub.Resources.IdOf("Layout", value.Substring(value.IndexOf('/') + 1));
        }

        public static View InflateItem(global::Android.Content.Context context, int templateId, object item)
        {
            var view = new LayoutInflater(context).Inflate(templateId, null);
            var itemContext = new MvxBindingContext();
            BindTree(view, itemContext);
            itemContext.DataContext = item;
            view.Tag = item;
            return view;
        }

        public static void BindTree(View root, MvxBindingContext context)
        {
            foreach (var view in new[] { root }.Concat(root.Descendants()))
            {
                var spec = view.Attributes?.GetAttributeValue("MvxBind");
                if (string.IsNullOrWhiteSpace(spec)) continue;
                foreach (var one in spec.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)))
                    context.Add(Parse(view, one.Trim()));
            }
        }

        /// <summary>"Target Path[, Mode=TwoWay][, Converter=Name][, ConverterParameter=Value]".</summary>
        private static MvxBinding Parse(View view, string spec)
        {
            var parts = spec.Split(',').Select(p => p.Trim()).ToArray();
            var head = parts[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string Option(string name) => parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2 && kv[0].Trim() == name).Select(kv => kv[1].Trim().Trim('\'')).FirstOrDefault();
            var converterName = Option("Converter");
            var converter = converterName == null ? null : FindConverter(converterName);
            var target = head[0];
            var twoWay = Option("Mode") != "OneWay" && ((target == "Text" && view is EditText) || (target == "Checked" && view is CompoundButton));
            var binding = new MvxBinding(view, target, head.Length > 1 ? head[1] : ".", converter, Option("ConverterParameter"), twoWay);
            if (twoWay && view is EditText edit)
                edit.TextChanged += (s, e) => binding.SetSourceValue(edit.Text);
            if (twoWay && view is CompoundButton check)
                check.CheckedChange += (s, e) => binding.SetSourceValue(check.Checked);
            return binding;
        }

        private static IMvxValueConverter FindConverter(string name)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch { return new Type[0]; }
            }).FirstOrDefault(t => t.Name == name + "ValueConverter" || t.Name == name + "Converter");
            return type == null ? null : Activator.CreateInstance(type) as IMvxValueConverter;
        }

        /// <summary>The widget properties a layout binds: commands, visibility, text, checks and lists.</summary>
        private static bool SetOnWidget(object target, string property, object value)
        {
            var view = target as View;
            if (view == null) return false;
            switch (property)
            {
                case "Click":
                    var command = value as ICommand;
                    view.Click -= ClickHandler;
                    view.Click += ClickHandler;
                    Commands.Remove(view);
                    Commands.Add(view, command);
                    return true;
                case "Visibility":
                case "Visible":
                    view.Visibility = value is ViewStates s ? s : (value is bool b && b) ? ViewStates.Visible : ViewStates.Gone;
                    return true;
                case "Hidden":
                    view.Visibility = value is bool h && h ? ViewStates.Gone : ViewStates.Visible;
                    return true;
                case "Enabled":
                    view.Enabled = value is bool e && e;
                    return true;
                case "Text":
                    if (view is TextView tv)
                    {
                        var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
                        if (tv.Text != text) tv.Text = text;
                        return true;
                    }
                    return false;
                case "Checked":
                    if (view is CompoundButton cb)
                    {
                        var check = value is bool c && c;
                        if (cb.Checked != check) cb.Checked = check;
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<View, ICommand> Commands = new System.Runtime.CompilerServices.ConditionalWeakTable<View, ICommand>();

        private static void ClickHandler(object sender, EventArgs e)
        {
            if (Commands.TryGetValue((View)sender, out var command) && command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
