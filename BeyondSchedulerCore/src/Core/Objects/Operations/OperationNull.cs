/*
 * Placeholder operation with an empty GUID, shown as the "< Select Task >" prompt.
 */
using System;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationNull:OperationBase
    {
        public OperationNull()
            :base("Task Does not Exist", "< Select Task >", Guid.Empty)
        {
        }
    }
}
