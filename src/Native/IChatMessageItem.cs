/*
 * The shape of one chat message for display: sender names, text, creation time, avatar image and
 * user group.
 */
using System;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
    public interface IChatMessageItem
    {
        string Names { get; set; }
        string Message { get; set; }
        DateTime CreatedDate { get; set; }
        ImageSource Avatar { get; set; }
        string GroupOfUsers { get; set; }

    }
}
