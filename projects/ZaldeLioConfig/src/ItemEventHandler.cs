/// <summary>
/// Event delegate that takes a sender and ItemEventArgs, in the standard pattern.
/// </summary>
internal delegate void ItemEventHandler(object sender, ItemEventArgs e);
