// Stands in for the warehouse application's CollectingEventArgs.
using System;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class CollectingEventArgs : EventArgs
    {
        public FieldCompletion Command { get; set; }
        public WizardPage HandlingPage { get; set; }
    }
}
