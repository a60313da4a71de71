/*
 * Lets the user pick an avatar photo on a modal page. The picked file is resized and cropped
 * through ImageManipulationUtil and exposed as a bindable image, and the visibility flag follows
 * whether an image is set. A second command closes the modal.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.IO;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DrameNex.Utilities;
using System;

namespace DrameNex.ViewModels
{
    class UserChangeDataPageViewModel : BindableBase
    {
        private ImageSource _avatarImageSource;
        private bool _isAvatarImageVisible = false;
        private DelegateCommand _openPhotoPicker;
        private DelegateCommand _closeModal;
        
        private readonly INavigationService _navigationService;
        
        public ImageSource AvatarImageSource {
            get => _avatarImageSource;
            set => SetProperty(ref _avatarImageSource, value);
        }
        public bool IsAvatarImageVisible {
            get => _isAvatarImageVisible;
            set => SetProperty(ref _isAvatarImageVisible, value);
        }

        /// <summary>
        /// Created on first read and cached, so bindings always get one command instance.
        /// </summary>
        public DelegateCommand OpenPhotoPicker => _openPhotoPicker ?? (_openPhotoPicker = new DelegateCommand(OpenPhotoPickerExecute));
        public DelegateCommand CloseModal => _closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute));

        public UserChangeDataPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void CloseModalExecute()
        {
            // The returned task is discarded, so navigation errors are not observed here.
            _ = _navigationService.GoBackAsync(useModalNavigation: true);
        }

        private async void OpenPhotoPickerExecute()
        {
            // When picking is unsupported, nothing changes and the previous avatar stays.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var file = await CrossMedia.Current.PickPhotoAsync();

                if (file != null)
                {
                    var croppedImage = await ImageManipulationUtil.ResizeAndCropPhoto(file);
                    // Each image load opens a fresh stream over the same bytes, so a consumed
                    // stream is never reread.
                    AvatarImageSource = ImageSource.FromStream(() => new MemoryStream(croppedImage));
                }
                else
                {
                    // A cancelled pick clears the avatar.
                    AvatarImageSource = null;
                }

                IsAvatarImageVisible = AvatarImageSource == null ? false : true;
            }
        }
    }
}
