/*
 * Nested enums on the partial EvtetroApplication page class give fixed integer codes for costing
 * methods, automatic lot/serial schemes, labor time dilutions and label print targets.
 */
namespace Evtetro.WMS.Desktop
{
    using System.Dynamic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Microsoft.AspNet.SignalR.Client;
    using Microsoft.AspNet.SignalR.Client.Transports;
    using MyToolkit.Mvvm;
    using RestSharp;
    using Xamarin.Essentials;
    using ImageCircle.Forms.Plugin.Abstractions;
    using Newtonsoft.Json;

    public partial class EvtetroApplication : MyContentPage
    {
        /// <summary>
        /// Every member has an explicit value, so the numbers stay stable if members are reordered,
        /// and None takes 0, the enum default.
        /// </summary>
        public enum CostingMethod
        {
            None = 0,
            Actual = 1,
            Budget = 2,
            Standard = 3
        }
        public enum MakeToStockAutoLotSerial
        {
            None = 0,
            WorkTicket = 1,
            Sequence = 2,
            WorkTicketSequence = 3,
            JulianDate = 4,
            IncrementLSOverWT = 5
        }

        public enum LaborTimeDilutions
        {
            None = 0,
            Batch = 1,
            Split = 2,
            SplitAutoOut = 3
        }

        /// <summary>
        /// This enum has no None member, so 0 is Pallet and an unset value means Pallet.
        /// </summary>
        public enum PrintLabelType
        {
            Pallet = 0,
            Item = 1,
            Both= 2
        }
    }
}
