// Stand-in for MvvmCross 6.x navigation: builds the view model through IoC, runs its
// lifecycle (Start, Prepare(param) only for the parameter forms, Initialize), asks the
// presenter to show its view, and completes a result navigation when Close hands the result
// back (or with the default when the view is destroyed first).
using System;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private IMvxViewPresenter Presenter => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        public async Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var vm = Load<TViewModel>();
            await Show(vm);
        }

        public async Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var vm = Load<TViewModel>();
            vm.Prepare(param);
            await Show(vm);
        }

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var vm = Load<TViewModel>();
            var closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            vm.CloseCompletionSource = closed;
            vm.Prepare(param);
            await Show(vm);
            try
            {
                return (TResult)await closed.Task;
            }
            catch (TaskCanceledException)
            {
                return default(TResult);
            }
        }

        public Task<bool> Close(IMvxViewModel viewModel) => Presenter.Close(viewModel);

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            var closed = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            var done = await Presenter.Close(viewModel);
            closed?.TrySetResult(result);
            return done;
        }

        private static TViewModel Load<TViewModel>() where TViewModel : IMvxViewModel
        {
            var vm = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            vm.Start();
            vm.Prepare();
            return vm;
        }

        /// <summary>
        /// Initialize starts before the view shows and the navigation does not wait for it, as in
        /// MvvmCross 6; its failure is swallowed as MvxNotifyTask does.
        /// </summary>
        private async Task Show(IMvxViewModel vm)
        {
            _ = RunInitialize(vm);
            await Presenter.Show(vm);
        }

        private static async Task RunInitialize(IMvxViewModel vm)
        {
            try
            {
                await vm.Initialize();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Initialize of " + vm.GetType().Name + " failed: " + e.Message);
            }
        }
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
