// Stand-in for the AutoMate host: the base of every binder (a step's settings) and the context it is loaded in.
using System.ComponentModel;

namespace AutoMate.Utilities.UI
{
    public class GenericBinder : INotifyPropertyChanged
    {
        private string _SessionName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SessionName { get { return _SessionName; } set { _SessionName = value; RaisePropertyChanged("SessionName"); } }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Load(Plugins.AmlParam p, IContext context)
        {
        }

        public virtual void Save(Plugins.AmlParam p, IContext context)
        {
        }
    }
}
