/*
 * Backs a modal page that shows one company's selective-collection details, taken on each
 * navigation as the first entry of APIService.GetAllCompaniesWithSelectiveCollection. Three flags
 * tell the view whether to show the info text, the link button and the file button. The commands
 * open the link or file in the browser, or close the modal.
 */
using DrameNex.Models.DTOs;
using DrameNex.Service;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Linq;
using Xamarin.Essentials;

namespace DrameNex.ViewModels
{
    internal class SelectiveCollectionPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {

        public CompanyDTO Company { get { return _company; } set { SetProperty(ref _company, value); } }
        private CompanyDTO _company = new CompanyDTO();

        private bool _hasInfo;
        public bool HasInfo { get { return _hasInfo; } set { SetProperty(ref _hasInfo, value); } }
        private bool _hasLink;
        public bool HasLink { get { return _hasLink; } set { SetProperty(ref _hasLink, value); } }
        private bool _hasFile;
        public bool HasFile { get { return _hasFile; } set { SetProperty(ref _hasFile, value); } }

        private DelegateCommand _closeModal;
        public DelegateCommand CloseModal => _closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute));
        private DelegateCommand _openLink;
        public DelegateCommand OpenLink => _openLink ?? (_openLink = new DelegateCommand(OpenLinkExecuteAsync));
        private DelegateCommand _openFile;
        public DelegateCommand OpenFile => _openFile ?? (_openFile = new DelegateCommand(OpenFileExecuteAsync));

        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;

        public SelectiveCollectionPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            
        }

        private void CloseModalExecute()
        {
            _navigationService.GoBackAsync(useModalNavigation: true);
        }

        private async void OpenLinkExecuteAsync()
        {
            // Opens whatever link the company has; HasLink tells the view whether one exists.
            await Browser.OpenAsync(Company.CompanySelectiveCollectionLink);
        }

        private async void OpenFileExecuteAsync()
        {
            // The file address is a fixed base with FileId appended.
            await Browser.OpenAsync("https://recycling-portal.example/instituicao/arquivoColetaSeletiva/"+Company.FileId.ToString());
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            Company = APIService.GetAllCompaniesWithSelectiveCollection().FirstOrDefault();
            if (Company == null)
            {
                // With no company, the modal closes itself at once and none of the flags are set.
                CloseModalExecute();
                return;
            }
            // IsNullOrWhiteSpace already covers null and empty, so each flag is true only for text
            // with at least one non-space character.
            HasInfo = !string.IsNullOrEmpty(Company.CompanySelectiveCollectionInfo) && !string.IsNullOrWhiteSpace(Company.CompanySelectiveCollectionInfo);
            HasLink = !string.IsNullOrEmpty(Company.CompanySelectiveCollectionLink) && !string.IsNullOrWhiteSpace(Company.CompanySelectiveCollectionLink);
            HasFile = Company.FileId != null;
        }
    }
}
