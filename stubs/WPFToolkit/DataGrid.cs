// Stand-in for the WPF Toolkit's DataGrid, which NuGet does not serve: each class hands on to the
// framework's own System.Windows.Controls DataGrid, which does the work. Only what EditTabs uses.
using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        public DataGrid()
        {
            base.RowEditEnding += (sender, e) =>
            {
                if (RowEditEnding != null)
                {
                    RowEditEnding(this, new DataGridRowEditEndingEventArgs(e.Row));
                }
            };
        }

        public new event EventHandler<DataGridRowEditEndingEventArgs> RowEditEnding;
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
    {
    }

    public class DataGridRowEditEndingEventArgs : EventArgs
    {
        public DataGridRowEditEndingEventArgs(System.Windows.Controls.DataGridRow row)
        {
            Row = row;
        }

        public System.Windows.Controls.DataGridRow Row { get; private set; }
    }
}
