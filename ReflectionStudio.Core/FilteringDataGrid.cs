using System.Windows.Controls;

namespace Labs.Filtering
{
    /// <summary>
    /// The grid the screens list their tables in.
    /// </summary>
    public class FilteringDataGrid : DataGrid
    {
    }
}
