/*
 * A model that raises property-change notifications and takes keyboard hotkey events.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace SmartMovie
{
    public interface IDeskTopEditModel: IModel, INotifyPropertyChanged
    {
        void DoHotKey(KeyEventArgs e);
    }
}
