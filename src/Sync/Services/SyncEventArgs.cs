/*
 * Sync result notifications carry a success flag and a message, which are set once at
 * construction.
 */
using System;

namespace Evtetro.WMS.Sync.Services
{
    public delegate void SyncEvent(object sender, SyncEventArgs e);

    public class SyncEventArgs : EventArgs
    {
        public readonly bool Result;
        public readonly string Message;

        public SyncEventArgs(bool result, string message)
        {
            Result = result;
            Message = message;
        }        
    }
}
