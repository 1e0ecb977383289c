/*
 * Plain serializable record for one action button, holding its action and set names, image,
 * stop-step and lock flags. The constructor fills placeholder defaults, sets ButtonID to -1 and
 * leaves ImagePath null.
 */
using System;
using System.Windows.Controls;

namespace ActionRunner
{
    [Serializable]
    public class ActionItem
    {
        public ActionItem()
        {
            this.ActionName = "Add Your Action";
            this.ActionSetName = String.Empty;
            this.IsStopStep = false;
            this.Image = new Image();
            this.ButtonID = -1;
            this.IsLocked = false;
        }

        public long ButtonID { get; set; }
        public String ActionName { get; set; }
        public String ActionSetName { get; set; }
        public Image Image { get; set; }
        public String ImagePath { get; set; }
        public Boolean IsStopStep { get; set; } 
        public Boolean IsLocked { get; set; }
    }
}
