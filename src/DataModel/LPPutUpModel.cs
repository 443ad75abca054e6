/*
 * One buy or sell order shown as a row of the order table, holding its account, swap settings,
 * limits, counters, balances and timestamps. Each property marked Export wraps its assignment in
 * WillChangeValue and DidChangeValue with the same key, so Cocoa key-value observers and bindings
 * see every change; the unexported properties are plain fields that raise nothing. The class only
 * stores values: it validates nothing, keeps no two fields in step and runs no trading itself, so
 * callers own every state change.
 */
using System;
using Foundation;
using Web3Tool.Enum;

namespace Web3Tool.DataModel
{
    /// <summary>
    /// LP挂单(买单/卖单)信息, 挂单表格的一行
    /// </summary>
    [Register("LPPutUpModel")]
    public class LPPutUpModel : NSObject
    {
        /// <summary>
        /// Write exported values through their properties rather than these fields, since only the
        /// setters send change notifications.
        /// </summary>
        private int sequence;
        private string putUpId;
        private string name;
        private string address;
        /// <summary>
        /// Account and SwapEntity start as empty objects so a new row never holds null, though
        /// their setters still accept null.
        /// </summary>
        private AccountModel account = new AccountModel();
        private SwapModel swapEntity = new SwapModel();
        /// <summary>
        /// Both states start as TransState.Ready cast to int; the setters take any int, so values
        /// outside TransState are stored as given.
        /// </summary>
        private int state = (int)TransState.Ready;
        private int secondState = (int)TransState.Ready;
        /// <summary>
        /// A new order defaults to LPOrderType.LPFastBuy with isBuy true, and swapType defaults to
        /// 0, the token-for-token path.
        /// </summary>
        private int orderType = (int)LPOrderType.LPFastBuy;
        private int swapType;
        private string buyOrSell;
        private bool isBuy = true;
        /// <summary>
        /// isAllBuy and isAllSell start false and are independent; this class does not keep them
        /// exclusive or tied to isBuy.
        /// </summary>
        private bool isAllBuy;
        private bool isAllSell;
        /// <summary>
        /// Amounts and price start as an NSDecimalNumber of 0, an object, so exported getters hand
        /// no null to a bound view unless a caller sets one.
        /// </summary>
        private NSDecimalNumber amountA = new NSDecimalNumber(0);
        private NSDecimalNumber amountB = new NSDecimalNumber(0);
        private NSDecimalNumber priceA = new NSDecimalNumber(0);
        /// <summary>
        /// Balances and allowances start at -1 so an unqueried value differs from a real zero; code
        /// comparing amounts against them must treat a negative value as unknown first.
        /// </summary>
        private NSDecimalNumber balance = new NSDecimalNumber(-1);
        private NSDecimalNumber tokenABalance = new NSDecimalNumber(-1);
        private NSDecimalNumber tokenBBalance = new NSDecimalNumber(-1);
        private NSDecimalNumber tokenAAllowance = new NSDecimalNumber(-1);
        private NSDecimalNumber tokenBAllowance = new NSDecimalNumber(-1);
        /// <summary>
        /// These decimal values carry no Export and raise no notifications, so only managed code
        /// reads them and bound views never see them change.
        /// </summary>
        private decimal buyPrice;
        private decimal sellPrice;
        private decimal firstPrice;
        private decimal secondPrice;
        private decimal gasPrice;
        /// <summary>
        /// gasLimit and slippage default to 0 and are stored unchecked, including negatives.
        /// </summary>
        private int gasLimit;
        private double slippage;
        /// <summary>
        /// The remaining and done counters are separate fields: neither setter adjusts the other,
        /// so a loop step that decrements one must update the other itself.
        /// </summary>
        private int loopSwapCount;
        private int loopedSwapCount;
        private int secondLoopSwapCount;
        private int secondLoopedSwapCount;
        /// <summary>
        /// Delay and increase sell settings are stored independently; a delay of 0 seconds and a
        /// percent of 0 are accepted here.
        /// </summary>
        private bool isDelaySell;
        private int delaySellSecond;
        private bool isIncreaseSell;
        private decimal increaseSellPercent;
        /// <summary>
        /// Each reserve limit pairs a flag with a decimal floor; the floor is kept even while its
        /// flag is false.
        /// </summary>
        private bool isTokenAReservesLimit;
        private decimal tokenAReservesLimit;
        private bool isTokenBReservesLimit;
        private decimal tokenBReservesLimit;
        /// <summary>
        /// Times are strings, except dealDateTime, a DateTime that this class never derives from
        /// dealTime or syncs with it.
        /// </summary>
        private string aliveTime;
        private string createTime;
        private string startDealTime;
        private string dealTime;
        private DateTime dealDateTime;
        private string secondDealTime;
        private string tranHash;

