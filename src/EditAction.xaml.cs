/*
 * Lets the user pick an action set, list that set's actions, and drag one of them out as an
 * ActionItem. The constructor fills the set list from the helper. Choosing a set refills the
 * action list. Holding the left button over a selected action starts a copy drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActionRunner
{
    /// <summary>
    /// Interaction logic for EditAction.xaml
    /// </summary>
    public partial class EditAction : Window
    {
        private PhotoshopHelper psHelper = new PhotoshopHelper();

        public EditAction()
        {
            InitializeComponent();
            ActionSetList.ItemsSource = psHelper.GetActionSets();
        }

        private void ActionSetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each time the set selection changes, the action list is replaced with the actions of
            // the newly selected set.
            ActionList.ItemsSource = psHelper.GetActionsFromSet((string)ActionSetList.SelectedItem);
        }

        /// <summary>
        /// Dragging the selected action hands an ActionItem to the button it is dropped on.
        /// </summary>
        private void ActionList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && ActionList.SelectedItem != null)
            {
                var actionItem = new ActionItem()
                {
                    ActionName = (string)ActionList.SelectedItem,
                    ActionSetName = (string)ActionSetList.SelectedItem
                };
                // The data is keyed by the ActionItem type, so a drop target must ask for that
                // type to get the item.
                DragDrop.DoDragDrop(ActionList, new DataObject(typeof(ActionItem), actionItem), DragDropEffects.Copy);
            }
        }
    }
}
