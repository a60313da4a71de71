/*
 * A residue made bindable for list display. IsSelected and ItemColor raise PropertyChanged through
 * SetProperty when their value changes, so bound views update. The id and name are set once and
 * never notify.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace DrameNex.Models
{
    /// <summary>
    /// A residue as the lists show it, with its selection state and gradient colour.
    /// </summary>
    public class SelectableResidue : BindableBase
    {
        public int ResidueId { get; set; }
        public string ResidueName { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        private Color _itemColor;
        public Color ItemColor
        {
            get { return _itemColor; }
            set { SetProperty(ref _itemColor, value); }
        }

        /// <summary>
        /// The constructor goes through the setters, so SetProperty stores the values. Nothing is
        /// bound yet at that point, so no one sees these changes.
        /// </summary>
        public SelectableResidue(int residueId, string residueName, bool isSelected = false, Color itemColor = default)
        {
            ResidueId = residueId;
            ResidueName = residueName;
            IsSelected = isSelected;
            ItemColor = itemColor;
        }
    }
}
