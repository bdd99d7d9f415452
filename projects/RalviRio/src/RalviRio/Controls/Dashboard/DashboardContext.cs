using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    /// <summary>
    /// What the elements of one dashboard share: the control that shows them and the columns its rows line up in
    /// (column 0: the descriptions, column 1: the values).
    /// </summary>
    internal sealed class DashboardContext
    {
        public DashboardContext(Control owner)
        {
            Owner = owner;
        }

        public Control Owner { get; private set; }

        public int GetColumnWidth(int column)
        {
            return column == 0 ? DpiScaler.Apply(220) : DpiScaler.Apply(300);
        }

        public int GetColumnPadding(int column)
        {
            int padding = DpiScaler.Apply(16);
            for (int i = 0; i < column; i++)
            {
                padding += GetColumnWidth(i) + DpiScaler.Apply(8);
            }
            return padding;
        }
    }
}