        /// <summary>
        /// The empty constructor relies on the field initializers for all defaults, and the
        /// NSObject base constructor creates the native object.
        /// </summary>
        public LPPutUpModel()
        {
        }

        /// <summary>
        /// 序号
        /// </summary>
        [Export("Sequence")]
        public int Sequence
        {
            get { return sequence; }
            // The setter does not compare old and new values, so assigning the same number still
            // notifies observers.
            set
            {
                // The key passed to WillChangeValue and DidChangeValue must equal the Export name,
                // or observers bound to Sequence get no notice; the same pairing repeats in every
                // exported setter below.
                WillChangeValue("Sequence");
                sequence = value;
                DidChangeValue("Sequence");
            }
        }

        /// <summary>
        /// 挂单编号
        /// </summary>
        [Export("PutUpId")]
        public string PutUpId
        {
            get { return putUpId; }
            set
            {
                WillChangeValue("PutUpId");
                putUpId = value;
                DidChangeValue("PutUpId");
            }
        }

        /// <summary>
        /// 账户名称
        /// </summary>
        [Export("Name")]
        public string Name
        {
            get { return name; }
            set
            {
                WillChangeValue("Name");
                name = value;
                DidChangeValue("Name");
            }
        }

        /// <summary>
        /// 账户地址
        /// </summary>
        [Export("Address")]
        public string Address
        {
            get { return address; }
            set
            {
                WillChangeValue("Address");
                address = value;
                DidChangeValue("Address");
            }
        }

        /// <summary>
        /// 交易账户(含解密后的私钥)
        /// </summary>
        public AccountModel Account
        {
            // Unexported and unobserved: replacing the account object raises no notification, and
            // Name and Address are not updated from it.
            get { return account; }
            set { account = value; }
        }

        /// <summary>
        /// Swap交易参数
        /// </summary>
        public SwapModel SwapEntity
        {
            // Also unexported, so replacing the swap settings notifies nothing.
            get { return swapEntity; }
            set { swapEntity = value; }
        }

        /// <summary>
        /// 状态: -1 待执行, 见 TransState / IntToStringState
        /// </summary>
        [Export("State")]
        public int State
        {
            get { return state; }
            set
            {
                // Any int is stored as given, so values with no TransState member pass through
                // unchanged.
                WillChangeValue("State");
                state = value;
                DidChangeValue("State");
            }
        }

        /// <summary>
        /// 二次交易(延时/涨幅卖出)状态
        /// </summary>
        [Export("SecondState")]
        public int SecondState
        {
            get { return secondState; }
            set
            {
                // Kept apart from State, so the second leg's progress can change while the first
                // order's state stays as set.
                WillChangeValue("SecondState");
                secondState = value;
                DidChangeValue("SecondState");
            }
        }

        /// <summary>
        /// 委托类型: 默认市价委托, 见 LPOrderType / OrderTypeConverter
        /// </summary>
        [Export("OrderType")]
        public int OrderType
        {
            get { return orderType; }
            set
            {
                // Like the states, this stores the LPOrderType value as an int without checking
                // that it is defined.
                WillChangeValue("OrderType");
                orderType = value;
                DidChangeValue("OrderType");
            }
        }

        /// <summary>
        /// 0=代币换代币(swapExactTokensForTokens), 1=平台币换代币(swapExactEthForTokens)
        /// </summary>
        [Export("SwapType")]
        public int SwapType
        {
            get { return swapType; }
            set
            {
                // Values other than 0 and 1 are stored too; this class does not map them.
                WillChangeValue("SwapType");
                swapType = value;
                DidChangeValue("SwapType");
            }
        }

