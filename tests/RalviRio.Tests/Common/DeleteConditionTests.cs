using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>A profile's delete condition is stored as text: the M38 upgrade's "after-import" and the dialog's periods read back.</summary>
    public class DeleteConditionTests
    {
        [Fact]
        public void ReadsBackWhatTheUpgradeAndTheDialogStore()
        {
            Assert.Equal(DeletionTiming.ImmediatelyAfterImport, DeleteCondition.Deserialize("after-import").Type);
            Assert.Equal(DeletionTiming.None, DeleteCondition.Deserialize(null).Type);
            Assert.Null(DeleteCondition.None.Serialize());

            DeleteCondition olderThan = DeleteCondition.Deserialize(new DeleteCondition(DeletionTiming.IfOlderThan, DateInterval.Month, 6).Serialize());
            Assert.Equal(DeletionTiming.IfOlderThan, olderThan.Type);
            Assert.Equal(DateInterval.Month, olderThan.Interval);
            Assert.Equal(6, olderThan.Number);
        }
    }
}
