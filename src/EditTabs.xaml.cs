/*
 * Lets the user view, add, edit, delete and reset tabs kept in an entity context. One context
 * lives as long as the window, and every handler reads and saves through it. LoadTabs queries the
 * tabs by Order and binds a fresh collection to the grid. The load handler queues LoadTabs at
 * Background priority, and row edits queue a reload after saving. Delete reloads at once, and
 * reset removes the tab's buttons but does not reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ActionRunner
{
    /// <summary>
    /// Interaction logic for EditTabs.xaml
    /// </summary>
    public partial class EditTabs : Window
    {

        /// <summary>
        /// Entities read from this context are tracked by it, so changes made to them here are
        /// written by the next SaveChanges.
        /// </summary>
        ActionRunnerEntities actionRunnerEntities = new ActionRunnerEntities();
        private Window1 owner;

        public EditTabs()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if Owner is set to a window that is not a Window1; a null Owner
            // gives null.
            owner = (Window1)Owner;

            // Invoke the dispatcher to do the work. We want the work
            // to have a lower priority.
            DispatcherOperation op = Dispatcher.BeginInvoke(DispatcherPriority.Background, new LoadTabsDelegate(LoadTabs));
            while (op.Status == DispatcherOperationStatus.Executing) // Wait until done
            { };
        }

        ObservableCollection<Tab> tabItems = null;
        private delegate void LoadTabsDelegate();
        private void LoadTabs()
        {
            // A new collection each call means the grid drops the old rows rather than merging
            // with them.
            tabItems = new ObservableCollection<Tab>();

            var orderedTabs = from t in actionRunnerEntities.Tabs orderby t.Order select t;

            foreach (Tab tab in orderedTabs.ToList())
            {
                tabItems.Add(tab);
            }

            dataGrid.ItemsSource = tabItems;
            dataGrid.Refresh();
        }

        private delegate void LoadSubActionsDelegate(string str);


        private void TabList_Drop(object sender, DragEventArgs e)
        {


        }



        /// <summary>
        /// Rows the user adds in the grid are not yet saved and have TabID below 1, usually 0.
        /// These are copied into a new Tab with the next id. Existing rows are updated in place on
        /// the stored entity.
        /// </summary>
        private void dataGrid_RowEditEnding(object sender, Microsoft.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            Tab rowTab = (Tab)e.Row.Item;
            Tab tab = new Tab();

            if (rowTab.TabID < 1)
            {

                tab.TabID = actionRunnerEntities.Tabs.NextId(i => i.TabID);
                tab.Name = rowTab.Name;
                tab.IsActive = rowTab.IsActive;
                // With 3 rows in the grid, the new tab gets Order 3, which places it after those
                // rows when the grid reloads by Order.
                tab.Order = dataGrid.Items.Count;

                actionRunnerEntities.AddToTabs(tab);

            }
            else
            {
                // First throws if no stored tab has this id.
                tab = (from t in actionRunnerEntities.Tabs where t.TabID == rowTab.TabID select t).First();
                tab.Name = rowTab.Name;
                tab.IsActive = rowTab.IsActive;
            }

            actionRunnerEntities.SaveChanges();
            // Reloading rebuilds the grid from the database in Order order, so it shows what was
            // stored. It runs once the grid has ended the edit, as the source can't be replaced
            // during it.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new LoadTabsDelegate(LoadTabs));

        }

        private void Button_DeleteTab_Click(object sender, RoutedEventArgs e)
        {
            Tab tab = dataGrid.SelectedItem as Tab;

            if (tab == null)
            {
                MessageBox.Show("A Tab is not selected. Please select a Tab to delete.");
                return;
            }

            // Locked tabs are kept; only unlocked ones are removed and saved.
            if (!tab.IsLocked)
            {
                actionRunnerEntities.DeleteObject(tab);
                actionRunnerEntities.SaveChanges();
                // Runs directly, as no row edit is in progress here.
                LoadTabs();
            }
            else
            {
                MessageBox.Show("This is an imported Tab. Imported tabs cannot be deleted, however they can be hidden.");
            }
        }

        private void Button_ResetTab_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No selection gives null here, and a non-Tab selection throws on the cast. Both
                // end in the catch below, which then shows the selection message.
                Tab tab = (Tab)dataGrid.SelectedItem;

                if (!tab.IsLocked)
                {
                    // Reset removes every Button with this TabID but keeps the tab row itself.
                    var buttons = from b in actionRunnerEntities.Buttons where b.TabID == tab.TabID select b;

                    foreach (ActionRunner.Button buttonitem in buttons.ToList())
                    {
                        actionRunnerEntities.DeleteObject(buttonitem);
                    }

                    // A single save writes all the queued button deletions together.
                    actionRunnerEntities.SaveChanges();
                    MessageBox.Show("Tab has been reset.");
                }
                else
                {
                    MessageBox.Show("This is an imported Tab. Imported tabs cannot be modified, however they can be hidden.");
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(dataGrid.SelectedItem is Tab ? exception.Message : "A Tab is not selected. Please select a Tab to reset.");
            }
        }
    }
}
