/*
 * Base class that lets derived models raise PropertyChanged for a named property.
 */
using System.ComponentModel;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
