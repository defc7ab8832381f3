using System;
using Com.Cognex.Dataman.Sdk;

namespace Evtetro.WMS.Desktop
{
    /// <summary>Receives the reader's answer to "GET DEVICE.TYPE" and hands the device name on.</summary>
    public class DeviceTypeListener : Java.Lang.Object, DataManSystem.IOnResponseReceivedListener
    {
        private Action<string> _responseAction;

        public void SetResponseAction(Action<string> action)
        {
            _responseAction = action;
        }

        public void OnResponseReceived(DataManSystem dataManSystem, DmccResponse response)
        {
            _responseAction?.Invoke(response?.PayLoad);
        }
    }
}
