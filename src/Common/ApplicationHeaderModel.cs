/*
 * Holds the values a screen header binds to and tells bound views about each change through
 * PropertyChanged. Every setter stores its value and then calls OnPropertyChanged, which picks up
 * the property's name from the caller. The Connected setter also raises a notice for
 * ConnectionBackColor, a computed colour with no field of its own. IsLiveMode is the only setter
 * that ignores an unchanged value. After its property notice it raises ApplicationModeListener
 * with an ApplicationModeEventArgs that turns the flag into an ApplicationMode.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Evtetro.Common
{
    /// <summary>
    /// Binding source of every screen header: mode, connection state, user, company, title and
    /// scanner battery. Switching IsLiveMode raises ApplicationModeListener.
    /// </summary>
    public class ApplicationHeaderModel : INotifyPropertyChanged
    {
        /// <summary>
        /// States the header can show, each with a colour in ConnectionBackColor: green for
        /// Connected, yellow for Searching, orange for Offline and BatchMode, red for the rest.
        /// </summary>
        public enum ConnectionStatus
        {
            NotConnected,
            Searching,
            Connected,
            Offline,
            BatchMode,
            NotAuthorized,
            Critical
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ApplicationModeEventArgs> ApplicationModeListener;

        /// <summary>
        /// Starts as live, so setting true first raises nothing; only a switch to false produces
        /// the first mode notice.
        /// </summary>
        private bool _isLiveMode = true;
        private bool _demoMode;
        /// <summary>
        /// Left at NotConnected, the enum's zero value, so the header shows red until Connected is
        /// set.
        /// </summary>
        private ConnectionStatus _connected;
        private string _userId;
        private string _companyCode;
        private string _importStatus;
        private string _title;
        private string _scannerName;
        private int _batteryPercent;
        private int _batteryPercentPistol;
        private bool _batteryCharging;

        public bool IsLiveMode
        {
            get { return _isLiveMode; }
            set
            {
                // Returning early on an equal value means neither PropertyChanged nor
                // ApplicationModeListener fires, so listeners only ever see real mode switches.
                if (_isLiveMode == value)
                {
                    return;
                }
                _isLiveMode = value;
                OnPropertyChanged();
                // Raised after the field and the property notice, so a handler that reads
                // IsLiveMode already sees the new value.
                ApplicationModeListener?.Invoke(this, new ApplicationModeEventArgs(value));
            }
        }

        public bool DemoMode
        {
            get { return _demoMode; }
            set { _demoMode = value; OnPropertyChanged(); }
        }

        public ConnectionStatus Connected
        {
            get { return _connected; }
            set
            {
                _connected = value;
                OnPropertyChanged();
                // ConnectionBackColor has no setter, so bindings to it refresh only because of
                // this extra notice; without it the colour would lag behind the status.
                OnPropertyChanged(nameof(ConnectionBackColor));
            }
        }

        public Color ConnectionBackColor
        {
            get
            {
                switch (_connected)
                {
                    case ConnectionStatus.Connected:
                        return Color.Green;
                    case ConnectionStatus.Searching:
                        return Color.Yellow;
                    case ConnectionStatus.Offline:
                    case ConnectionStatus.BatchMode:
                        return Color.Orange;
                    // NotConnected, NotAuthorized and Critical end up here, and so does any
                    // integer cast to the enum outside its members.
                    default:
                        return Color.Red;
                }
            }
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; OnPropertyChanged(); }
        }

        public string CompanyCode
        {
            get { return _companyCode; }
            set { _companyCode = value; OnPropertyChanged(); }
        }

        public string ImportStatus
        {
            get { return _importStatus; }
            set { _importStatus = value; OnPropertyChanged(); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public string ScannerName
        {
            get { return _scannerName; }
            set { _scannerName = value; OnPropertyChanged(); }
        }

        public int BatteryPercent
        {
            get { return _batteryPercent; }
            set { _batteryPercent = value; OnPropertyChanged(); }
        }

        public int BatteryPercentPistol
        {
            get { return _batteryPercentPistol; }
            set { _batteryPercentPistol = value; OnPropertyChanged(); }
        }

        public bool BatteryCharging
        {
            get { return _batteryCharging; }
            set { _batteryCharging = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; a dependent property such as ConnectionBackColor must be named explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ApplicationModeEventArgs : EventArgs
    {
        public ApplicationModeEventArgs(bool isLiveMode)
        {
            IsLiveMode = isLiveMode;
            // True gives ApplicationMode.All and false gives ApplicationMode.Offline; both values
            // are fixed once constructed.
            Mode = isLiveMode ? ApplicationMode.All : ApplicationMode.Offline;
        }

        public bool IsLiveMode { get; }

        public ApplicationMode Mode { get; }
    }
}
