/*
 * Carries the outcome of one chain operation: a numeric state, a status or error text, a code for
 * the kind of operation, and result values of several types. It also turns raw node error text
 * into fixed messages with negative state codes. State and ErrorMessage write each other: setting
 * State replaces the message for a few codes, and setting ErrorMessage first resets State to 5 and
 * then maps it, so the order of assignments decides the final pair. SetBidType tags a new result
 * with an operation code and a progress message, then forces the state field to 0. Every new
 * instance stamps its creation time as local text.
 */
using System;
using System.Numerics;
using Foundation;
using Web3Tool.Enum;

namespace Web3Tool.DataModel
{
    [Register("ChainResultModel")]
    public class ChainResultModel : NSObject
    {
        public ChainResultModel()
        {
            // Local time formatted as "yyyy-MM-dd HH:mm:ss"; the copy constructor stamps a fresh
            // time instead of copying the source's.
            this.createTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Copies the state, the operation code and the message, but the message goes through the
        /// ErrorMessage setter, which sets State to 5 and may remap it. For example, copying a
        /// result with State 1 and message "成功" gives a copy with State 5 and that message, not
        /// State 1.
        /// </summary>
        public ChainResultModel(ChainResultModel resultModel)
        {
            this.state = resultModel.State;
            this.bidType = resultModel.bidType;
            this.errorMessage = resultModel.ErrorMessage;
            this.createTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private int sequence;
        public int State
        {
            get { return state; }
            set
            {
                state = value;
                // Only codes 0, 1, 2 and 90000 overwrite the message; any other value, including 5
                // and the negative codes, leaves errorMessage as it was. The field is written
                // directly, so this never re-enters the ErrorMessage setter.
                switch (state)
                {
                    case 0:
                        this.errorMessage = "失败";
                        break;
                    case 1:
                        this.errorMessage = "成功";
                        break;
                    case 2:
                        this.errorMessage = "获取打包信息超时(pending)";
                        break;
                    case 90000:
                        {
                            this.errorMessage = "密文为空!";
                            break;
                        }

                }

            }
        }
        public bool IsResult
        {
            get { return isResult; }
            set { isResult = value; }
        }

        private string address = "";
        [Export("ErrorMessage")]
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // This reset runs through the State setter, and 5 has no case there, so the text
                // stored on the next line survives. A caller that wants a different state must
                // assign it after this setter, as SetBidType does.
                this.State = 5;
                this.errorMessage = value;
                #region 通用错误
                // Null or empty text is stored unchanged and State stays at 5.
                if (!string.IsNullOrEmpty(this.errorMessage))  //错误消息描述
                {
                    // The checks run in order on the current text, and each match swaps in a
                    // message that contains none of the later English substrings, so only the
                    // first match takes effect. For example, a node error containing both
                    // "insufficient funds" and "timeout" ends with State -32.
                    if (this.errorMessage.IndexOf("insufficient funds") >= 0)
                    {
                        this.State = -32;
                        this.errorMessage = "余额/Gas费不足";
                    }
                    if (this.errorMessage.IndexOf("underpriced") >= 0)
                    {
                        this.State = -103;
                        this.errorMessage = "GasPrice设置过低";
                    }
                    if (this.errorMessage.IndexOf("exceeds block") >= 0)
                    {
                        this.State = -104;
                        this.errorMessage = "Gaslimit超过了块打包的值限制";
                    }
                    if (this.errorMessage.IndexOf("already") >= 0)
                    {
                        this.State = -150;
                        this.errorMessage = "该账户下有待打包的交易";
                    }
                    if (this.errorMessage.IndexOf("timeout") >= 0)
                    {
                        this.State = -20000;
                        this.errorMessage = "节点超时！";
                    }
                    if (this.errorMessage.IndexOf("Could not create SSL/ TLS") >= 0)
                    {
                        this.State = -404;
                        this.errorMessage = "网络不通！";
                    }
                    // This case only shortens the text to the bare code; State stays at 5.
                    if (this.errorMessage.IndexOf("INSUFFICIENT_INPUT_AMOUNT") >= 0)
                    {
                        this.errorMessage = "INSUFFICIENT_INPUT_AMOUNT!";
                    }

                }
                #endregion
            }
        }

