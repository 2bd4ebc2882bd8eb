// Stand-in for MvvmCross 6.x bindings: a binding copies a view model's property (or a path
// such as Stop.Name) to a view's property, again on each change; two-way bindings also copy back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private object _dataContext;
        private readonly List<MvxBinding> _bindings = new List<MvxBinding>();

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var b in _bindings) b.SetSource(value);
            }
        }

        public void Add(MvxBinding binding)
        {
            _bindings.Add(binding);
            binding.SetSource(_dataContext);
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget view)
            where TOwningTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(view);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<IFluentDescription> _descriptions = new List<IFluentDescription>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var d = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _descriptions.Add(d);
            return d;
        }

        public void Apply()
        {
            var context = (MvxBindingContext)(_owner.BindingContext ?? (_owner.BindingContext = new MvxBindingContext()));
            foreach (var d in _descriptions)
                context.Add(d.Create());
        }
    }

    internal interface IFluentDescription
    {
        MvxBinding Create();
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IFluentDescription where TTarget : class
    {
        private readonly TTarget _target;
        private string _targetProperty;
        private string _sourcePath;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            _targetProperty = MvxBinding.PathOf(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            _sourcePath = MvxBinding.PathOf(sourceProperty.Body);
            return this;
        }

        /// <summary>Fluent bindings copy from the view model to the view only.</summary>
        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => this;

        MvxBinding IFluentDescription.Create() => new MvxBinding(_target, _targetProperty, _sourcePath, null, null);
    }

    /// <summary>One binding between a source path and a target property.</summary>
    public class MvxBinding
    {
        private readonly object _target;
        private readonly string _targetProperty;
        private readonly string[] _path;
        private readonly IMvxValueConverter _converter;
        private readonly object _converterParameter;
        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private object _source;

        public MvxBinding(object target, string targetProperty, string sourcePath, IMvxValueConverter converter, object converterParameter)
        {
            _target = target;
            _targetProperty = targetProperty;
            _path = string.IsNullOrEmpty(sourcePath) || sourcePath == "." ? new string[0] : sourcePath.Split('.');
            _converter = converter;
            _converterParameter = converterParameter;
        }

        public static string PathOf(Expression body)
        {
            if (body is UnaryExpression u) body = u.Operand;
            var parts = new List<string>();
            while (body is MemberExpression m)
            {
                parts.Insert(0, m.Member.Name);
                body = m.Expression;
            }
            return string.Join(".", parts);
        }

        public void SetSource(object source)
        {
            foreach (var w in _watched) w.PropertyChanged -= OnSourceChanged;
            _watched.Clear();
            _source = source;
            Update();
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || _path.Contains(e.PropertyName))
                Update();
        }

        /// <summary>The current value at the source path, converted.</summary>
        public object SourceValue()
        {
            object value = _source;
            foreach (var part in _path)
            {
                if (value == null) break;
                value = value.GetType().GetProperty(part)?.GetValue(value);
            }
            if (_converter == null) return value;
            try
            {
                // The converter always receives typeof(object) as its target type in this stub.
                // MvvmCross passes the type of the bound target property.
                return _converter.Convert(value, typeof(object), _converterParameter, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                // A value the converter can't take leaves the target unset, as MvvmCross does.
                return null;
            }
        }

        /// <summary>
        /// Views change one at a time, as on Android's one UI thread: every binding update (and
        /// whoever reads the views) holds this lock.
        /// </summary>
        public static readonly object UiThread = new object();

        private void Update()
        {
            lock (UiThread) UpdateOnUiThread();
        }

        private void UpdateOnUiThread()
        {
            foreach (var w in _watched) w.PropertyChanged -= OnSourceChanged;
            _watched.Clear();
            if (_source == null) return;
            object value = _source;
            foreach (var part in _path)
            {
                if (value is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += OnSourceChanged;
                    _watched.Add(npc);
                }
                value = value?.GetType().GetProperty(part)?.GetValue(value);
            }
            MvxTargetSetter.Set(_target, _targetProperty, SourceValue());
        }

        /// <summary>A two-way binding hands the view's new value back to the source.</summary>
        public void SetSourceValue(object value)
        {
            if (_path.Length == 0) return;
            object owner = _source;
            foreach (var part in _path.Take(_path.Length - 1))
                owner = owner?.GetType().GetProperty(part)?.GetValue(owner);
            var prop = owner?.GetType().GetProperty(_path.Last());
            if (prop == null || !prop.CanWrite) return;
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            try
            {
                prop.SetValue(owner, value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
            }
            catch (FormatException)
            {
            }
        }
    }

    /// <summary>How a value lands on a target; the Android part adds its widgets' own properties.</summary>
    public static class MvxTargetSetter
    {
        public static Func<object, string, object, bool> Custom { get; set; }

        public static void Set(object target, string property, object value)
        {
            if (Custom != null && Custom(target, property, value)) return;
            var prop = target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (prop == null || !prop.CanWrite) return;
            if (value != null && !prop.PropertyType.IsInstanceOfType(value))
            {
                try { value = System.Convert.ChangeType(value, prop.PropertyType, CultureInfo.CurrentCulture); }
                catch (Exception) { return; }
            }
            prop.SetValue(target, value);
        }
    }
}
