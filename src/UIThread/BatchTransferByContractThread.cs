/*
 * Moves funds between one main account and a list of accounts over an Ethereum-style RPC, on its
 * own thread, and reports progress and results through one callback. In BatchTransfer mode it
 * first makes sure the main account's token allowance for the multi-send contract is known and
 * large enough. It then filters the selected waiting recipients, gathers them into packs of
 * maxCountOneTransaction and sends each pack as one contract call through packOneTransaction,
 * repeating passes until no recipient is waiting or a pass limit is reached. In BatchToSingle mode
 * it reads each selected account's native or token balance, estimates and pads gas, sizes the
 * amount, and queues one send to the main account per account on the thread pool. Fields such as
 * allowanceCount, startNonce, maxCountOneTransaction and batchToSingleEstimateGas carry state from
 * one pass or pack to the next, and account states in the shared array decide which rows later
 * steps pick up.
 */
using System;
using System.Numerics;
using System.Threading;
using Foundation;
using Nethereum.Web3;
using Newtonsoft.Json;
using Web3Tool.DataModel;
using Web3Tool.Enum;
using Web3Tool.Web3Ext;

namespace Web3Tool.UIThread
{
    /// <summary>
    /// Worker whose run method drives one transfer mode to completion. It keeps looping while the
    /// isRun flag inherited from BaseThread is true, and the stopping paths in run clear that flag
    /// before returning.
    /// </summary>
    public class BatchTransferByContractThread : BaseThread
    {
        /// <summary>
        /// Callback signature for all reporting. The first argument is the mode the event belongs
        /// to. The second carries one of these: a progress marker set with SetBidType before a
        /// chain call, the raw result of that call, a per-account row state keyed by Id, or a
        /// result with IsLast set when the batch is finished.
        /// </summary>
        public delegate void BatchTransferByContractDelegate(BatchTransferType operType, ChainResultModel resultEntity);

        /// <summary>
        /// 最大请求的交易失败次数
        /// </summary>
        public int tryMaxTimes = 4;
        /// <summary>
        /// 批量转账回调
        /// </summary>
        public BatchTransferByContractDelegate batchTransferByContractDelegate;
        /// <summary>
        /// 批量转换新操作类型
        /// </summary>
        BatchTransferType operateType;
        /// <summary>
        /// 转换账户数组
        /// </summary>
        NSMutableArray accountArray;
        /// <summary>
        /// 链信息
        /// </summary>
        ChainModel chainModel;
        /// <summary>
        /// 合约信息
        /// </summary>
        ContractModel contractModel;
        /// <summary>
        /// 批量数合约
        /// </summary>
        ContractModel multiContract;
        /// <summary>
        /// 账户信息
        /// </summary>
        AccountModel accountModel;
        /// <summary>
        /// 额度
        /// </summary>
        decimal allowanceCount = -1;
        /// <summary>
        /// 批量转账次数
        /// </summary>
        public int whileTimes;
        /// <summary>
        /// 允许额度尝试次数
        /// </summary>
        public int allowanceTryTimes;

        int maxCompletionThreadCount = 300;

        /// <summary>
        /// Number of recipients grouped into one contract call. It starts at 100 and is replaced
        /// each pass by a positive count read from the multi-send contract. It drops to 60 when a
        /// pack returns state -104, so the lower value lasts only until the next pass reads a
        /// positive count.
        /// </summary>
        int maxCountOneTransaction = 100;

        /// <summary>
        /// Total token amount the run is expected to move; the allowance read before the first pass
        /// is compared with it to decide whether an approve must be sent first.
        /// </summary>
        public decimal transferTotalAmount;

        /// <summary>
        /// Nonce handed to every pack send. At -1 it is passed through unchanged. At zero or above
        /// it is raised by one after each pack whose state is 0, 1, 2 or -150, so three accepted
        /// packs starting at nonce 7 use 7, 8 and 9.
        /// </summary>
        public long startNonce = -1;

        /// <summary>
        /// Set during a batch-transfer pass when at least one selected account was still in state
        /// -1; a pass that leaves it false ends the run with an IsLast result.
        /// </summary>
        bool isHash;

        /// <summary>
        /// Largest padded gas estimate seen so far in batch-to-single, shared by all accounts of
        /// the run. Smaller estimates are raised to it, and a zero estimate falls back to it.
        /// </summary>
        BigInteger batchToSingleEstimateGas = 0;

        /// <summary>
        /// When true, amounts carry each account's TokenId instead of a wei value, and the
        /// allowance and token gas-estimate steps are skipped.
        /// </summary>
        bool isBacthNft;

        /// <summary>
        /// Set once the chain symbol equals the contract symbol, meaning the native coin is moved;
        /// packOneTransaction then calls sendEth instead of checking allowance and calling
        /// sendErc20.
        /// </summary>
        bool isEth;

        /// <summary>
        /// In batch-to-single, moves the whole balance (less reserved fees for the native coin)
        /// instead of each account's own Amount.
        /// </summary>
        public bool isAllAmountBatchToSingle;

        /// <summary>
        /// In batch-to-single, accounts not in state -1 are reset and retried, and run keeps
        /// looping over the list instead of stopping after one pass.
        /// </summary>
        public bool isAutoBatchToSingle;

