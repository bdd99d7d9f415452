/// <summary>
/// Visual button states; Normal is the zero default value.
/// </summary>
internal enum ButtonState
{
    Normal = 0,
    Pressed = 1,
    Tracking = 2,
    Disabled = 3,
    Checked = 4
}
