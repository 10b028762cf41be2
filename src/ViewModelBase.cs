/*
 * Base for the view models: `RaisePropertyChanged` tells bindings that the named property changed,
 * so the name passed must match the property exactly. `IsBusy` is a shared notifying flag.
 */
using System.ComponentModel;

namespace DorneVel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a subscriber leaves in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
    }
}
