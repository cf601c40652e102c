using System.ComponentModel;
using System.Windows;
using System;

namespace Expression.Blend.DataStore.DataStore
{
// To significantly reduce the sample data footprint in your production application, you can set
// the DISABLE_DATA_STORE conditional compilation constant and disable sample data at runtime.
#if DISABLE_DATA_STORE
	internal class DataStore { }
#else

    public class DataStore : INotifyPropertyChanged
    {
    #pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
    #pragma warning restore 67

        public void FirePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DataStore()
        {
            try
            {
                Uri resourceLocater = new Uri("/ConfigMgr Portal Installer;component/DataStore/DataStore/DataStore.xaml", System.UriKind.Relative);
                if (Application.GetResourceStream(resourceLocater) != null)
                {
                    DataStoreGlobalStorage.Singleton.Loading = true;
                    System.Windows.Application.LoadComponent(this, resourceLocater);
                    DataStoreGlobalStorage.Singleton.Loading = false;
                    DataStoreGlobalStorage.Singleton.Register(this);
                }
            }
            catch
            {
            }
        }
    }
#endif
}