        /// <summary>
        /// Lower bound for batch-to-single: a native balance or token amount below it reports state
        /// -30 and the account is skipped.
        /// </summary>
        public decimal batchToSingleLimit;

        /// <summary>
        /// For token batch transfers, reads each recipient's token balance first and skips
        /// recipients that already hold a positive balance, reporting state -34.
        /// </summary>
        public bool isHolder;

        /// <summary>
        /// For token batch transfers, reads each recipient's nonce and skips recipients whose nonce
        /// is zero or less, reporting state -35.
        /// </summary>
        public bool isNonceZero;

        /// <summary>
        /// Only stores references. accountModel is the main account: the sender in BatchTransfer
        /// and the receiver in BatchToSingle. The AccountModel items of accountArray are shared
        /// with the caller, and run changes their State, TokenAmount and Amount in place.
        /// </summary>
        public BatchTransferByContractThread(ChainModel chainModel, ContractModel contractModel, ContractModel multiContract, AccountModel accountModel, BatchTransferType operateType, BatchTransferByContractDelegate batchTransferDelegate, NSMutableArray accountArray)
        {
            this.chainModel = chainModel;
            this.contractModel = contractModel;
            this.accountModel = accountModel;
            this.multiContract = multiContract;
            this.accountArray = accountArray;
            this.operateType = operateType;
            this.batchTransferByContractDelegate = batchTransferDelegate;
        }

