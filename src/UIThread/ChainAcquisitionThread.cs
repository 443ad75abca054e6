/*
 * Runs one chain query, or one batch of per-account operations, on a background thread and reports
 * each result through a delegate on that same thread. Each constructor overload sets only the
 * fields its kind needs, and run switches on the kind. For batch kinds, runBatch collects the
 * AccountModel entries and calls the operation once per account. It then fills in the address and
 * contract address and flags the last result, so the receiver can tell when the batch is done.
 * isRun is cleared in finally however run ends.
 */
using System;
using System.Collections.Generic;
using Foundation;
using Web3Tool.DataModel;
using Web3Tool.Enum;
using Web3Tool.FunClass;
using Web3Tool.Web3Ext;

namespace Web3Tool.UIThread
{
    /// <summary>
    /// 链上数据获取线程: 按 ChainAcquisitionType 调用 EthWeb3Fun, 结果通过委托返回.
    /// 批量类型对数组中的每个账户调用一次, 每个结果带该账户地址, 最后一个结果 IsLast = true.
    /// </summary>
    public class ChainAcquisitionThread : BaseThread
    {
        /// <summary>
        /// Called once per result with the kind this thread was built for. It runs on the worker
        /// thread, so a receiver that touches AppKit views has to move that work to the main
        /// thread.
        /// </summary>
        public delegate void ChainAcquisitionDelegate(ChainAcquisitionType acquisitionType, ChainResultModel resultModel);

        ChainAcquisitionType acquisitionType;
        ChainAcquisitionDelegate chainAcquisitionDelegate;
        ChainModel chainModel;
        string rpcUrl;
        string address;
        string spender;
        ContractModel contractModel;
        /// <summary>
        /// runBatch uses only the AccountModel entries in this array and skips any other object.
        /// </summary>
        NSMutableArray accountArray;

        /// <summary>
        /// GasPrice
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate)
        {
            this.acquisitionType = acquisitionType;
            this.rpcUrl = rpcUrl;
            this.chainAcquisitionDelegate = chainAcquisitionDelegate;
        }

