// Stand-in for the Prism.Forms package (no registry here serves it): PrismApplication, the page registry
// (Prism.Ioc.IContainerRegistry) and the page dialog service.
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
        {
            // Unlike Prism, no dependency-injection container is built here: the registry only
            // records page types, and view models get their constructor arguments from
            // ViewModelLocator.
            NavigationService = new PageNavigationService(null);
            RegisterTypes(new ContainerRegistry());
            OnInitialized();
        }

        // Bound to no page: its first navigation sets MainPage.
        public INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>() where TView : Page;
    }

    class ContainerRegistry : IContainerRegistry
    {
        internal static readonly Dictionary<string, System.Type> Pages = new Dictionary<string, System.Type>();

        public void RegisterForNavigation<TView>() where TView : Page => Pages[typeof(TView).Name] = typeof(TView);
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    class PageDialogService : IPageDialogService
    {
        internal static readonly PageDialogService Instance = new PageDialogService();

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => PageNavigationService.TopPage().DisplayAlert(title, message, acceptButton, cancelButton);

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => PageNavigationService.TopPage().DisplayAlert(title, message, cancelButton);
    }
}
