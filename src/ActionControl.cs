using System.Windows;
using System.Windows.Controls;

namespace ActionRunner
{
    /// <summary>
    /// One button of a tab's grid: the action's icon above its name. Drops land on the icon, whose
    /// parent StackPanel is this control's Content.
    /// </summary>
    public class ActionControl : UserControl
    {
        public ActionControl(int groupIndex, int buttonIndex, ActionItem actionItem)
        {
            GroupIndex = groupIndex;
            ButtonIndex = buttonIndex;
            ActionItem = actionItem;
            GenerateButton();
        }

        public int GroupIndex { get; private set; }
        public int ButtonIndex { get; private set; }
        public ActionItem ActionItem { get; set; }

        /// <summary>
        /// Builds the content anew from ActionItem.
        /// </summary>
        public void GenerateButton()
        {
            var panel = new StackPanel();
            ActionItem.Image.Width = 64;
            ActionItem.Image.Height = 64;
            ActionItem.Image.AllowDrop = true;
            panel.Children.Add(ActionItem.Image);
            panel.Children.Add(new TextBlock()
            {
                Text = ActionItem.ActionName,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center
            });
            Content = panel;
        }
    }
}
