/*
 * Holds the current company, warehouse and user as settable state, and declares a delegate type
 * for server-check events.
 */
using System;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Xamarin.Forms;
using static System.String;

namespace Evtetro.WMS.Desktop.Services
{
    public delegate void CheckForServerEvent(object o, CheckForServerEventArgs e);

    public interface IDeviceSettings
    {
        Company CurrentCompany { get; set; }
        Warehouse CurrentWarehouse { get; set; }
        MFUser CurrentUser { get; set; }
    }
}
