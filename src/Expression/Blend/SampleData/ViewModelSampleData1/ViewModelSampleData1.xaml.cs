using System;
using System.ComponentModel;
using System.Windows;

namespace Expression.Blend.SampleData.ViewModelSampleData1
{
// To significantly reduce the sample data footprint in your production application, you can set
// the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
#if DISABLE_SAMPLE_DATA
	internal class ViewModelSampleData1 { }
#else

    public class ViewModelSampleData1 : INotifyPropertyChanged
    {
#pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ViewModelSampleData1()
        {
            try
            {
                Uri resourceLocater = new Uri("/ConfigMgr Portal Installer;component/SampleData/ViewModelSampleData1/ViewModelSampleData1.xaml", System.UriKind.RelativeOrAbsolute);
                System.Windows.Application.LoadComponent(this, resourceLocater);
            }
            catch (Exception)
            {
            }
        }
    }
#endif
}
