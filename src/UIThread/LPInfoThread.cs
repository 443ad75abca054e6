/*
 * Polls a chain's RPC endpoint for liquidity-pair data in a loop governed by the inherited isRun
 * flag, passing each address or price result to the caller's delegate. The constructor fixes which
 * query runs, and run repeats it until isRun is cleared or an exception occurs. An address lookup
 * stops after its first successful non-empty result, a price query repeats with a pause between
 * calls, and a reserves request ends at once with no callback.
 */
using Web3Tool.DataModel;
using Web3Tool.Enum;
using Web3Tool.Web3Ext;
using System;
using Nethereum.Web3;

namespace Web3Tool.UIThread
{
    /// <summary>
    /// LP信息线程
    /// </summary>
    public class LPInfoThread : BaseThread
    {
        private LPInfoType lPInfoType;
        public LPInfoDelegate lPInfoDelegate;
        ChainModel chainModel;
        ContractModel contractRouter;
        ContractModel contractLP;
        ContractModel contractFactory;
        ContractModel contractA;
        ContractModel contractB;
        public LPInfoThread(LPInfoDelegate lPInfoDelegate, LPInfoType lPInfoType, ChainModel chain, ContractModel routerContract, ContractModel contractFactory, ContractModel contractLP, ContractModel tokenA, ContractModel tokenB)
        {
            this.lPInfoDelegate = lPInfoDelegate;
            this.lPInfoType = lPInfoType;
            this.chainModel = chain;
            this.contractRouter = routerContract;
            this.contractLP = contractLP;
            this.contractFactory = contractFactory;
            this.contractA = tokenA;
            this.contractB = tokenB;
        }

        public override void run()
        {
            try
            {
                while (isRun)
                {
                    switch (this.lPInfoType)
                    {
                        case LPInfoType.LPAddress:
                            {
                                ChainResultModel resultEntity = EthWeb3LP.getLPAddress(this.chainModel.RpcUrl, this.contractFactory, this.contractA.Address, this.contractB.Address);
                                lPInfoDelegate(LPInfoType.LPAddress, resultEntity);
                                // Only a success state with a non-empty address stops the loop;
                                // otherwise the next iteration retries immediately, with no sleep.
                                if (resultEntity.State == 1 && !string.IsNullOrEmpty(resultEntity.Address))
                                {
                                    this.isRun = false;
                                }
                            }
                            break;
                        case LPInfoType.LPPrice:
                            {
                                ChainResultModel resultEntity = EthWeb3LP.getLPPrice(this.chainModel.RpcUrl, this.contractLP, this.contractA, this.contractB);
                                lPInfoDelegate(LPInfoType.LPPrice, resultEntity);
                                // Only this branch pauses, so prices are re-queried once per
                                // sleepInteral period.
                                System.Threading.Thread.Sleep(base.sleepInteral);
                            }
                            break;
                        case LPInfoType.LPReserves:
                            this.isRun = false;
                            break;
                    }

                }
            }
            catch (System.Exception)
            {
                // Any exception, including one thrown by the delegate, ends the loop without any
                // result reaching the delegate.
                this.isRun = false;
            }
        }

        /// <summary>
        /// The query type travels with the result, so a handler can tell address results from price
        /// results.
        /// </summary>
        public delegate void LPInfoDelegate(LPInfoType operType, ChainResultModel resultEntity);
    }
}
