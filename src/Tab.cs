using System;

namespace ActionRunner
{
    /// <summary>
    /// A row of the Tabs table: one tab of action buttons.
    /// </summary>
    public class Tab
    {
        public int TabID { get; set; }
        public String Name { get; set; }
        public Boolean IsActive { get; set; }
        public int Order { get; set; }
        public Boolean IsLocked { get; set; }
    }
}
