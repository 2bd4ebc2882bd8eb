// Stand-in for MvvmCross 6.x's Android platform: the setup for an Android app, the application
// and splash screen that start it, activities bound to their view models, the current top
// activity, and a presenter that opens the view named after each view model
// (XxxViewModel -> ...Views.XxxView) and runs its lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using AndroidStub;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        global::Android.App.Activity Activity { get; }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup<TApplication> : MvxSetup<TApplication> where TApplication : class, IMvxApplication, new()
    {
        protected override void InitializePlatformServices()
        {
            Mvx.IoCProvider.RegisterSingleton<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>(Views.MvxAndroidViewPresenter.Current);
        }

        protected override IMvxViewPresenter CreateViewPresenter() => Views.MvxAndroidViewPresenter.Current;
    }

    /// <summary>The app's one setup, run once per process.</summary>
    public static class MvxAndroidSetupSingleton
    {
        private static MvxSetup _setup;

        public static MvxSetup Setup => _setup;

        public static void EnsureInitialized(Type setupType)
        {
            if (_setup != null && _setup.GetType() == setupType) return;
            Initialize(setupType);
        }

        /// <summary>A new start of the app's process: a new setup and an empty screen stack.</summary>
        public static void Initialize(Type setupType)
        {
            _setup = (MvxSetup)Activator.CreateInstance(setupType);
            Views.MvxAndroidViewPresenter.Current.Reset();
            _setup.Initialize();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : global::Android.App.Application
        where TMvxAndroidSetup : MvxSetup, new() where TApplication : class, IMvxApplication, new()
    {
        protected MvxAndroidApplication()
        {
        }

        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            MvvmCross.Platforms.Android.Core.MvxAndroidSetupSingleton.Initialize(typeof(TMvxAndroidSetup));
        }
    }

    /// <summary>An activity whose view model is its binding context.</summary>
    public class MvxActivity : global::Android.App.Activity, IMvxBindingContextOwner
    {
        private IMvxViewModel _viewModel;

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext.DataContext = value;
            }
        }

        /// <summary>Builds the layout, then binds each widget's MvxBind to the view model.</summary>
        public new void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            MvxLayoutBinder.BindTree(ContentView, (MvxBindingContext)BindingContext);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidViewPresenter.Current.Activity = this;
            ViewModel?.ViewCreated();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidViewPresenter.Current.Activity = this;
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>Shows its layout while the app's setup runs, then starts the app and finishes.</summary>
    public abstract class MvxSplashScreenActivity<TMvxAndroidSetup, TApplication> : MvxActivity
        where TMvxAndroidSetup : MvxSetup, new() where TApplication : class, IMvxApplication, new()
    {
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
            MvvmCross.Platforms.Android.Core.MvxAndroidSetupSingleton.EnsureInitialized(typeof(TMvxAndroidSetup));
        }

        protected override void OnResume()
        {
            base.OnResume();
            Task.Run(() => RunAppStartAsync(null)).Wait();
            Finish();
        }

        protected virtual Task RunAppStartAsync(Bundle bundle)
            => MvvmCross.Platforms.Android.Core.MvxAndroidSetupSingleton.Setup.StartAsync();
    }

    /// <summary>
    /// Opens the activity named after each view model shown, one above the other, and runs
    /// Android's lifecycle on them; closing one resumes the one below.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxViewPresenter, MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity
    {
        public static MvxAndroidViewPresenter Current { get; } = new MvxAndroidViewPresenter();

        private readonly List<KeyValuePair<IMvxViewModel, MvxActivity>> _stack = new List<KeyValuePair<IMvxViewModel, MvxActivity>>();

        private MvxAndroidViewPresenter()
        {
            global::Android.App.Activity.Finished += OnActivityFinished;
        }

        public global::Android.App.Activity Activity { get; set; }

        public IReadOnlyList<KeyValuePair<IMvxViewModel, MvxActivity>> Stack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        public IMvxViewModel TopViewModel => Stack.LastOrDefault().Key;

        internal void Reset()
        {
            lock (_stack) _stack.Clear();
            Activity = null;
        }

        public static Type ViewTypeFor(Type viewModelType)
        {
            // Only the name decides here; MvvmCross also matches a view by the view model type of
            // its generic ViewModel property.
            var name = viewModelType.Name.EndsWith("ViewModel") ? viewModelType.Name.Substring(0, viewModelType.Name.Length - 9) + "View" : viewModelType.Name + "View";
            return Resources.AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == name && typeof(MvxActivity).IsAssignableFrom(t) && !t.IsAbstract);
        }

        /// <summary>
        /// A view model whose view the app does not have yet is shown without one: its view
        /// lifecycle runs as if a screen had opened, so the app goes on.
        /// </summary>
        public Task<bool> Show(IMvxViewModel viewModel)
        {
            var viewType = ViewTypeFor(viewModel.GetType());
            var below = Stack.LastOrDefault().Value;
            if (below != null) below.PerformPause();
            // MvvmCross throws when it finds no view for the view model; here a plain MvxActivity
            // is created instead.
            var activity = viewType == null ? new MvxActivity() : (MvxActivity)Activator.CreateInstance(viewType, true);
            activity.ViewModel = viewModel;
            lock (_stack) _stack.Add(new KeyValuePair<IMvxViewModel, MvxActivity>(viewModel, activity));
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (below != null && !below.IsFinishing) below.PerformStop();
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = Stack.FirstOrDefault(p => p.Key == viewModel).Value;
            if (activity == null) return Task.FromResult(false);
            // Any activity in the stack can be finished here; MvvmCross's Android presenter closes
            // only when the view model belongs to the current top activity.
            activity.Finish();
            return Task.FromResult(true);
        }

        private void OnActivityFinished(object sender, EventArgs e)
        {
            var activity = sender as MvxActivity;
            bool wasTop;
            lock (_stack)
            {
                var index = _stack.FindIndex(p => p.Value == activity);
                if (index < 0) return;
                wasTop = index == _stack.Count - 1;
                _stack.RemoveAt(index);
            }
            // The finished activity is stopped and destroyed before the one below starts. On
            // Android the one below starts and resumes first, and only then is the finished one
            // stopped and destroyed.
            if (wasTop) activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            var next = Stack.LastOrDefault().Value;
            if (wasTop && next != null)
            {
                next.PerformStart();
                next.PerformResume();
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>A list whose rows are its item template, one per item of ItemsSource, each bound to its item.</summary>
    public class MvxListView : global::Android.Widget.ListView
    {
        public MvxListView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            ItemTemplateId = MvxLayoutBinder.TemplateId(attrs);
        }

        public int ItemTemplateId { get; set; }

        private int _selectedIndex = -1;

        /// <summary>The row last tapped; a two-way binding hands it to the view model.</summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // Tapping the row that is already selected raises nothing here, where MvvmCross's
                // list runs its ItemClick command on every tap.
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedIndexChanged;

        protected void OnRowClick(int index)
        {
            SelectedIndex = index;
        }

        private System.Collections.IEnumerable _itemsSource;

        public System.Collections.IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is System.Collections.Specialized.INotifyCollectionChanged old) old.CollectionChanged -= OnItemsChanged;
                _itemsSource = value;
                if (_itemsSource is System.Collections.Specialized.INotifyCollectionChanged now) now.CollectionChanged += OnItemsChanged;
                Rebuild();
            }
        }

        public virtual IReadOnlyList<object> Items => _itemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The row views, one per item, whose tap is the row's click.</summary>
        public IReadOnlyList<global::Android.Views.View> Rows { get; private set; } = new List<global::Android.Views.View>();

        /// <summary>A collection changed from any thread rebuilds the rows under the same lock as the bindings.</summary>
        private void OnItemsChanged(object sender, EventArgs e)
        {
            lock (MvvmCross.Binding.BindingContext.MvxBinding.UiThread) Rebuild();
        }

        protected virtual void Rebuild()
        {
            RemoveAllViews();
            var rows = new List<global::Android.Views.View>();
            foreach (var item in Items)
            {
                var row = MvxLayoutBinder.InflateItem(Context, ItemTemplateId, item);
                var index = rows.Count;
                row.Click += (s, e) => OnRowClick(index);
                rows.Add(row);
                AddView(row);
            }
            Rows = rows;
        }

        protected void SetRows(List<global::Android.Views.View> rows) => Rows = rows;
    }

    /// <summary>A list of groups: each group's row (its group template) is followed by its items' rows.</summary>
    public class MvxExpandableListView : MvxListView
    {
        public MvxExpandableListView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            var group = attrs?.GetAttributeValue("MvxGroupItemTemplate");
            GroupTemplateId = group == null ? -1 : AndroidStub.Resources.IdOf("Layout", group.Substring(group.IndexOf('/') + 1));
        }

        public int GroupTemplateId { get; set; }

        private IEnumerable<object> Groups => ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

        public override IReadOnlyList<object> Items => Groups.SelectMany(g => ((System.Collections.IEnumerable)g).Cast<object>()).ToList();

        protected override void Rebuild()
        {
            RemoveAllViews();
            var rows = new List<global::Android.Views.View>();
            foreach (var group in Groups)
            {
                // All groups show expanded, and a group row has no tap handler; Android's
                // expandable list starts with its groups collapsed, and a tap on a group opens it.
                if (GroupTemplateId > 0)
                    AddView(MvxLayoutBinder.InflateItem(Context, GroupTemplateId, group));
                foreach (var item in ((System.Collections.IEnumerable)group).Cast<object>())
                {
                    var row = MvxLayoutBinder.InflateItem(Context, ItemTemplateId, item);
                    var index = rows.Count;
                    row.Click += (s, e) => OnRowClick(index);
                    rows.Add(row);
                    AddView(row);
                }
            }
            SetRows(rows);
        }
    }

    /// <summary>
    /// A drop-down: it shows the selected item, and a tap opens the list of items to choose
    /// from; the choice is its SelectedItem and SelectedIndex, handed back by two-way bindings.
    /// </summary>
    public class MvxSpinner : global::Android.Widget.TextView
    {
        public MvxSpinner(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            ItemTemplateId = MvxLayoutBinder.TemplateId(attrs);
            Click += (s, e) => Open();
        }

        public int ItemTemplateId { get; set; }

        private System.Collections.IEnumerable _itemsSource;
        private int _selectedIndex = -1;

        public System.Collections.IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // Changes inside the collection are not watched and SelectedIndex is kept as is,
                // unlike MvvmCross's adapter, which follows INotifyCollectionChanged.
                _itemsSource = value;
                ShowSelection();
            }
        }

        public IReadOnlyList<object> Items => _itemsSource?.Cast<object>().ToList() ?? new List<object>();

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                ShowSelection();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
            set => SelectedIndex = Items.ToList().IndexOf(value);
        }

        public event EventHandler SelectedIndexChanged;

        private string TextOf(object item) => ItemTemplateId > 0 ? MvxLayoutBinder.TextOf(MvxLayoutBinder.InflateItem(Context, ItemTemplateId, item)) : item?.ToString();

        /// <summary>
        /// With no selection the text is "(choose)"; Android's spinner selects the first item as
        /// soon as it has items.
        /// </summary>
        private void ShowSelection() => Text = SelectedItem == null ? "(choose)" : TextOf(SelectedItem);

        private void Open()
        {
            new global::Android.App.AlertDialog.Builder(Context)
                .SetItems(Items.Select(TextOf).ToArray(), (s, e) => SelectedIndex = e.Which)
                .Create().Show();
        }
    }
}