        /// <summary>
        /// 买/卖
        /// </summary>
        [Export("BuyOrSell")]
        public string BuyOrSell
        {
            get { return buyOrSell; }
            set
            {
                // A free text label kept separately from IsBuy; setting one does not change the
                // other.
                WillChangeValue("BuyOrSell");
                buyOrSell = value;
                DidChangeValue("BuyOrSell");
            }
        }

        /// <summary>
        /// 是否买单
        /// </summary>
        [Export("IsBuy")]
        public bool IsBuy
        {
            get { return isBuy; }
            set
            {
                // Defaults to true, so a row created without setting it counts as a buy.
                WillChangeValue("IsBuy");
                isBuy = value;
                DidChangeValue("IsBuy");
            }
        }

        /// <summary>
        /// 全仓买入
        /// </summary>
        [Export("IsAllBuy")]
        public bool IsAllBuy
        {
            get { return isAllBuy; }
            set
            {
                WillChangeValue("IsAllBuy");
                isAllBuy = value;
                DidChangeValue("IsAllBuy");
            }
        }

        /// <summary>
        /// 清仓卖出
        /// </summary>
        [Export("IsAllSell")]
        public bool IsAllSell
        {
            get { return isAllSell; }
            set
            {
                WillChangeValue("IsAllSell");
                isAllSell = value;
                DidChangeValue("IsAllSell");
            }
        }

        /// <summary>
        /// TokenA数量
        /// </summary>
        [Export("AmountA")]
        public NSDecimalNumber AmountA
        {
            get { return amountA; }
            set
            {
                // The setter accepts null, which replaces the zero default with a null the getter
                // then returns.
                WillChangeValue("AmountA");
                amountA = value;
                DidChangeValue("AmountA");
            }
        }

        /// <summary>
        /// TokenB数量
        /// </summary>
        [Export("AmountB")]
        public NSDecimalNumber AmountB
        {
            get { return amountB; }
            set
            {
                WillChangeValue("AmountB");
                amountB = value;
                DidChangeValue("AmountB");
            }
        }

        /// <summary>
        /// TokenA委托价格
        /// </summary>
        [Export("PriceA")]
        public NSDecimalNumber PriceA
        {
            get { return priceA; }
            set
            {
                // Exported order price as NSDecimalNumber, separate from the decimal BuyPrice and
                // SellPrice, which are not synced to it.
                WillChangeValue("PriceA");
                priceA = value;
                DidChangeValue("PriceA");
            }
        }

        /// <summary>
        /// 平台币余额(-1 未查询)
        /// </summary>
        [Export("Balance")]
        public NSDecimalNumber Balance
        {
            get { return balance; }
            set
            {
                // NSDecimalNumber is immutable, so a balance change always means assigning a new
                // object through this setter, which is what notifies observers.
                WillChangeValue("Balance");
                balance = value;
                DidChangeValue("Balance");
            }
        }

        /// <summary>
        /// TokenA余额(-1 未查询)
        /// </summary>
        [Export("TokenABalance")]
        public NSDecimalNumber TokenABalance
        {
            get { return tokenABalance; }
            set
            {
                WillChangeValue("TokenABalance");
                tokenABalance = value;
                DidChangeValue("TokenABalance");
            }
        }

        /// <summary>
        /// TokenB余额(-1 未查询)
        /// </summary>
        [Export("TokenBBalance")]
        public NSDecimalNumber TokenBBalance
        {
            get { return tokenBBalance; }
            set
            {
                WillChangeValue("TokenBBalance");
                tokenBBalance = value;
                DidChangeValue("TokenBBalance");
            }
        }

        /// <summary>
        /// TokenA授权额度(-1 未查询)
        /// </summary>
        [Export("TokenAAllowance")]
        public NSDecimalNumber TokenAAllowance
        {
            get { return tokenAAllowance; }
            set
            {
                WillChangeValue("TokenAAllowance");
                tokenAAllowance = value;
                DidChangeValue("TokenAAllowance");
            }
        }

        /// <summary>
        /// TokenB授权额度(-1 未查询)
        /// </summary>
        [Export("TokenBAllowance")]
        public NSDecimalNumber TokenBAllowance
        {
            get { return tokenBAllowance; }
            set
            {
                WillChangeValue("TokenBAllowance");
                tokenBAllowance = value;
                DidChangeValue("TokenBAllowance");
            }
        }

