using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 批量转账类型
    /// </summary>
    public enum BatchTransferType
    {
        /// <summary>
        /// One sender to many receivers, versus many senders collected into one.
        /// </summary>
        BatchTransfer = 0,  //一对多批量转账
        BatchToSingle = 1,  //多对一归集
    }
}