        /// <summary>
        /// Each while iteration is one full pass over accountArray in the chosen mode.
        /// BatchTransfer passes repeat until no waiting account is found or the pass counter
        /// exceeds tryMaxTimes; BatchToSingle runs once unless isAutoBatchToSingle is set. Any
        /// exception thrown inside ends run without a further callback.
        /// </summary>
        public override void run()
        {
            try
            {
                while (isRun)
                {
                    // First index of the pack being filled; a pack spans from here to the current
                    // index. Accounts in that span that were skipped are left out later, because
                    // packOneTransaction only takes state -2.
                    nuint startIndex = 0;
                    //每次交易的账户个数
                    int count = 0;
                    // Pack size is read from the multi-send contract at the start of every pass; a
                    // result of zero or less keeps the current size.
                    var packCountResult = EthWeb3Fun.getPackCount(multiContract, this.chainModel.RpcUrl);
                    if (packCountResult.IntValue > 0)
                    {
                        maxCountOneTransaction = packCountResult.IntValue;
                    }
                    switch (operateType)
                    {
                        case BatchTransferType.BatchTransfer:
                            // Different symbols mean a token transfer, which needs the main
                            // account's allowance for the multi-send contract before any pack is
                            // sent.
                            if (chainModel.Symbol != contractModel.Symbol)
                            {
                                // allowanceCount below zero means no allowance is known yet; once
                                // it is set, later passes skip this whole block.
                                if (allowanceCount < 0)
                                {
                                    // allowanceTryTimes counts every allowance read, successful or
                                    // not. With tryMaxTimes at 4, the fifth time this block is
                                    // entered it reports state -5 and stops the run instead of
                                    // reading.
                                    if (allowanceTryTimes >= tryMaxTimes)
                                    {
                                        packCountResult.State = -5;
                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);

                                        isRun = false;
                                        return;
                                    }

                                    // Progress marker first, then the read; allowanceTryTimes
                                    // rises after each read.
                                    packCountResult.SetBidType(ChainAcquisitionType.Allowance);
                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);

                                    // A State of 1 means the read succeeded and DecimalValue holds
                                    // the current allowance.
                                    packCountResult = EthWeb3Fun.getAllowance(contractModel, chainModel.RpcUrl, accountModel.Address, multiContract.Address);
                                    var realAllowance = packCountResult.DecimalValue;
                                    allowanceTryTimes++;
                                    if (packCountResult.State == 1)
                                    {
                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);
                                        if (realAllowance < transferTotalAmount)
                                        {
                                            // Approval is requested for decimal.MaxValue, so after
                                            // one successful approve the cached allowance covers
                                            // later packs without another approve.
                                            decimal approveMaxValue = decimal.MaxValue;
                                            if (transferTotalAmount > approveMaxValue)
                                            {
                                                approveMaxValue = transferTotalAmount;
                                            }
                                            packCountResult.SetBidType(ChainAcquisitionType.Approve);
                                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);
                                            
                                            //授权
                                            packCountResult = EthWeb3Fun.tokenApprove(chainModel, contractModel, accountModel, approveMaxValue, multiContract.Address);

                                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);
                                            // States -100, -103 and -104 from approve stop the
                                            // run. Any other failure falls through to the account
                                            // pass with allowanceCount still -1, so
                                            // packOneTransaction reads the allowance again before
                                            // sending.
                                            if (packCountResult.State != 1)
                                            {
                                                if (packCountResult.State == -100 || packCountResult.State == -103 || packCountResult.State == -104)
                                                {
                                                    isRun = false;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);

                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                if (packCountResult.State == 1)
                                                {
                                                    allowanceCount = approveMaxValue;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // The allowance already covers transferTotalAmount, so
                                            // it is cached and no approve is sent.
                                            allowanceCount = realAllowance;
                                        }
                                    }
                                    else
                                    {
                                        // A failed read is reported, and after 1.5 seconds the
                                        // while loop starts over, reading the pack count again
                                        // before the next allowance attempt.
                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, packCountResult);
                                        Thread.Sleep(1500);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Native coin: amounts are converted with 18 decimals, and isEth
                                // routes packs to sendEth.
                                contractModel.UnitDecimal = 18;
                                isEth = true;
                            }
                            // Reset for each pass; it is set again below only if some account
                            // still waits.
                            isHash = false;
                            for (nuint i = 0; i < accountArray.Count; i++)
                            {
                                ChainResultModel chainResult = new ChainResultModel();
                               
                                AccountModel account = accountArray.GetItem<AccountModel>(i);
                                chainResult.Id = account.Id;
                                //只转化选中的本地交易状态都为等待状态
                                if (account.IsChoice && account.State == -1)
                                {
                                    // Only selected accounts still at -1 are considered. Accounts
                                    // marked -2 in an earlier pass, or given a final state such as
                                    // 3, are not picked again.
                                    isHash = true;
                                    if (!EthWeb3Fun.IsValidEthAddress(account.Address))
                                    {
                                        // An invalid address gets state 3 on the account too, so
                                        // later passes leave it out.
                                        account.State = 3;
                                        chainResult.State = 3;
                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                        continue;
                                    }
                                    else if (EthWeb3Fun.IsTheSameAddress(account.Address, accountModel.Address))
                                    {
                                        // The main account cannot be its own recipient; the
                                        // account keeps state -1, so each later pass reports -33
                                        // for it again.
                                        chainResult.State = -33;
                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                        continue;
                                    }
                                    else
                                    {
                                        if (chainModel.Symbol != contractModel.Symbol)
                                        {
                                            // TokenAmount below zero means the recipient's balance
                                            // has not been read yet; a stored balance of zero lets
                                            // later passes skip this read.
                                            if (isHolder && account.TokenAmount < 0)
                                            {
                                                // Once BalanceTryTimes reaches tryMaxTimes, the
                                                // recipient is reported with -36 and skipped.
                                                if (account.BalanceTryTimes >= tryMaxTimes)
                                                {
                                                    chainResult.Id = account.Id;
                                                    chainResult.BidType = 0;
                                                    chainResult.State = -36;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                                    continue;
                                                }

                                                chainResult.SetBidType(ChainAcquisitionType.TokenBalance);
                                                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);

                                                // The balance read replaces chainResult, so the row
                                                // Id is set again before the skip report below.
                                                chainResult = EthWeb3Fun.getTokenBalance(contractModel, chainModel.RpcUrl, account.Address);
                                                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                                if (chainResult.State == 1)
                                                {
                                                    // The balance is stored on the account; recipients
                                                    // that already hold tokens are reported with -34 and
                                                    // not paid.
                                                    account.TokenAmount = chainResult.DecimalValue;
                                                    if (chainResult.DecimalValue > 0)
                                                    {
                                                        chainResult.Id = account.Id;
                                                        chainResult.BidType = 0;
                                                        chainResult.State = -34;
                                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                                        continue;
                                                    }
                                                }
                                                else {
                                                    // A failed balance read keeps the account at -1
                                                    // without a report, so it is tried again on the next
                                                    // pass.
                                                    account.State = -1;
                                                    continue;
                                                }
                                            }

                                            if (isNonceZero)
                                            {
                                                // Once ZeroTryTimes reaches tryMaxTimes, the account
                                                // is set to -17, which keeps it out of the -1 filter
                                                // in later passes, and the row is reported with
                                                // BidType 0.
                                                if (account.ZeroTryTimes >= tryMaxTimes)
                                                {
                                                    chainResult.Id = account.Id;
                                                    chainResult.BidType = 0;
                                                    account.State = -17;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);

                                                    continue;
                                                }
                                                // The nonce is read only while TranCount is
                                                // negative. A value of zero or less reports -35 and
                                                // skips the recipient, and a failed read leaves it
                                                // at -1 for the next pass.
                                                if (account.TranCount < 0)
                                                {
                                                    chainResult.SetBidType(ChainAcquisitionType.AccountNonce);
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);

                                                    chainResult = EthWeb3Fun.getNonceByAddress(chainModel.RpcUrl, account.Address);
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                                    if (chainResult.State == 1)
                                                    {
                                                        if (chainResult.IntValue <= 0)
                                                        {
                                                            chainResult.Id = account.Id;
                                                            chainResult.BidType = 0;
                                                            chainResult.State = -35;
                                                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        account.State = -1;
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The recipient passed every filter: it counts toward the
                                    // current pack, and state -2 marks it for packOneTransaction.
                                    count++;
                                    account.State = -2;
                                    chainResult.State = -2;
                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);

                                    // 合并交易
                                    if (count == maxCountOneTransaction)
                                    {
                                        // The pack is full: accounts from startIndex to i that are
                                        // at -2 go into one contract call using startNonce.
                                        chainResult = packOneTransaction(BatchTransferType.BatchTransfer, startIndex, i, count, startNonce);
                                        // States 0, 1, 2 and -150 count as sent, so an explicit
                                        // nonce moves on to the next value.
                                        if (chainResult.State == 0 || chainResult.State == 1 || chainResult.State == 2 || chainResult.State == -150)
                                        {
                                            if (startNonce >= 0)
                                            {
                                                startNonce++;
                                            }
                                        }
                                        else
                                        {
                                            // On -104 the pack is rebuilt with the pack size cut
                                            // to 60. Every selected account in the range not at
                                            // -1, including ones marked 3 or -17 earlier, goes
                                            // back to -1 and is filtered again.
                                            if (chainResult.State == -104)
                                            {
                                                for (nuint j = startIndex; j < i+1; j++)
                                                {
                                                    AccountModel tmpAccount = accountArray.GetItem<AccountModel>(j);
                                                    if (tmpAccount.IsChoice && tmpAccount.State != -1)
                                                    {
                                                        tmpAccount.State = -1;
                                                    }
                                                }
                                                count = 0;
                                                maxCountOneTransaction = 60;
                                                //重新跑这一包的交易: i++后从startIndex开始(startIndex为0时减1回绕)
                                                i = startIndex - 1;
                                                continue;
                                            }
                                            else
                                            {
                                                // -20000 comes from packOneTransaction's allowance
                                                // or approve step and does not stop the run; the
                                                // pack's accounts stay at -2 and the next pack
                                                // starts. Any other failure is reported and ends the
                                                // run.
                                                if (chainResult.State != -20000)
                                                {
                                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);

                                                    isRun = false;
                                                    return;
                                                }
                                            }
                                        }

                                     
                                        // The next pack begins after the last account of this one.
                                        startIndex = i + 1;
                                        count = 0;
                                    }
                                }
                            }
                            // Recipients left after the loop form a final smaller pack ending at
                            // the last index. With 250 eligible recipients and a pack size of 100,
                            // this sends 100, then 100, then 50.
                            if (count > 0)
                            {
                                ChainResultModel chainResult = packOneTransaction(BatchTransferType.BatchTransfer, startIndex, accountArray.Count - 1, count, startNonce);
                                if (chainResult.State == 0 || chainResult.State == 1 || chainResult.State == 2 || chainResult.State == -150)
                                {
                                    if (startNonce >= 0)
                                    {
                                        startNonce++;
                                    }
                                }
                                else
                                {
                                    // Same rule as for full packs: only -20000 lets the pass
                                    // finish normally, and any other failure is reported and stops
                                    // the run.
                                    if (chainResult.State != -20000)
                                    {
                                        isRun = false;

                                        batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                        return;
                                    }
                                }
                                count = 0;
                            }

                            // Decides whether another pass is needed.
                            ChainResultModel resultLast = new ChainResultModel();
                            
                            //一直没有需要交易的
                            if (!isHash)
                            {
                                // No selected account was waiting, so the batch is complete.
                                resultLast.IsLast = true;
                                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, resultLast);

                                isRun = false;
                            }
                            else
                            {
                                // whileTimes counts passes that found work. With tryMaxTimes at 4,
                                // the check first succeeds when whileTimes is 5, so at most six
                                // such passes run before IsLast is sent.
                                if (whileTimes > tryMaxTimes)
                                {
                                    resultLast.IsLast = true;
                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, resultLast);
                                    isRun = false;
                                }

                                whileTimes++;
                            }

                            break;
                        case BatchTransferType.BatchToSingle:
                            // These calls change the thread-pool limits for the whole process,
                            // setting the minimum to 480 and the maximum to 500 worker and I/O
                            // threads; each account's send below is queued as its own work item.
                            ThreadPool.SetMinThreads(480, 480);
                            ThreadPool.SetMaxThreads(500, 500);
                            for (nuint i = 0; i < accountArray.Count; i++)
                            {
                                ChainResultModel chainResult = new ChainResultModel();
                                AccountModel fromAccount = accountArray.GetItem<AccountModel>(i);
                                chainResult.Id = fromAccount.Id;
                                //只转化选中的本地交易状态都为等待状态
                                if (fromAccount.IsChoice)
                                {
                                    // txFee starts at zero for each account and is computed at
                                    // most once from the gas estimate.
                                    decimal txFee = 0;
                                    // Accounts not at -1 are skipped, unless auto mode is on; auto
                                    // mode resets them to -1 and retries them on every pass.
                                    if (fromAccount.State != -1)
                                    {
                                        if (!isAutoBatchToSingle)
                                        {
                                            continue;
                                        }
                                        else {
                                            fromAccount.State = -1;
                                        }
                                    }
                                    // A source equal to the main account reports -33 and an
                                    // invalid address reports 3; neither changes the account's own
                                    // state.
                                    if (EthWeb3Fun.IsTheSameAddress(fromAccount.Address, accountModel.Address))
                                    {
                                        chainResult.State = -33;
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        continue;
                                    }
                                    else if (!EthWeb3Fun.IsValidEthAddress(fromAccount.Address))
                                    {
                                        chainResult.State = 3;
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        continue;
                                    }
                                    // State -2 marks the account as taken. toAccountTmp carries
                                    // the main address as destination, with this account's Amount
                                    // and the main account's TokenId.
                                    fromAccount.State = -2;
                                    AccountModel toAccountTmp = new AccountModel();
                                    toAccountTmp.Address = accountModel.Address;
                                    toAccountTmp.Amount = fromAccount.Amount;
                                    toAccountTmp.TokenId = accountModel.TokenId;
                                    // One-element path and amounts arrays: path[0] is the
                                    // destination and amounts[0] the wei value, the shape taken by
                                    // both the multi-send call and the plain transfer.
                                    string[] path = new string[1];
                                    BigInteger[] amounts = new BigInteger[1];
                                    path[0] = toAccountTmp.Address;
                                    if (chainModel.Symbol == contractModel.Symbol)
                                    {
                                        contractModel.UnitDecimal = 18;
                                    }
                                    if (!isBacthNft)
                                    {
                                        // Provisional amount of a tenth of Amount. The native
                                        // branch replaces it twice, first with a hundredth of the
                                        // balance for estimation and then with the final amount;
                                        // the token branch overwrites it only in all-amount mode.
                                        amounts[0] = EthWeb3Fun.getWei(toAccountTmp.Amount / 10, contractModel.UnitDecimal);
                                    }
                                    if (chainModel.Symbol == contractModel.Symbol)
                                    {
                                        chainResult.SetBidType(ChainAcquisitionType.ChainBalance);
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);


                                        // Reads the source account's native balance; the row Id is
                                        // restamped on the returned result before reporting it.
                                        chainResult = EthWeb3Fun.chainBalance(chainModel.RpcUrl, fromAccount.Address);
                                        chainResult.Id = fromAccount.Id;
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                                        decimal ethBalance = chainResult.DecimalValue;

                                        // A zero balance reports -31 and a negative one -36; in
                                        // both cases the account is skipped while keeping state
                                        // -2.
                                        if (ethBalance == 0)
                                        {
                                            chainResult.Id = fromAccount.Id;
                                            chainResult.BidType = 0;
                                            chainResult.State = -31;
                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                            continue;
                                        }
                                        else if (ethBalance < 0)
                                        {
                                            chainResult.Id = fromAccount.Id;
                                            chainResult.BidType = 0;
                                            chainResult.State = -36;
                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                            continue;
                                        }

                                        if (!isBacthNft)
                                        {
                                            // Gas is estimated with a hundredth of the balance as
                                            // the recipient amount and the full balance as value;
                                            // a balance of 2 gives an amounts entry of 0.02 in
                                            // wei.
                                            amounts[0] = EthWeb3Fun.getWei(ethBalance / 100, contractModel.UnitDecimal);
                                        }
                                        BigInteger estimateGas = 0;
                                        decimal ethValue = ethBalance;
                                        chainResult.SetBidType(ChainAcquisitionType.EstimateSendEth);
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        // With a multi-send contract the estimate is for its
                                        // payable call; otherwise it is for a plain transfer to
                                        // path[0].
                                        if (!string.IsNullOrEmpty(multiContract.Address))
                                        {
                                            chainResult = EthWeb3Fun.estimateSendEth(chainModel, fromAccount, multiContract, ethValue, path, amounts);
                                        }
                                        else
                                        {
                                            chainResult = EthWeb3Fun.estimateTransfer(chainModel, fromAccount, path[0], amounts[0]);
                                        }
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                                        estimateGas = chainResult.BigValue;
                                        // Pads the estimate by 10% using integer division: 21000
                                        // becomes 21000 + 2100 = 23100, and 25 becomes 27.
                                        estimateGas += (estimateGas * 10 / 100);

                                        // A positive estimate below the run's largest is raised to
                                        // it; otherwise it becomes the new largest. A zero
                                        // estimate with nothing seen yet is retried once after a
                                        // second, and a zero estimate with an earlier value reuses
                                        // that value.
                                        if (estimateGas > 0)
                                        {
                                            if (estimateGas < batchToSingleEstimateGas)
                                            {
                                                estimateGas = batchToSingleEstimateGas;
                                            }
                                            else
                                            {
                                                batchToSingleEstimateGas = estimateGas;
                                            }
                                        }
                                        else if (batchToSingleEstimateGas == 0)
                                        {
                                            Thread.Sleep(1000);
                                            chainResult.SetBidType(ChainAcquisitionType.EstimateSendEth);
                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                            if (!string.IsNullOrEmpty(multiContract.Address))
                                            {
                                                chainResult = EthWeb3Fun.estimateSendEth(chainModel, fromAccount, multiContract, ethValue, path, amounts);
                                            }
                                            else
                                            {
                                                chainResult = EthWeb3Fun.estimateTransfer(chainModel, fromAccount, path[0], amounts[0]);
                                            }
                                            estimateGas = chainResult.BigValue;
                                            estimateGas += (estimateGas * 10 / 100);
                                            chainResult.SetBidType(ChainAcquisitionType.EstimateSendEth);
                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        }
                                        else
                                        {
                                            estimateGas = batchToSingleEstimateGas;
                                        }
                                        // GasPrice is treated as gwei: it is multiplied by 1e9 to
                                        // get wei and then converted to ether, so a GasPrice of 5
                                        // gives 0.000000005 per gas unit.
                                        decimal gasmax = Web3.Convert.FromWei(new BigInteger(chainModel.GasPrice * 1000000000), Nethereum.Util.UnitConversion.EthUnit.Ether);

                                        //需要预留的手续费计算
                                        decimal gasMinEth = (decimal)estimateGas * gasmax /
                                        path.Length *
                                        Convert.ToDecimal(1.15);

                                        // gasMinEth is gas times price per path entry with a 15%
                                        // margin, and txFee is 70% of it. Example: 23100 gas at 5
                                        // gwei gives 0.0001155; times 1.15 that is 0.000132825, so
                                        // txFee is 0.0000929775.
                                        if (txFee <= 0)
                                        {
                                            txFee = gasMinEth - (gasMinEth * Convert.ToDecimal(0.30));
                                        }

                                        // All-amount mode: the recipient amount keeps both fees
                                        // back, while the value sent keeps back only gasMinEth.
                                        // With balance 0.01 and the figures above, amounts[0] is
                                        // 0.0097741975 and the payable value is 0.009867175. The
                                        // checked amount must be positive, else -32 is reported.
                                        if (isAllAmountBatchToSingle)
                                        {
                                            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                            toAccountTmp.Amount = ethBalance - gasMinEth - txFee;
                                            fromAccount.Amount = ethBalance - gasMinEth;
                                            if (!String.IsNullOrEmpty(multiContract.Address))
                                            {
                                                if (toAccountTmp.Amount <= 0)
                                                {
                                                    chainResult.Id = fromAccount.Id;
                                                    chainResult.BidType = 0;
                                                    chainResult.State = -32;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                    continue;
                                                }
                                                else
                                                {
                                                    amounts[0] = EthWeb3Fun.getWei(toAccountTmp.Amount, contractModel.UnitDecimal);
                                                }
                                            }
                                            else
                                            {
                                                if (fromAccount.Amount <= 0)
                                                {
                                                    chainResult.Id = fromAccount.Id;
                                                    chainResult.BidType = 0;
                                                    chainResult.State = -32;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                    continue;
                                                }
                                                else
                                                {
                                                    amounts[0] = EthWeb3Fun.getWei(fromAccount.Amount, contractModel.UnitDecimal);
                                                }
                                            }
                                          
                                        }
                                        else
                                        {
                                            // Fixed-amount mode: the balance must exceed Amount
                                            // plus gasMinEth plus txFee. With balance 0.01 and
                                            // Amount 0.005, the spare 0.005 beats 0.0002258025, so
                                            // the recipient gets 0.005 and the payable value
                                            // becomes 0.0050929775; a short balance reports -32.
                                            if (ethBalance < fromAccount.Amount)
                                            {
                                                chainResult.Id = fromAccount.Id;
                                                chainResult.BidType = 0;
                                                chainResult.State = -32;
                                                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                continue;
                                            }

                                            decimal feeTotal = gasMinEth + txFee;

                                            if ((ethBalance - fromAccount.Amount) > (feeTotal))
                                            {
                                                // fromAccount.Amount is written back to the shared
                                                // account and is later read by the queued send as
                                                // the payable value.
                                                toAccountTmp.Amount = fromAccount.Amount;
                                                fromAccount.Amount = fromAccount.Amount + txFee;
                                                amounts[0] = EthWeb3Fun.getWei(toAccountTmp.Amount, contractModel.UnitDecimal);
                                            }
                                            else
                                            {
                                                chainResult.Id = fromAccount.Id;
                                                chainResult.BidType = 0;
                                                chainResult.State = -32;
                                                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                continue;
                                            }
                                        }

                                        // The limit is checked against the balance after the
                                        // amounts are sized; an account under it reports -30 and
                                        // keeps state -2.
                                        if (ethBalance < batchToSingleLimit)
                                        {
                                            chainResult.Id = fromAccount.Id;
                                            chainResult.BidType = 0;
                                            chainResult.State = -30;
                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                            continue;
                                        }
                                        // fromAccount, path, amounts and estimateGas are declared
                                        // inside the loop body, so each queued item captures this
                                        // iteration's variables; fromAccount.Amount is read only
                                        // when the item runs.
                                        ThreadPool.QueueUserWorkItem((state) =>
                                       {
                                           BatchToSingleEth(fromAccount, fromAccount.Amount, path, amounts, estimateGas);
                                       });

                                        // The half-second pause spaces out submissions, so queuing
                                        // 100 eligible accounts takes at least 50 seconds.
                                        Thread.Sleep(500);
                                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    }
                                    else
                                    {
                                        // Token source: the token balance decides the outcome.
                                        // Zero reports -31 and negative reports 5, and neither
                                        // queues a send.
                                        chainResult.SetBidType(ChainAcquisitionType.TokenBalance);
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                                        chainResult = EthWeb3Fun.getTokenBalance(contractModel, chainModel.RpcUrl, fromAccount.Address);
                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                                        chainResult.Id = fromAccount.Id;
                                        decimal amountOld = chainResult.DecimalValue;
                                        if (amountOld == 0)
                                        {
                                            chainResult.State = -31;
                                            chainResult.BidType = 0;

                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        }
                                        else if (amountOld < 0)
                                        {
                                            chainResult.State = 5;
                                            chainResult.BidType = 0;

                                            batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                        }
                                        else
                                        {
                                            BigInteger estimateGas = 0;
                                            if (!isBacthNft)
                                            {
                                                // All-amount mode sends the whole token balance.
                                                // Otherwise the balance must cover the account's own
                                                // Amount, which toAccountTmp already holds, or -32
                                                // is reported.
                                                if (isAllAmountBatchToSingle)
                                                {
                                                    toAccountTmp.Amount = amountOld;
                                                    amounts[0] = EthWeb3Fun.getWei(toAccountTmp.Amount, contractModel.UnitDecimal);
                                                }
                                                else
                                                {
                                                    if (amountOld < fromAccount.Amount)
                                                    {
                                                        chainResult.State = -32;
                                                        chainResult.BidType = 0;

                                                        batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                        continue;
                                                    }
                                                }

                                                // The limit applies to the amount being sent, not to
                                                // the balance.
                                                if (toAccountTmp.Amount < batchToSingleLimit)
                                                {
                                                    chainResult.State = -30;
                                                    chainResult.BidType = 0;

                                                    batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                    continue;
                                                }

                                                chainResult.SetBidType(ChainAcquisitionType.EstimateTransfer);
                                                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                // Gas is estimated for this exact token transfer to
                                                // the main account.
                                                chainResult = EthWeb3Fun.estimateTransferContract(chainModel, contractModel, fromAccount, toAccountTmp);                                         
                                                estimateGas = chainResult.BigValue;
                                                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                            }


                                            // Same 10% padding. For NFTs estimateGas is still zero
                                            // here, so it goes straight to the fallback below.
                                            estimateGas +=(estimateGas *10/100);

                                            // Positive estimates follow the shared maximum as in
                                            // the native branch. When none has been seen, the
                                            // retry after one second is padded and stored as the
                                            // new shared value, even if it is zero.
                                            if (estimateGas > 0)
                                            {
                                                if(estimateGas < batchToSingleEstimateGas)
                                                {
                                                    estimateGas = batchToSingleEstimateGas;
                                                }
                                                else {
                                                    batchToSingleEstimateGas = estimateGas;
                                                }
                                            }
                                           else if (batchToSingleEstimateGas == 0)
                                            {
                                                Thread.Sleep(1000);
                                                if (!isBacthNft)
                                                {
                                                    chainResult.SetBidType(ChainAcquisitionType.EstimateTransfer);
                                                    batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                    chainResult = EthWeb3Fun.estimateTransferContract(chainModel, contractModel, fromAccount, toAccountTmp);
                                                    estimateGas = chainResult.BigValue;
                                                    batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);
                                                }

                                                estimateGas +=(estimateGas *10/100);

                                                batchToSingleEstimateGas = estimateGas;
                                            }
                                            else {
                                                estimateGas = batchToSingleEstimateGas;
                                            }
                                        
                                            // Each account's token transfer runs in its own
                                            // thread-pool item with the chosen gas limit.
                                            ThreadPool.QueueUserWorkItem((state) =>
                                            {
                                                BatchToSingleErc(fromAccount, toAccountTmp, estimateGas);
                                            });
                                            Thread.Sleep(500);
                                        }
                                    }
                                }
                            }
                            // Without auto mode one pass ends the run. With it, the loop starts
                            // another pass right away, with no pause between passes beyond the
                            // per-account waits.
                            if (!isAutoBatchToSingle)
                            {
                                isRun = false;
                            }
                            break;
                        // Any other mode stops the run at once.
                        default:
                            isRun = false;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds and sends one pack. It walks startIndex to endIndex inclusive, takes each
        /// selected account at state -2 in order, and fills arrays sized by count, so count must
        /// equal the number of such accounts. Token packs go through the allowance check and
        /// sendErc20, and native packs through sendEth. The send result is returned to run and also
        /// reported to each packed row on a separate thread.
        /// </summary>
        private ChainResultModel packOneTransaction(BatchTransferType batchTransferOperType, nuint startIndex, nuint endIndex, int count, long nonce)
        {
            string[] accounts = new string[count];
            BigInteger[] amounts = new BigInteger[count];
            int k = 0;
            decimal values = 0;
            decimal approveValues = 0;
            ChainResultModel chainResult = new ChainResultModel();
            for (nuint j = startIndex; j <= endIndex; j++)
            {
                AccountModel account = accountArray.GetItem<AccountModel>(j);
                if (account.IsChoice && account.State == -2)
                {
                    // TransferAmount's Description text is parsed as a decimal; text that does not
                    // parse throws, and run's catch turns that into the end of the run.
                    decimal amountTmp = decimal.Parse(account.TransferAmount.Description);

                    accounts[k] = account.Address;
                    // values is the pack total used as the native value; approveValues is the
                    // total the allowance must cover.
                    values += amountTmp;
                    approveValues += amountTmp;
                    if (!isBacthNft)
                    {
                        // Token amounts are scaled to wei by UnitDecimal; NFT packs pass TokenId
                        // instead.
                        amounts[k] = EthWeb3Fun.getWei(amountTmp, contractModel.UnitDecimal);
                    }
                    else
                    {
                        amounts[k] = account.TokenId;
                    }
                    k++;
                }
            }
            if (!isEth)
            {
                if (!isBacthNft)
                {
                    decimal newAllowance = -1;
                    // The cached allowance is used while it covers this pack; otherwise it is read
                    // again from the chain. Example: a cached 1000 with a 300 pack is used as is
                    // and drops to 700 after sending; a later 800 pack triggers a fresh read.
                    if (allowanceCount < approveValues)
                    {
                        newAllowance = EthWeb3Fun.getAllowance(contractModel, chainModel.RpcUrl, accountModel.Address, multiContract.Address).DecimalValue;
                    }
                    else
                    {
                        newAllowance = allowanceCount;
                    }

                    // A negative allowance value returns -20000 without sending anything.
                    if (newAllowance >= 0)
                    {
                        if (newAllowance < approveValues)
                        {
                            decimal approveMaxValue = decimal.MaxValue;
                            if (approveValues > approveMaxValue)
                            {
                                approveMaxValue = approveValues;
                            }

                            //授权
                            ChainResultModel approveResult = EthWeb3Fun.tokenApprove(chainModel, contractModel, accountModel, approveMaxValue, multiContract.Address);

                            // Approve state -100 is passed back and stops the run; any other
                            // approve failure becomes -20000, which run treats as a skipped pack.
                            if (approveResult.State != 1)
                            {
                                if (approveResult.State == -100)
                                {
                                    chainResult.State = approveResult.State;
                                }
                                else
                                {
                                    chainResult.State = -20000;
                                }
                            }
                            else
                            {
                                // After approve, the cache is set to the approved value and then
                                // reduced by the pack total once the pack is sent.
                                allowanceCount = approveMaxValue;
                                if (approveResult.State == 1)
                                {
                                    chainResult.SetBidType(ChainAcquisitionType.SendErc20);
                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                    chainResult = EthWeb3Fun.sendErc20(chainModel, accountModel, contractModel, multiContract, 0, accounts, amounts, nonce);

                                    allowanceCount = allowanceCount - (approveValues);

                                    batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                                }
                            }
                        }
                        else
                        {                
                            // The allowance already covers the pack, so it is sent directly and
                            // the total is subtracted from the cache.
                            chainResult.SetBidType(ChainAcquisitionType.SendErc20);
                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                            chainResult = EthWeb3Fun.sendErc20(chainModel, accountModel, contractModel, multiContract, 0, accounts, amounts, nonce);

                            allowanceCount = allowanceCount - (approveValues);

                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                        }
                    }
                    else
                    {
                        chainResult.State = -20000;
                    }
                }
            }
            else
            {
                // Native pack: values is sent as the value alongside the per-recipient wei
                // amounts, with the nonce from run.
                chainResult.SetBidType(ChainAcquisitionType.SendEth);
                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                chainResult = EthWeb3Fun.sendEth(chainModel, accountModel, contractModel, multiContract, values, 0, accounts, amounts, nonce, 0);

                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
            }

            // A copy of the result is reported with BidType 0 to every selected row in the range
            // that is still at -2. One rowResult instance is reused for all rows, with only its Id
            // changing between calls, and this thread reads account states while run goes on.
            ChainResultModel rowResult = new ChainResultModel(chainResult) { TransHash = chainResult.TransHash, DecimalValue = chainResult.DecimalValue, CreateTime = chainResult.CreateTime };
            new Thread(() =>
            {
                for (nuint j = startIndex; j <= endIndex; j++)
                {
                    AccountModel account = accountArray.GetItem<AccountModel>(j);
                    //只转化选中的本地交易状态都为等待状态
                    if (account.IsChoice)
                    {
                        rowResult.Id = account.Id;

                        if (account.State == -2)
                        {
                            rowResult.BidType = 0;
                            batchTransferByContractDelegate(BatchTransferType.BatchTransfer, rowResult);
                        }
                    }
                }
            }).Start();

            // run resumes only after this 100 ms pause, so each pack takes at least that long.
            Thread.Sleep(100);

            return chainResult;
        }

