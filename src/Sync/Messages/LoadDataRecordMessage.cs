/*
 * Immutable message carrying a record count, with optional message and progress text that both
 * default to an empty string.
 */
using System;

namespace Evtetro.WMS.Sync.Messages
{
    public class LoadDataRecordMessage
    {
        public readonly int Count;
        public readonly string Message;
        public readonly string Progress;

        public LoadDataRecordMessage(int count, string message = "", string progress = "")
        {
            Count = count;
            Message = message;
            Progress = progress;
        }        
    }
}
