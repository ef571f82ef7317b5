using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base
{
    /// <summary>
    /// Raises PropertyChanged for setters that go through ChangeAndNotify.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and raises PropertyChanged with the calling property's name when the value changed.
        /// </summary>
        protected void ChangeAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
