/*
 * Builds the residue filter list shown beside the map and turns taps into map filters. Tapping a
 * residue makes it the only selection and rebuilds the list with it on top. Its id goes into the
 * static CurrentlySelectedResidues, which MainMapPageViewModel reads after camera moves, and the
 * matching sites and residue name are sent through MessagingCenter. Tapping it again clears the
 * filter and sends all sites. The list is also rebuilt on the map's "reloadResidues" message and
 * whenever AppStatusUtil.Current raises PropertyChanged.
 */
using DrameNex.Models;
using DrameNex.Service;
using DrameNex.Utilities;
using DrameNex.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DrameNex.Helpers;

namespace DrameNex.ViewModels
{
	class ResidueSelectionViewModel : BindableBase
	{
        /// <summary>
        /// The one residue the user has picked, or null; InitializeLists and IfHasSelectedResidue
        /// read it to place that entry first and to fill CurrentlySelectedResidues.
        /// </summary>
        private SelectableResidue SelectedResidue;
        private ObservableCollection<SelectableResidue> _residueList;
        public ObservableCollection<SelectableResidue> ResidueList { 
            get { return _residueList; }
            set { SetProperty(ref _residueList, value); }
        }
        private bool _isBusy;
        public bool IsBusy { 
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }
        private bool _isAutocompleteEnabled;
        public bool IsAutocompleteEnabled
        {
            get { return _isAutocompleteEnabled; }
            set { SetProperty(ref _isAutocompleteEnabled, value); }
        }
        private bool _hasNoEcoPontos;
        public bool HasNoEcoPontos
        {
            get { return _hasNoEcoPontos; }
            set { SetProperty(ref _hasNoEcoPontos, value); }
        }
        /// <summary>
        /// Static and replaced with a new list on every rebuild, holding zero or one id. It is
        /// shared with the map view model, which passes it to APIService.GetSitesOfResidueList.
        /// </summary>
        public static List<int> CurrentlySelectedResidues;
        public DelegateCommand<object> _listViewItemTapped;
        public DelegateCommand<object> ListViewItemTapped => _listViewItemTapped ?? (_listViewItemTapped = new DelegateCommand<object>(ItemTappedExecute));

        public ResidueSelectionViewModel()
		{
            InitializeLists();
            // Set after InitializeLists, which ends by clearing the flag, so the view shows busy
            // until AppStatusUtil.Current reports its first property change.
            IsBusy = true;                
            HasNoEcoPontos = false;
            // Read only once here; later data changes do not update it.
            IsAutocompleteEnabled = APIService.IsDataValid();
            //Associa ao evento de carregar lista de Pontos Ativos
            AppStatusUtil.Current.PropertyChanged += async (b, c) => {
                IsBusy = false;
                await InitializeLists();
            };
            // Associa ao evento de recarregar lista de resíduos
            MessagingCenter.Subscribe<MainMapPageViewModel>(this, "reloadResidues", async (sender) => { await InitializeLists(); });
        }

