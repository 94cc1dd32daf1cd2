using System.ComponentModel;

namespace Kindlian.Controls
{
    /// <summary>
    /// One column of the books list as stored in Settings.ColumnsSettings (JSON).
    /// </summary>
    public struct ColumnInfo
    {
        public string PropertyPath { get; set; }

        public ListSortDirection? SortDirection { get; set; }
    }
}
