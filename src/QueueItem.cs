using System;
using System.Windows.Media.Imaging;

namespace ActionRunner
{
    /// <summary>
    /// One queued image as the queue list shows it, filled by Window1.LoadQueue.
    /// </summary>
    public class QueueItem
    {
        public int QueueID { get; set; }
        public String ActionName { get; set; }
        public String ActionSetName { get; set; }
        public String OriginalLocation { get; set; }
        public String ImageType { get; set; }
        public String ImageName { get; set; }
        public String ImagePath { get; set; }
        public String CopyMethod { get; set; }
        public String SaveMethod { get; set; }
        public BitmapImage Image { get; set; }
    }
}
