/*
 * Gives typed access to the Tabs, Buttons and Queues entity sets of one object context. Each set
 * property creates its ObjectSet on the first get and keeps it in its backing field, so later gets
 * on the same context return that same set. The AddTo methods put a new object into the named set,
 * where it stays in the added state until the context saves.
 */
using System.Data.Objects;

namespace ActionRunner
{
    /// <summary>
    /// The data store: tabs, their buttons and the queue, mapped by ActionRunnerModel.csdl, .ssdl
    /// and .msl onto the tables that ActionRunner.sql creates.
    /// </summary>
    public partial class ActionRunnerEntities : ObjectContext
    {
        /// <summary>
        /// The connection string is looked up by name in the application's configuration, and the
        /// second argument names the default entity container.
        /// </summary>
        public ActionRunnerEntities()
            : base("name=ActionRunnerEntities", "ActionRunnerEntities")
        {
        }

        public ObjectSet<Tab> Tabs
        {
            get
            {
                if ((_Tabs == null))
                {
                    _Tabs = base.CreateObjectSet<Tab>("Tabs");
                }
                return _Tabs;
            }
        }
        private ObjectSet<Tab> _Tabs;

        public ObjectSet<Button> Buttons
        {
            get
            {
                if ((_Buttons == null))
                {
                    _Buttons = base.CreateObjectSet<Button>("Buttons");
                }
                return _Buttons;
            }
        }
        private ObjectSet<Button> _Buttons;

        public ObjectSet<Queue> Queues
        {
            get
            {
                if ((_Queues == null))
                {
                    _Queues = base.CreateObjectSet<Queue>("Queues");
                }
                return _Queues;
            }
        }
        private ObjectSet<Queue> _Queues;

        public void AddToTabs(Tab tab)
        {
            base.AddObject("Tabs", tab);
        }

        public void AddToButtons(Button button)
        {
            base.AddObject("Buttons", button);
        }

        public void AddToQueues(Queue queue)
        {
            base.AddObject("Queues", queue);
        }
    }
}
