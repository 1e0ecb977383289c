using System;

namespace ActionRunner
{
    /// <summary>
    /// A row of the Buttons table: the action assigned to one slot of a tab. Button 0 is the Auto
    /// Opener's and sits on no tab.
    /// </summary>
    public class Button
    {
        public int ButtonID { get; set; }
        public int TabID { get; set; }
        public int Order { get; set; }
        public String Action { get; set; }
        public String ActionSet { get; set; }
        public Boolean IsStopStep { get; set; }
        public Boolean IsAutoOpen { get; set; }
    }
}
