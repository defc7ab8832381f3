/*
 * A packing line that a view binds to. Each editable property stores its value and raises
 * PropertyChanged so the view refreshes; some setters also raise the names of the computed
 * properties that depend on them. ItemImage builds an image source from the device's web address,
 * port and company code, and sets ImageWidth while doing so. DoAction hands out a delegate that
 * posts a "PackingLineUpdated" message on the main thread, with this line as sender.
 */
using System;
using Evtetro.WMS.Desktop.Services;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PackingLine : System.ComponentModel.INotifyPropertyChanged
    {
        public string Id { get; set; }

        private string itemCode;
        public string ItemCode
        {
            get { return this.itemCode; }
            set
            {
                this.itemCode = value;
                this.OnPropertyChanged("ItemCode");
                // ItemImage and ItemIsVisible are computed, so changing the item code raises them
                // too and bindings re-read them.
                this.OnPropertyChanged("ItemImage");
                this.OnPropertyChanged("ItemIsVisible");
            }
        }

        private string itemCodeDesc;
        public string ItemCodeDesc
        {
            get { return this.itemCodeDesc; }
            set
            {
                this.itemCodeDesc = value;
                this.OnPropertyChanged("ItemCodeDesc");
            }
        }

        private int imageWidth;
        /// <summary>
        /// Setting this raises no PropertyChanged. It is assigned while ItemImage is read, so its
        /// value is current only after that getter has run.
        /// </summary>
        public int ImageWidth { get { return imageWidth; } set { imageWidth = value; } }

        private string imageFile;
        public string ImageFile
        {
            get { return this.imageFile; }
            set
            {
                imageFile = value;
                this.OnPropertyChanged("ImageFile");
                // ItemImage depends on the file name, so its change is raised here as well.
                this.OnPropertyChanged("ItemImage");
            }
        }

        public ImageSource ItemImage
        {
            get
            {
                // With no file name there is no image: null is returned and ImageWidth is left as
                // it was.
                if (string.IsNullOrEmpty(this.ImageFile))
                {
                    return null;
                }
                else
                {
                    // Missing setup values fall back to "localhost" and port "50000". The file
                    // name goes in as the id query value, together with the current company code.
                    string baseURL = DeviceSettings.DefaultSetup.WebAddress ?? "localhost";
                    string port = DeviceSettings.DefaultSetup.Port ?? "50000";
                    Uri imageUrl = new Uri(String.Format("https://{0}:{1}/api/item/GetImage?id={2}&companyCode={3}", baseURL, port, ImageFile, DeviceSettings.CurrentCompanyCode));
                    // Width is 40 when the profile allows images to load automatically, else 0,
                    // and it is worked out again on every read.
                    ImageWidth = 40;
                    if (!DeviceSettings.CurrentProfile.AllowAutoLoadItemImage)
                        ImageWidth = 0;

                    // Each read returns a new source, with caching on and a validity of 30 days.
                    return new UriImageSource
                    {
                        Uri = imageUrl,
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(30, 0, 0, 0)
                    };
                }
            }
        }

        public bool ItemIsVisible
        {
            // Read live from the current profile; only the ItemCode setter raises a change for it.
            get { return DeviceSettings.CurrentProfile.AllowAutoLoadItemImage; }
        }

        private decimal qtyAllocated;
        public decimal QtyAllocated
        {
            get { return this.qtyAllocated; }
            set
            {
                this.qtyAllocated = value;
                this.OnPropertyChanged("QtyAllocated");
            }
        }

        private string lotSerialNo;
        public string LotSerialNo
        {
            get { return this.lotSerialNo; }
            set
            {
                this.lotSerialNo = value;
                this.OnPropertyChanged("LotSerialNo");
            }
        }

        private string binLocation;
        public string BinLocation
        {
            get { return this.binLocation; }
            set
            {
                this.binLocation = value;
                this.OnPropertyChanged("BinLocation");
            }
        }

        private string lineKey;
        public string LineKey
        {
            get { return this.lineKey; }
            set
            {
                this.lineKey = value;
                this.OnPropertyChanged("LineKey");
            }
        }

        private decimal qtyScanned;
        public decimal QtyScanned
        {
            get { return this.qtyScanned; }
            set
            {
                this.qtyScanned = value;
                this.OnPropertyChanged("QtyScanned");
            }
        }

        private string packageNo;
        public string PackageNo
        {
            get { return this.packageNo; }
            set
            {
                this.packageNo = value;
                this.OnPropertyChanged("PackageNo");
            }
        }

        private bool isFocused;
        public bool IsFocused
        {
            get { return this.isFocused; }
            set
            {
                this.isFocused = value;
                OnPropertyChanged("IsFocused");
            }
        }

        private string valuation;
        public string Valuation
        {
            get { return this.valuation; }
            set
            {
                this.valuation = value;
                OnPropertyChanged("Valuation");
            }
        }

        /// <summary>
        /// The properties from here down are plain auto-properties and raise no PropertyChanged.
        /// </summary>
        public string HeaderKey { get; set; }

        public string DetailKey { get; set; }

        public string DistributionKey { get; set; }

        public string ParentId { get; set; }

        public decimal QtyAllocatedOrg { get; set; }

        public string WarehouseCode { get; set; }

        public string UOM { get; set; }

        /// <summary>
        /// Each read builds a new delegate. Invoking it queues the message on the main thread and
        /// returns at once, so subscribers run later and must subscribe with PackingLine as the
        /// sender type.
        /// </summary>
        public Action DoAction
        {
            get
            {
                return delegate
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(this, "PackingLineUpdated");
                    });
                };
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