        /// <summary>
        /// 限价买入价格
        /// </summary>
        public decimal BuyPrice
        {
            // Plain field with no notification; a value of 0 cannot be told apart from unset.
            get { return buyPrice; }
            set { buyPrice = value; }
        }

        /// <summary>
        /// 限价卖出价格
        /// </summary>
        public decimal SellPrice
        {
            get { return sellPrice; }
            set { sellPrice = value; }
        }

        /// <summary>
        /// 买入成交时的价格
        /// </summary>
        public decimal FirstPrice
        {
            // Starts at 0 and is never computed here; the class stores whatever price a caller
            // records.
            get { return firstPrice; }
            set { firstPrice = value; }
        }

        /// <summary>
        /// 二次卖出成交时的价格
        /// </summary>
        public decimal SecondPrice
        {
            get { return secondPrice; }
            set { secondPrice = value; }
        }

        /// <summary>
        /// Gas价格(Gwei)
        /// </summary>
        public decimal GasPrice
        {
            // No unit conversion happens here; the decimal is stored as given.
            get { return gasPrice; }
            set { gasPrice = value; }
        }

        /// <summary>
        /// GasLimit
        /// </summary>
        [Export("GasLimit")]
        public int GasLimit
        {
            get { return gasLimit; }
            set
            {
                WillChangeValue("GasLimit");
                gasLimit = value;
                DidChangeValue("GasLimit");
            }
        }

        /// <summary>
        /// 滑点
        /// </summary>
        [Export("Slippage")]
        public double Slippage
        {
            get { return slippage; }
            set
            {
                // A double, unlike the decimal prices, and stored without range checks.
                WillChangeValue("Slippage");
                slippage = value;
                DidChangeValue("Slippage");
            }
        }

        /// <summary>
        /// 剩余循环交易次数
        /// </summary>
        [Export("LoopSwapCount")]
        public int LoopSwapCount
        {
            get { return loopSwapCount; }
            set
            {
                // No floor at zero: a caller that decrements past 0 stores a negative count.
                WillChangeValue("LoopSwapCount");
                loopSwapCount = value;
                DidChangeValue("LoopSwapCount");
            }
        }

        /// <summary>
        /// 已循环交易次数
        /// </summary>
        [Export("LoopedSwapCount")]
        public int LoopedSwapCount
        {
            get { return loopedSwapCount; }
            set
            {
                WillChangeValue("LoopedSwapCount");
                loopedSwapCount = value;
                DidChangeValue("LoopedSwapCount");
            }
        }

        /// <summary>
        /// 二次交易剩余次数
        /// </summary>
        [Export("SecondLoopSwapCount")]
        public int SecondLoopSwapCount
        {
            get { return secondLoopSwapCount; }
            set
            {
                // The second-trade counters mirror the first pair and are likewise not linked to
                // each other.
                WillChangeValue("SecondLoopSwapCount");
                secondLoopSwapCount = value;
                DidChangeValue("SecondLoopSwapCount");
            }
        }

        /// <summary>
        /// 二次交易已执行次数
        /// </summary>
        [Export("SecondLoopedSwapCount")]
        public int SecondLoopedSwapCount
        {
            get { return secondLoopedSwapCount; }
            set
            {
                WillChangeValue("SecondLoopedSwapCount");
                secondLoopedSwapCount = value;
                DidChangeValue("SecondLoopedSwapCount");
            }
        }

        /// <summary>
        /// 买入后延时卖出
        /// </summary>
        [Export("IsDelaySell")]
        public bool IsDelaySell
        {
            get { return isDelaySell; }
            set
            {
                // Only the flag is exported; DelaySellSecond holds the seconds whether or not this
                // is set.
                WillChangeValue("IsDelaySell");
                isDelaySell = value;
                DidChangeValue("IsDelaySell");
            }
        }

        /// <summary>
        /// 延时卖出秒数
        /// </summary>
        [Export("DelaySellSecond")]
        public int DelaySellSecond
        {
            get { return delaySellSecond; }
            set
            {
                WillChangeValue("DelaySellSecond");
                delaySellSecond = value;
                DidChangeValue("DelaySellSecond");
            }
        }