        /// <summary>
        /// ChainBalance
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate, string address)
            : this(acquisitionType, rpcUrl, chainAcquisitionDelegate)
        {
            this.address = address;
        }

        /// <summary>
        /// ContractErc20Info / UnitDecimal / DexFactory
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate, ContractModel contractModel)
            : this(acquisitionType, rpcUrl, chainAcquisitionDelegate)
        {
            this.contractModel = contractModel;
        }

        /// <summary>
        /// TokenBalance
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate, ContractModel contractModel, string address)
            : this(acquisitionType, rpcUrl, chainAcquisitionDelegate, contractModel)
        {
            this.address = address;
        }

        /// <summary>
        /// BatchChainBalance
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate, NSMutableArray accountArray)
            : this(acquisitionType, rpcUrl, chainAcquisitionDelegate)
        {
            this.accountArray = accountArray;
        }

        /// <summary>
        /// BatchTokenBalance
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, string rpcUrl, ChainAcquisitionDelegate chainAcquisitionDelegate, ContractModel contractModel, NSMutableArray accountArray)
            : this(acquisitionType, rpcUrl, chainAcquisitionDelegate, contractModel)
        {
            this.accountArray = accountArray;
        }

        /// <summary>
        /// BatchAllowance / Approve (spender: 被授权的合约地址)
        /// </summary>
        public ChainAcquisitionThread(ChainAcquisitionType acquisitionType, ChainModel chain, ChainAcquisitionDelegate chainAcquisitionDelegate, ContractModel contractModel, NSMutableArray accountArray, string spender)
            : this(acquisitionType, chain?.RpcUrl, chainAcquisitionDelegate, contractModel, accountArray)
        {
            // This overload takes the whole ChainModel because tokenApprove is given the chain
            // itself. The RPC URL comes from the chain, and a null chain leaves rpcUrl null.
            this.chainModel = chain;
            this.spender = spender;
        }

        public override void run()
        {
            try
            {
                ChainResultModel resultModel;
                switch (acquisitionType)
                {
                    case ChainAcquisitionType.GasPrice:
                        sendResult(EthWeb3Fun.gasPrice(rpcUrl));
                        break;
                    case ChainAcquisitionType.ChainBalance:
                        resultModel = EthWeb3Fun.chainBalance(rpcUrl, address);
                        // The result is stamped with the queried address so the receiver can match
                        // it to its row.
                        resultModel.Address = address;
                        sendResult(resultModel);
                        break;
                    case ChainAcquisitionType.TokenBalance:
                        resultModel = EthWeb3Fun.getTokenBalance(contractModel, rpcUrl, address);
                        resultModel.Address = address;
                        sendResult(resultModel);
                        break;
                    case ChainAcquisitionType.ContractErc20Info:
                        sendResult(EthWeb3Fun.getContractInfo(contractModel, rpcUrl));
                        break;
                    case ChainAcquisitionType.UnitDecimal:
                        sendResult(EthWeb3Fun.getUnitDecimal(contractModel, rpcUrl));
                        break;
                    case ChainAcquisitionType.DexFactory:
                        sendResult(EthWeb3Fun.getDexFactory(contractModel, rpcUrl));
                        break;
                    case ChainAcquisitionType.BatchChainBalance:
                        // Batch kinds pass only the per-account call; runBatch supplies the loop,
                        // the per-account error handling and the IsLast flag.
                        runBatch(account => EthWeb3Fun.chainBalance(rpcUrl, account.Address));
                        break;
                    case ChainAcquisitionType.BatchTokenBalance:
                        runBatch(account => EthWeb3Fun.getTokenBalance(contractModel, rpcUrl, account.Address));
                        break;
                    case ChainAcquisitionType.BatchAllowance:
                        runBatch(account => EthWeb3Fun.getAllowance(contractModel, rpcUrl, account.Address, spender));
                        break;
                    case ChainAcquisitionType.Approve:
                        // Approve calls tokenApprove from each account for CoreFunType.approveMax
                        // toward spender. It passes the whole AccountModel rather than just its
                        // address.
                        runBatch(account => EthWeb3Fun.tokenApprove(chainModel, contractModel, account, CoreFunType.approveMax, spender));
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception outside runBatch's per-account guard, such as one from a single
                // query, is only logged. The delegate is not called, so the receiver gets no
                // result for that request.
                FileHelper.WriteLog(CoreFunType.exePath, "ChainAcquisitionThread " + acquisitionType + "----" + ex.Message);
            }
            finally
            {
                // Clears isRun on success or failure, so anything polling isRun sees the thread as
                // finished.
                isRun = false;
            }
        }

        /// <summary>
        /// 对数组中的每个账户执行 fun, 结果带上账户地址, 最后一个结果标记 IsLast
        /// </summary>
        void runBatch(Func<AccountModel, ChainResultModel> fun)
        {
            // Copying into a List first gives a fixed count, which the IsLast test needs, and
            // drops any item that is not an AccountModel.
            List<AccountModel> accounts = new List<AccountModel>();
            if (accountArray != null)
            {
                foreach (NSObject item in accountArray)
                {
                    if (item is AccountModel account)
                    {
                        accounts.Add(account);
                    }
                }
            }

            if (accounts.Count == 0)
            {
                //没有账户: 只通知结束
                sendResult(new ChainResultModel { IsLast = true });
                // The single result has IsLast set but no Address, so the receiver can close the
                // batch without matching a row.
                return;
            }

            for (int i = 0; i < accounts.Count; i++)
            {
                AccountModel account = accounts[i];
                ChainResultModel resultModel;
                try
                {
                    // A failing account does not stop the batch: its exception becomes the
                    // ErrorMessage of an empty result, and the loop moves on.
                    resultModel = fun(account);
                }
                catch (Exception ex)
                {
                    resultModel = new ChainResultModel();
                    resultModel.ErrorMessage = ex.Message;
                }
                resultModel.Address = account.Address;
                // ContractAddress is filled only where the call left it empty. When the thread is
                // built with the BatchChainBalance overload, contractModel is null and the field
                // stays empty.
                if (string.IsNullOrEmpty(resultModel.ContractAddress) && contractModel != null)
                {
                    resultModel.ContractAddress = contractModel.Address;
                }
                // With 3 accounts, i runs 0, 1, 2, and only i = 2 gives IsLast = true.
                resultModel.IsLast = i == accounts.Count - 1;
                sendResult(resultModel);
            }
        }

        void sendResult(ChainResultModel resultModel)
        {
            // With no delegate set, results are dropped.
            chainAcquisitionDelegate?.Invoke(acquisitionType, resultModel);
        }
    }
}
