/*
 * A source that exposes top-level tree node infos.
 */
using System.Collections.Generic;

internal interface ITreeSource
{
    IEnumerable<ITreeNodeInfo> NodeInfos { get; }
}
