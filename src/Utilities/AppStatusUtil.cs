/*
 * Tracks network state for the whole app through one lazily created instance. Its constructor
 * checks access at once and then listens for connectivity changes. When the device is online and
 * the API service's data is not yet valid, the instance loads that data and works out a position.
 * It prefers the device location and falls back to the stored user coordinates. Once the data is
 * valid, it marks the app connected and sends the position as a "SetLocation" message. If the
 * first load fails, one background loop keeps retrying. HasLoadedInitialData notifies listeners
 * whenever it is set.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DrameNex.Helpers;
using DrameNex.Service;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace DrameNex.Utilities
{
    class AppStatusUtil : INotifyPropertyChanged
    {
        static AppStatusUtil _current;

        public bool HasLocationPerm;

        public bool IsInternetConnected;

        private bool _hasLoadedInitialData;

        private Task _retryLoad;

        /// <summary>
        /// The first read creates the instance, and that runs the constructor's immediate network
        /// check, so the first access may start a data load.
        /// </summary>
        public static AppStatusUtil Current
        {
            get
            {
                if (_current != null)
                    return _current;
                else
                    return _current = new AppStatusUtil();
            }
        }

        public bool HasLoadedInitialData
        {
            get { return _hasLoadedInitialData; }
            set
            {
                _hasLoadedInitialData = value;
                OnPropertyChanged(nameof(HasLoadedInitialData));
            }
        }

        /// <summary>
        /// UpdateProperties is not awaited here, so construction finishes before any load or
        /// location lookup completes.
        /// </summary>
        public AppStatusUtil()
        {
            HasLocationPerm = false;
            IsInternetConnected = false;

            UpdateProperties(Connectivity.NetworkAccess);

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }


        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateProperties(e.NetworkAccess);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void UpdateProperties(NetworkAccess access)
        {
            Position p;

            // Loads only when online with data still invalid. Every other case just mirrors
            // internet access; for example, online with valid data sets IsInternetConnected to
            // true.
            if (access == NetworkAccess.Internet && !APIService.IsDataValid())
            {
                await APIService.LoadInitialData();

                // The stored user coordinates are the fallback position if the device location
                // can't be read.
                p = new Position(UserPosition.CurrentLat, UserPosition.CurrentLon);

                // Any failure while reading the location leaves p at the fallback, and so does a
                // null result, which throws on the next line and is caught here.
                try
                {
                    var location = await Geolocation.GetLocationAsync();

                    p = new Position(location.Latitude, location.Longitude);
                }
                catch (Exception)
                {

                }

                if (APIService.IsDataValid())
                {
                    IsInternetConnected = true;
                    // Listeners get the position only once the data is valid, never after a failed
                    // load.
                    MessagingCenter.Send(this, "SetLocation", p);
                }
                else if (_retryLoad == null || _retryLoad.IsCompleted)
                {
                    // Retries every 5 seconds on a pool thread until data is valid; there is no
                    // limit on attempts, and only one such loop runs at a time.
                    _retryLoad = Task.Run(async () =>
                    {
                        while (!APIService.IsDataValid())
                        {
                            await APIService.LoadInitialData();

                            await Task.Delay(5000);
                        }

                        // The position sent after retrying is the one resolved before the loop
                        // started, not a fresh reading.
                        IsInternetConnected = true;
                        MessagingCenter.Send(this, "SetLocation", p);
                    });
                }
            }
            else
            {
                IsInternetConnected = access == NetworkAccess.Internet;
            }
        }
    }
}
