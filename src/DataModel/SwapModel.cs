/*
 * Holds one swap trade's inputs and results: amounts, the token path, the recipient, the deadline,
 * pool reserves, gas settings, slippage, fees, state and transaction hash, plus contract models
 * keyed by number. The class has no behaviour beyond getters and setters, so any rule linking
 * these values is kept by the code that fills it. Several backing fields are declared away from
 * their properties, so check which field a property actually uses before changing one.
 */
using System;
using System.Collections.Generic;

namespace Web3Tool.DataModel
{
    public class SwapModel
    {
        public SwapModel()
        {

        }

        private decimal amountIn;
        public decimal AmountIn
        {
            get { return amountIn; }
            set { amountIn = value; }
        }
        /// <summary>
        /// This field backs AmountOut further down, not AmountOutMin, which uses amountOutMin.
        /// </summary>
        private decimal amountOut;
        public decimal AmountOutMin
        {
            get { return amountOutMin; }
            set { amountOutMin = value; }
        }

        /// <summary>
        /// Starts as an array of two null entries; the setter can replace it with an array of any
        /// length.
        /// </summary>
        private string[] path = new string[2];
        public string[] Path
        {
            get { return path; }
            set { path = value; }
        }
        private decimal amountInMax;
        public decimal AmountInMax
        {
            get { return amountInMax; }
            set { amountInMax = value; }
        }
        /// <summary>
        /// Backs AmountOutMin above; the Balance property on the next line uses balance, declared
        /// later.
        /// </summary>
        private decimal amountOutMin;
        public decimal Balance { get => balance; set => balance = value; }

        private string to;
        public string To
        {
            get { return to; }
            set { to = value; }
        }
        private long deadline;
        public long Deadline
        {
            get { return deadline; }
            set { deadline = value; }
        }
        /// <summary>
        /// Reserves are double while the trade amounts are decimal, so values passed between them
        /// need a conversion.
        /// </summary>
        private double reserveIn;
        public double ReserveIn
        {
            get { return reserveIn; }
            set { reserveIn = value; }
        }
        private double reserveOut;
        public double ReserveOut
        {
            get { return reserveOut; }
            set { reserveOut = value; }
        }
        private decimal balance;
        /// <summary>
        /// Starts empty rather than null, but the setter accepts any dictionary, including null.
        /// </summary>
        private Dictionary<int, DataModel.ContractModel> dicContractEntity = new Dictionary<int, DataModel.ContractModel>();
        public Dictionary<int, DataModel.ContractModel> DicContractEntity
        {
            get { return dicContractEntity; }
            set { dicContractEntity = value; }
        }

        /// <summary>
        /// Starts at -1 and stays there until the code handling the trade sets it.
        /// </summary>
        private int state = -1;
        public int State
        {
            get => state;
            set => state = value;
        }
        public string TranHash
        {
            get => tranHash;
            set => tranHash = value;
        }

        /// <summary>
        /// Defaults to true until set otherwise.
        /// </summary>
        private bool isBuy = true;

        public decimal GasPrice
        {
            get { return gasPrice; }
            set { gasPrice = value; }
        }
        public int GasLimit
        {
            get { return gasLimit; }
            set { gasLimit = value; }
        }
        public bool IsBuy
        {
            get { return isBuy; }
            set { isBuy = value; }
        }
        public double Slippage
        {
            get { return slippage; }
            set { slippage = value; }
        }
        public string TokenCode
        {
            get { return tokenCode; }
            set { tokenCode = value; }
        }
        public string DealTime
        {
            get { return dealTime; }
            set { dealTime = value; }
        }
        public decimal AmountOut
        {
            get { return amountOut; }
            set { amountOut = value; }
        }
        public decimal BaseCoinPrice
        {
            get { return baseCoinPrice; }
            set { baseCoinPrice = value; }
        }
        public decimal GasValuePrice
        {
            get { return gasValuePrice; }
            set { gasValuePrice = value; }
        }
        public decimal FeePercentSwap
        {
            get { return feePercentSwap; }
            set { feePercentSwap = value; }
        }
        public int PackCount
        {
            get { return packCount; }
            set { packCount = value; }
        }
        public DateTime DealDateTime
        {
            get { return dealDateTime; }
            set { dealDateTime = value; }
        }
        public string ErroMsg
        {
            get { return erroMsg; }
            set { erroMsg = value; }
        }
        public bool IsEstimateLimit
        {
            get { return isEstimateLimit; }
            set { isEstimateLimit = value; }
        }

        private decimal gasPrice;
        private int gasLimit;
        private bool isEstimateLimit;
        private double slippage;
        private int packCount;
        private decimal baseCoinPrice;
        private decimal gasValuePrice;
        private decimal feePercentSwap;
        private string tranHash;
        private string tokenCode;
        /// <summary>
        /// Captured as local-time text when the instance is created. DealDateTime is separate and
        /// stays DateTime.MinValue until it is assigned.
        /// </summary>
        private string dealTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        private DateTime dealDateTime;
        private string erroMsg;
    }
}
