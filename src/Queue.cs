using System;

namespace ActionRunner
{
    /// <summary>
    /// A row of the Queues table: one image or folder waiting to run through its button's action.
    /// </summary>
    public class Queue
    {
        public int QueueID { get; set; }
        public decimal ButtonID { get; set; }
        public String ImageName { get; set; }
        public String OriginalPath { get; set; }
        public Boolean IsPSD { get; set; }
        public Boolean IsCopy { get; set; }
        public Boolean IsDirectory { get; set; }
    }
}