        /// <summary>
        /// Despite returning Task, this runs synchronously. The selected residue is added first and
        /// marked as selected, and it is skipped in the loop so it does not appear twice. The list
        /// is then sorted by name after the selected one, which stays at the top.
        /// </summary>
        private Task InitializeLists()
        {
            IsBusy = true;
            List<SelectableResidue> srList = new List<SelectableResidue>();
            // Resets CurrentlySelectedResidues before the API list is read, so it follows
            // SelectedResidue even when the data is not valid.
            srList = IfHasSelectedResidue(srList);
            if (APIService.IsDataValid())
            {
                HasNoEcoPontos = false;
                foreach (Residue residue in APIService.GetAllResidues())
                {
                    // Residue names from the API are lowercased, while the selected entry keeps
                    // the name it already had.
                    if (residue.ResidueId != SelectedResidue?.ResidueId)
                        srList.Add(new SelectableResidue(residue.ResidueId, residue.ResidueName.ToLower()));
                }
                srList = srList.OrderBy(sr => !sr.IsSelected).ThenBy(sr => sr.ResidueName).ToList();
                ColorUtil.AtributeResidueColors(srList);
                ResidueList = new ObservableCollection<SelectableResidue>(srList);
            }
            else
            {
                // Without valid data, the list holds at most the selected residue. HasNoEcoPontos
                // is raised only when even that is missing; otherwise it keeps its previous value.
                if(srList.Count < 1)
                    HasNoEcoPontos = true;
                ResidueList = new ObservableCollection<SelectableResidue>(srList);
            }
            IsBusy = false;
            return Task.CompletedTask;
        }
        private List<SelectableResidue> IfHasSelectedResidue(List<SelectableResidue> srList)
        {
            if (SelectedResidue != null)
            {
                // A new instance marked as selected goes into the list, so the rebuilt list does
                // not contain the object that was tapped.
                srList.Add(new SelectableResidue(SelectedResidue.ResidueId, SelectedResidue.ResidueName, true));
                CurrentlySelectedResidues = new List<int> { SelectedResidue.ResidueId };
            }
            else
                CurrentlySelectedResidues = new List<int>();
            return srList;
        }

        private async Task LoadSiteList(SelectableResidue selectedResidue)
        {
            List<int> residuesToRemove = new List<int>();
            CurrentlySelectedResidues.ForEach(r =>
            {
                if (r != selectedResidue.ResidueId)
                {
                    ResidueList.First(residue => residue.ResidueId == r).IsSelected = false;
                    residuesToRemove.Add(r);
                }
            });
            CurrentlySelectedResidues.RemoveAll(r => residuesToRemove.Contains(r));


            if (CurrentlySelectedResidues.Any(r => r == selectedResidue.ResidueId))
            {
                selectedResidue.IsSelected = false;
                CurrentlySelectedResidues.Remove(selectedResidue.ResidueId);
            }
            else
            {
                selectedResidue.IsSelected = true;
                CurrentlySelectedResidues.Add(selectedResidue.ResidueId);
            }

            if (CurrentlySelectedResidues.Count > 0)
            {
                List<Site> siteList = APIService.GetSitesOfResidueList(CurrentlySelectedResidues);
                if (siteList.Count > 0)
                {
                    MessagingCenter.Send(this, "LoadPinListOnMap", siteList);
                    MessagingCenter.Send(this, "SelectedResidue", ResidueList.First(r => r.ResidueId.Equals(CurrentlySelectedResidues[0])).ResidueName);
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Ops", "Nenhum EcoPonto atualmente aceita este resíduos.", "OK");
            }
            else
            {
                MessagingCenter.Send(this, "LoadPinListOnMap", APIService.GetAllSites());
                MessagingCenter.Send(this, "SelectedResidue", "");
            }
        }

        private async void ItemTappedExecute(object item)
        {
            IsBusy = true;

            // Every flag is cleared first, so only the tapped item can end up selected.
            ResidueList.ToList().ForEach(r =>
            {
                r.IsSelected = false;
            });
            SelectableResidue sr = item as SelectableResidue;
            // The comparison is by id, so tapping the current selection turns it off even after a
            // rebuild has created new instances.
            if (sr.ResidueId == SelectedResidue?.ResidueId)
            {
                SelectedResidue = null;
                MessagingCenter.Send(this, "LoadPinListOnMap", APIService.GetAllSites());
                await InitializeLists();
            }
            else
            {
                sr.IsSelected = true;
                SelectedResidue = sr;
                // InitializeLists must run before the send, because it sets
                // CurrentlySelectedResidues to the new id; sending first would query the previous
                // selection.
                await InitializeLists();
                MessagingCenter.Send(this, "LoadPinListOnMap", APIService.GetSitesOfResidueList(CurrentlySelectedResidues));
            }
            // The map view model uses this name for the panel title, and an empty string restores
            // the default prompt.
            MessagingCenter.Send(this, "SelectedResidue", SelectedResidue == null ? "" : SelectedResidue.ResidueName);
            IsBusy = false;

        }
    }
}
