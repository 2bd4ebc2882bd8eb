// Stand-in for MvvmCross 6.x's Android layout bindings: each widget's local:MvxBind
// ("Text Name; Click SaveCommand; Visibility IsBusy, Converter=Visibility") binds the widget to
// the view model, a converter is the core's XxxConverter for "Xxx", and a list's
// local:MvxItemTemplate is inflated per item with the item as its data context.
using System;
using System.Collections.Generic;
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

        /// <summary>A row of the item template bound to the item; without a template, the item's text.</summary>
        public static View InflateItem(global::Android.Content.Context context, int templateId, object item)
        {
            if (templateId <= 0)
                return new TextView(context) { Text = item?.ToString() ?? string.Empty };
            var view = new LayoutInflater(context).Inflate(templateId, null);
            var itemContext = new MvxBindingContext();
            BindTree(view, itemContext);
            itemContext.DataContext = item;
            return view;
        }

        /// <summary>The texts a row shows, joined.</summary>
        public static string TextOf(View view) => string.Join(" ", new[] { view }.Concat(view.Descendants())
            .Where(v => v.Visibility == ViewStates.Visible).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrWhiteSpace(t)));

        /// <summary>Binds the layout's widgets; a list's rows are left to their items.</summary>
        public static void BindTree(View root, MvxBindingContext context)
        {
            var children = root is MvxListView ? new List<View>() : root.Children.ToList();
            var spec = root.Attributes?.GetAttributeValue("MvxBind");
            if (!string.IsNullOrWhiteSpace(spec))
                foreach (var one in spec.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)))
                    context.Add(Parse(root, one.Trim()));
            foreach (var child in children)
                BindTree(child, context);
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
            // Only Mode=OneWay is read here. OneTime and OneWayToSource fall through to the
            // widget's default mode and keep updating, unlike MvvmCross, which honours each mode.
            var twoWay = Option("Mode") != "OneWay" && ((target == "Text" && view is EditText) || (target == "Checked" && view is CompoundButton)
                || (target == "SelectedIndex" && (view is MvxSpinner || view is MvxListView)));
            var binding = new MvxBinding(view, target, head.Length > 1 ? head[1] : ".", converter, Option("ConverterParameter"));
            if (twoWay && view is EditText edit)
                edit.TextChanged += (s, e) => binding.SetSourceValue(edit.Text);
            if (twoWay && view is CompoundButton check)
                check.CheckedChange += (s, e) => binding.SetSourceValue(check.Checked);
            if (twoWay && view is MvxSpinner spinner)
                spinner.SelectedIndexChanged += (s, e) => binding.SetSourceValue(spinner.SelectedIndex);
            if (twoWay && view is MvxListView list)
                list.SelectedIndexChanged += (s, e) => binding.SetSourceValue(list.SelectedIndex);
            return binding;
        }

        private static IMvxValueConverter FindConverter(string name)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch { return new Type[0]; }
            }).FirstOrDefault(t => (t.Name == name + "ValueConverter" || t.Name == name + "Converter") && typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract);
            return type == null ? null : Activator.CreateInstance(type) as IMvxValueConverter;
        }

        /// <summary>The widget properties a layout binds: commands, visibility, text, checks and lists.</summary>
        private static bool SetOnWidget(object target, string property, object value)
        {
            var view = target as View;
            if (view == null) return false;
            switch (property)
            {
                // Here a Click binding only stores the command. MvvmCross's click binding also
                // sets the view's Enabled from the command's CanExecute, which this stub leaves
                // untouched.
                case "Click":
                    var command = value as ICommand;
                    view.Click -= ClickHandler;
                    view.Click += ClickHandler;
                    Commands.Remove(view);
                    Commands.Add(view, command);
                    return true;
                case "Visibility":
                    view.Visibility = value is ViewStates s ? s : (value is bool b && b) ? ViewStates.Visible : ViewStates.Gone;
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
