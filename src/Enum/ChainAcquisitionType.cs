/*
 * Numbers each kind of on-chain read or write. ChainAcquisitionThread switches on the value to
 * choose an EthWeb3Fun call and passes it back with every result; that thread has a case for only
 * ten values, and any other value ends its run without a callback.
 */
using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 链上数据获取/操作类型
    /// None 用于 ChainResultModel.BidType, 表示只更新数据行, 不写入日志(日志只记录 BidType > 0)
    /// </summary>
    public enum ChainAcquisitionType
    {
        None = 0,
        GasPrice = 1,
        ChainBalance = 2,
        TokenBalance = 3,
        BatchChainBalance = 4,
        BatchTokenBalance = 5,
        BatchAllowance = 6,
        Allowance = 7,
        Approve = 8,
        SwapToken = 9,
        ContractErc20Info = 10,
        ContractErc721Info = 11,
        UnitDecimal = 12,
        SendEth = 13,
        SendErc20 = 14,
        SendErc721 = 15,
        EstimateSendEth = 16,
        EstimateSendErc = 17,
        EstimateTransfer = 18,
        EstimateTransferFrom = 19,
        EstimateSwap = 20,
        TokenTransfer = 21,
        TokenTransferFrom = 22,
        AccountNonce = 23,
        DexFactory = 24,
    }
}
