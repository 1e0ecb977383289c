/*
 * Observable collection of QueueItem objects that adds nothing beyond its base class.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace ActionRunner
{
    // Note ObservableCollection derives from Collection

    public class QueueList : ObservableCollection<QueueItem>
    {
        public QueueList()
            : base()
        {

        }
    }


}
