using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// LP信息线程类型
    /// </summary>
    public enum LPInfoType
    {
        /// <summary>
        /// Selects which pool data the LP info thread fetches.
        /// </summary>
        LPAddress = 0,  //池子地址
        LPPrice = 1,    //池子价格
        LPReserves = 2, //池子储备量
    }
}
