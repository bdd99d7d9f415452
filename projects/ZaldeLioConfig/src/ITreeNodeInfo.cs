/*
 * Describes a tree node that loads lazily: ChildrenLoaded separates having children from having
 * fetched them.
 */
using System.Collections.Generic;

internal interface ITreeNodeInfo
{
    string Text { get; }
    string ImageKey { get; }
    object UnderlyingObject { get; }
    bool HasChildren { get; }
    bool ChildrenLoaded { get; }
    IEnumerable<ITreeNodeInfo> Children { get; }
}
