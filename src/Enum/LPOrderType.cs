using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 挂单委托类型, 数值与 OrderTypeConverter 的文字一致
    /// 市价委托(1)买卖共用: 买单线程按 LPFastBuy 处理, 卖单线程按 LPFastSell 处理
    /// </summary>
    public enum LPOrderType
    {
        /// <summary>
        /// LPFastBuy and LPFastSell share the value 1. ToString and switch cases cannot tell them
        /// apart; the buy or sell thread decides.
        /// </summary>
        LPFastBuy = 1,          //市价委托
        LPFastSell = 1,         //市价委托
        LPStopLimit = 2,        //限价委托
        LPOpenBook = 16,        //市价委托-全仓买入
        LPOpenBookSell = 17,    //市价委托-清仓卖出
    }
}
