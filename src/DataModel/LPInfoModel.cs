/*
 * Plain holder for one liquidity pool's pair address, its two cross prices and its two reserve
 * amounts, with no logic of its own.
 */
using System;

namespace Web3Tool.DataModel
{
    /// <summary>
    /// LP池子信息(池子地址、价格、储备量), 由 LPSwapThread.setLPAddress / setPriceReserves 更新
    /// </summary>
    public class LPInfoModel
    {
        /// <summary>
        /// A new instance has a null address and all four numbers at 0, which by the price rule
        /// below reads as not yet fetched.
        /// </summary>
        public LPInfoModel()
        {
        }

        /// <summary>
        /// Setters here raise no key-value change notifications, unlike the exported properties of
        /// LPPutUpModel.
        /// </summary>
        private string address;
        /// <summary>
        /// 池子(Pair)地址
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        private decimal tokenAPrice;
        /// <summary>
        /// TokenA价格(以TokenB计), 0 表示还没有获取到
        /// </summary>
        public decimal TokenAPrice
        {
            get { return tokenAPrice; }
            set { tokenAPrice = value; }
        }

        private decimal tokenBPrice;
        /// <summary>
        /// TokenB价格(以TokenA计)
        /// </summary>
        public decimal TokenBPrice
        {
            get { return tokenBPrice; }
            set { tokenBPrice = value; }
        }

        private decimal tokenAReserves;
        /// <summary>
        /// 池子中TokenA储备量
        /// </summary>
        public decimal TokenAReserves
        {
            get { return tokenAReserves; }
            set { tokenAReserves = value; }
        }

        private decimal tokenBReserves;
        /// <summary>
        /// 池子中TokenB储备量
        /// </summary>
        public decimal TokenBReserves
        {
            get { return tokenBReserves; }
            set { tokenBReserves = value; }
        }
    }
}
