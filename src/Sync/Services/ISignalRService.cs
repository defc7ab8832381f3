using Microsoft.AspNet.SignalR.Client;
using Evtetro.WMS.Sync.Model;
using Xamarin.Forms;

namespace Evtetro.WMS.Sync.Services
{
    /// <summary>
    /// The argument is the SignalR client's ConnectionState.
    /// </summary>
    public delegate void ConnectionStateChangedDelegate(object sender, ConnectionState e);


}