        /// <summary>
        /// 买入后涨幅卖出
        /// </summary>
        [Export("IsIncreaseSell")]
        public bool IsIncreaseSell
        {
            get { return isIncreaseSell; }
            set
            {
                // The flag is exported but IncreaseSellPercent is not, so a bound view can show
                // the switch and not the percent through bindings.
                WillChangeValue("IsIncreaseSell");
                isIncreaseSell = value;
                DidChangeValue("IsIncreaseSell");
            }
        }

        /// <summary>
        /// 涨幅卖出百分比
        /// </summary>
        public decimal IncreaseSellPercent
        {
            get { return increaseSellPercent; }
            set { increaseSellPercent = value; }
        }

        /// <summary>
        /// TokenA池子容量限制
        /// </summary>
        [Export("IsTokenAReservesLimit")]
        public bool IsTokenAReservesLimit
        {
            get { return isTokenAReservesLimit; }
            set
            {
                // Exported flag whose floor, TokenAReservesLimit, is a plain decimal without
                // notification.
                WillChangeValue("IsTokenAReservesLimit");
                isTokenAReservesLimit = value;
                DidChangeValue("IsTokenAReservesLimit");
            }
        }

        /// <summary>
        /// TokenA池子容量下限
        /// </summary>
        public decimal TokenAReservesLimit
        {
            get { return tokenAReservesLimit; }
            set { tokenAReservesLimit = value; }
        }

        /// <summary>
        /// TokenB池子容量限制
        /// </summary>
        [Export("IsTokenBReservesLimit")]
        public bool IsTokenBReservesLimit
        {
            get { return isTokenBReservesLimit; }
            set
            {
                WillChangeValue("IsTokenBReservesLimit");
                isTokenBReservesLimit = value;
                DidChangeValue("IsTokenBReservesLimit");
            }
        }

        /// <summary>
        /// TokenB池子容量下限
        /// </summary>
        public decimal TokenBReservesLimit
        {
            get { return tokenBReservesLimit; }
            set { tokenBReservesLimit = value; }
        }

        /// <summary>
        /// 线程心跳时间(秒)
        /// </summary>
        [Export("AliveTime")]
        public string AliveTime
        {
            get { return aliveTime; }
            set
            {
                // Stored as a string, so any number formatting is up to the caller.
                WillChangeValue("AliveTime");
                aliveTime = value;
                DidChangeValue("AliveTime");
            }
        }

        /// <summary>
        /// 挂单时间
        /// </summary>
        [Export("CreateTime")]
        public string CreateTime
        {
            get { return createTime; }
            set
            {
                WillChangeValue("CreateTime");
                createTime = value;
                DidChangeValue("CreateTime");
            }
        }

        /// <summary>
        /// 开始交易时间
        /// </summary>
        [Export("StartDealTime")]
        public string StartDealTime
        {
            get { return startDealTime; }
            set
            {
                WillChangeValue("StartDealTime");
                startDealTime = value;
                DidChangeValue("StartDealTime");
            }
        }

        /// <summary>
        /// 成交时间
        /// </summary>
        [Export("DealTime")]
        public string DealTime
        {
            get { return dealTime; }
            set
            {
                // Setting DealTime leaves DealDateTime untouched; callers set both when they need
                // text and a comparable time.
                WillChangeValue("DealTime");
                dealTime = value;
                DidChangeValue("DealTime");
            }
        }

        /// <summary>
        /// 成交时间
        /// </summary>
        public DateTime DealDateTime
        {
            // Defaults to DateTime.MinValue until a caller sets it.
            get { return dealDateTime; }
            set { dealDateTime = value; }
        }

        /// <summary>
        /// 二次交易成交时间
        /// </summary>
        [Export("SecondDealTime")]
        public string SecondDealTime
        {
            get { return secondDealTime; }
            set
            {
                WillChangeValue("SecondDealTime");
                secondDealTime = value;
                DidChangeValue("SecondDealTime");
            }
        }

        /// <summary>
        /// 交易哈希
        /// </summary>
        [Export("TranHash")]
        public string TranHash
        {
            get { return tranHash; }
            set
            {
                // Null until set; the class does not check the hash format.
                WillChangeValue("TranHash");
                tranHash = value;
                DidChangeValue("TranHash");
            }
        }
    }
}
