/*
 * Message filter options: skip unread messages, with a support flag, and nullable cut-off dates,
 * each paired with a variable string.
 */
using System;

internal interface IMessageFilterOptions
{
    bool ExcludeUnRead { get; set; }
    bool ExcludeUnReadSupported { get; }
    DateTime? CutOffDate { get; set; }
    string CutOffDateVariable { get; set; }
    DateTime? CutOffBeforeDate { get; set; }
    string CutOffBeforeDateVariable { get; set; }
}
