/*
 * Stacks a group's title, picture and optional description below a given control, using DPI-scaled
 * spacing.
 */
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

internal static class LayoutHelper
{
    public static readonly int ButtonTopOffsetFromTextBox = DpiScaler.Apply(-2);

    public static readonly int LabelTopOffsetFromTextBox = DpiScaler.Apply(3);

    public static void LayoutGroupParts(Control above, int spacingVertical, GroupLabel title, PictureBox picture,
        MSLabel description)
    {
        // With no control above, the title keeps its current Top and only the parts below it move.
        if (above != null)
        {
            title.Top = above.Bottom + spacingVertical;
        }

        picture.Top = title.Bottom + DpiScaler.Apply(12);
        if (description != null)
        {
            description.Top = picture.Top;
            SetLabelHeight(description);
        }
    }

    public static void SetLabelHeight(MSLabel label)
    {
        // Keeps the label's width and takes the height its text needs at that width.
        label.Height = label.GetPreferredSize(new Size(label.Width, -1)).Height;
    }
}
