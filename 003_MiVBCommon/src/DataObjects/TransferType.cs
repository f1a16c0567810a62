/*
 * Transfer kind of a call; None is 0 and marks no transfer.
 */
namespace MiVBCommon.DataObjects

{
    public enum TransferType
    {
        None,
        SupervisedTransfer,
        UnsupervisedTransfer,
        Conference,
        PathUnavailable,
        Interflow,
        Requeue
    }
}