        private string id;
        /// <summary>
        /// 交易hash
        /// </summary>
        public string TransHash { get ; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        private string strValue;
        /// <summary>
        /// These result slots start at -1 and keep it until the code that fills them assigns a
        /// value.
        /// </summary>
        public decimal DecimalValue { get; set; } = -1;
        public BigInteger BigValue { get; set; } = -1;
        public int IntValue { get; set; } = -1;
        public bool IsLast
        {
            get { return isLast; }
            set { isLast = value; }
        }
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Starts at -1, so a result not yet touched by State, ErrorMessage or SetBidType reads -1.
        /// </summary>
        private int state = -1;
        [Export("BidType")]
        public int BidType
        {
            get { return bidType; }
            set { bidType = value; }
        }
        [Export("CreateTime")]
        public string CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        private int bidType;
        private bool isResult;
        private string errorMessage;
        /// <summary>
        /// Reserve and price slots also start at -1 until assigned.
        /// </summary>
        public decimal TokenAReserves { get; set; } = -1;
        public decimal TokenBReserves { get; set; } = -1;
        public decimal TokenAPrice { get; set; } = -1;
        public decimal TokenBPrice { get; set; } = -1;
        private bool isLast;
        private string createTime;
        public string StrValue
        {
            get { return strValue; }
            set { strValue = value; }
        }

        public int Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }


        /// <summary>
        /// Writes BidType and a progress message, then sets the state field directly to 0. Using
        /// the field skips the State setter, which for 0 would replace the progress text with its
        /// failure message. The ErrorMessage assignment has already moved State to 5, so the final
        /// write is what leaves it at 0. A value not listed in the switch changes nothing.
        /// </summary>
        public void SetBidType(ChainAcquisitionType operType)
        {
            switch (operType)
            {
                case ChainAcquisitionType.Allowance:
                    this.BidType = 100000;
                    this.ErrorMessage = "授权查看中......";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.Approve:
                    this.BidType = 100001;
                    this.ErrorMessage = "授权中......";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.SendErc20:
                    this.BidType = 100002;
                    this.ErrorMessage = "Token批量发送中...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.SendEth:
                    this.BidType = 100003;
                    this.ErrorMessage = "平台币批量发送中...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.SendErc721:
                    this.BidType = 100004;
                    this.ErrorMessage = "NFT721批量发送中...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.ChainBalance:
                    this.BidType = 100005;
                    this.ErrorMessage = "平台币余额查询中...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.TokenBalance:
                    this.BidType = 100006;
                    this.ErrorMessage = "Token余额查询中...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.EstimateSendEth:
                    this.BidType = 100007;
                    this.ErrorMessage = "Gas费估算...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.EstimateSendErc:
                    this.BidType = 100008;
                    this.ErrorMessage = "Gas费估算...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.EstimateTransfer:
                    this.BidType = 100009;
                    this.ErrorMessage = "估算Token转账gas...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.EstimateTransferFrom:
                    this.BidType = 100010;
                    this.ErrorMessage = "估算Token转账gas...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.TokenTransfer:
                    this.BidType = 100011;
                    this.ErrorMessage = "Token转账...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.TokenTransferFrom:
                    this.BidType = 100012;
                    this.ErrorMessage = "Token转账...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.AccountNonce:
                    this.BidType = 100013;
                    this.ErrorMessage = "获取账户Nonce...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.EstimateSwap:
                    this.BidType = 100014;//获取swap交易Gas Limit
                    this.ErrorMessage = "获取SwapGasLimite...";
                    this.state = 0;
                    break;
                case ChainAcquisitionType.SwapToken:
                    this.BidType = 100015;//执行交易转账
                    this.ErrorMessage = "Swap交易...";
                    this.state = 0;
                    break;
            }
        }
        private string contractAddress;
        public string ContractAddress
        {
            get { return contractAddress; }
            set { contractAddress = value; }
        }
    }
}
