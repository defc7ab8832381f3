/*
 * A LookupCell that keeps delete and edit handlers given at construction. Its layout is the base
 * LookupCell layout.
 */
using System;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Controls
{
    public class ReviewLookupCell : LookupCell
    {
        EventHandler<ItemTappedEventArgs> _deleteAction;
        EventHandler<ItemTappedEventArgs> _editAction;

        public ReviewLookupCell(EventHandler<ItemTappedEventArgs> deleteAction, EventHandler<ItemTappedEventArgs> editAction)
            : base()
        {
            _deleteAction = deleteAction;
            _editAction = editAction;
        }
    }
}