        /// <summary>
        /// Runs in a thread-pool item per source account. With a multi-send contract it calls
        /// sendEthBatchToSingle with payableAmount as value and nonce -1; otherwise it sends a
        /// plain SendToken of amounts[0] to path[0] with the given gas limit. The progress event
        /// goes out with BatchTransfer as mode and the result twice with BatchToSingle, the second
        /// time with BidType 0. An exception ends the method with no result event for that account.
        /// </summary>
        public void BatchToSingleEth(AccountModel fromAccount, decimal payableAmount, string[] path, BigInteger[] amounts, BigInteger gasLimit)
        {
            try
            {
                ChainResultModel chainResult = new ChainResultModel();
                chainResult.SetBidType(ChainAcquisitionType.SendEth);
                batchTransferByContractDelegate(BatchTransferType.BatchTransfer, chainResult);
                if (!string.IsNullOrEmpty(multiContract.Address))
                {
                    chainResult = EthWeb3Fun.sendEthBatchToSingle(chainModel, fromAccount, contractModel, multiContract, payableAmount, -1, path, amounts, gasLimit);
                }
                else
                {
                    chainResult = EthWeb3Fun.SendToken(chainModel, fromAccount, gasLimit, path[0], amounts[0]);
                }
                chainResult.Id = fromAccount.Id;
                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                chainResult.BidType = 0;
                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Thread-pool body for one token source: it sends toAccountTmp.Amount of the token to the
        /// main address with estimateGas as the limit, then reports the result, stamped with the
        /// source Id and BidType 0 on the second report. For NFT runs it returns without doing
        /// anything.
        /// </summary>
        public void BatchToSingleErc(AccountModel fromAccount, AccountModel toAccountTmp, BigInteger estimateGas)
        {
            if (!isBacthNft)
            {
                ChainResultModel chainResult = new ChainResultModel();
                chainResult.SetBidType(ChainAcquisitionType.TokenTransfer);
                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                chainResult = EthWeb3Fun.transferContract(chainModel, fromAccount, contractModel, toAccountTmp, estimateGas);

                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

                chainResult.Id = fromAccount.Id;
                chainResult.BidType = 0;
                batchTransferByContractDelegate(BatchTransferType.BatchToSingle, chainResult);

            }
        }
    }
}
