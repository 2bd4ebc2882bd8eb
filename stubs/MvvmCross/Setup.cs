// Stand-in for MvvmCross 6.x setup: a fresh container, the navigation service and a
// presenter, the platform's first-chance registrations, then the app and its Initialize.
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        public virtual void Initialize()
        {
            MvxIoCProvider.Initialize();
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
            InitializePlatformServices();
            InitializeFirstChance();
            var app = CreateApp();
            Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
        }

        /// <summary>Shows the first screen through the app's start.</summary>
        public Task StartAsync(object hint = null) => Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(hint);

        protected virtual void InitializePlatformServices() { }
        protected virtual void InitializeFirstChance() { }
        protected abstract IMvxViewPresenter CreateViewPresenter();
        protected abstract IMvxApplication CreateApp();
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}
