using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// LP交易线程类型
    /// </summary>
    public enum LPSwapType
    {
        GrabLPSwapBuy = 0,      //抢单买入
        GrabLPSwapSell = 1,     //抢单卖出
        DexAutoLPSwapBuy = 2,   //Dex自动买入
        DexAutoLPSwapSell = 3,  //Dex自动卖出
        /// <summary>
        /// Not a trade type: this slot holds the thread heartbeat time.
        /// </summary>
        AliveTime = 4,          //线程心跳时间
    }
}
