/*
 * Runs one trading worker for a single token pair. It repeatedly scans user-placed buy or sell
 * orders and submits router swaps, balance and allowance queries, and approvals through the
 * Web3Ext helpers. The mode given at construction picks one of four scans. Each scan takes a write
 * lock over its order list, moves every order's State and loop counters forward, and reports every
 * step through the caller's delegate. Pair prices, reserves and the pair address arrive from
 * outside through setPriceReserves and setLPAddress, and the grab scans read them to decide when
 * to act. When a scan finds nothing left to watch it clears isRun, which ends the loop in run.
 */
using System;
using System.IO;
using System.Threading;
using Foundation;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using Web3Tool.FunClass;

using Web3Tool.DataModel;
using System.Numerics;

using Nethereum.Contracts;
using Nethereum.Web3.Accounts;
using Web3Tool.Enum;


namespace Web3Tool.UIThread
{
    /// <summary>
    /// One instance serves one pair and one mode. The order lists are public so callers can fill
    /// them before run starts and the scans can then advance each order in place.
    /// </summary>
    public class LPSwapThread : BaseThread
    {
        /// <summary>
        /// Chooses which scan run calls on each iteration. Most delegate calls also pass it as
        /// their first argument, so listeners can tell which mode produced a result.
        /// </summary>
        public LPSwapType lPSwapType = LPSwapType.GrabLPSwapBuy;
        /// <summary>
        /// Receives every progress report. A swap step usually reports three times: once with
        /// BidType set before the call, once with the helper's result, and once after BidType is
        /// cleared to None.
        /// </summary>
        LPSwapDelegate lPSwapDelegate;
        ChainModel chainModel;

        /// <summary>
        /// Pair snapshot shared with the caller. setPriceReserves and setLPAddress write it, and
        /// the scans read TokenAPrice and the reserves from it without taking any lock.
        /// </summary>
        LPInfoModel lPEntity;
        /// <summary>
        /// Static, so every LPSwapThread instance shares it. Only the Dex auto buy scan takes it,
        /// which means Dex auto buy passes of different workers run one at a time.
        /// </summary>
        public static ReaderWriterLockSlim lPBuyPutUpEntityArrLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Static like the buy lock and taken only by the Dex auto sell scan, so sell passes across
        /// all workers are serialised.
        /// </summary>
        public static ReaderWriterLockSlim lPSellPutUpEntityArrLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Per-instance lock that the grab buy scan holds for its whole pass, including inline
        /// stop-limit swaps.
        /// </summary>
        public ReaderWriterLockSlim buyPutUpMonitorLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Per-instance lock that the grab sell scan holds for its whole pass.
        /// </summary>
        public ReaderWriterLockSlim sellPutUpMonitorLock = new ReaderWriterLockSlim();

        ContractModel contractAModel = new ContractModel();
        ContractModel contractBModel = new ContractModel();
        ContractModel contractRouter = new ContractModel();
        public ContractModel contractEntityMulti;
        /// <summary>
        /// Only its Address is read. It stays empty until setLPAddress is called, and until then
        /// the grab buy scan returns before doing any work.
        /// </summary>
        ContractModel contractLP = new ContractModel();

        /// <summary>
        /// Both buy scans enumerate this array and cast each element to LPPutUpModel, so it must
        /// hold only that type.
        /// </summary>
        public NSMutableArray lPBuyPutUpEntityArr = new NSMutableArray();
        /// <summary>
        /// Both sell scans enumerate this collection with foreach. If it is changed during a pass,
        /// enumeration throws, the scan's catch swallows the exception, and the rest of that pass
        /// is skipped.
        /// </summary>
        public ObservableCollection<LPPutUpModel> lPSellPutUpEntityArr = new ObservableCollection<LPPutUpModel>();

        /// <summary>
        /// Reset to false at the start of every grab sell pass. It becomes true when any order
        /// still needs watching, and a pass that leaves it false ends the worker.
        /// </summary>
        bool hasPutUpSell;
        bool isBuyStartDexSwap = true;

        /// <summary>
        /// Replaces the default ContractModel field values with the caller's objects. contractLP
        /// keeps its empty address, so the grab buy scan waits until setLPAddress is called.
        /// </summary>
        public LPSwapThread(LPSwapType lPSwapType, LPSwapDelegate lPSwapDelegate, ChainModel chain,
        ContractModel contractRouter, LPInfoModel lPInfo, ContractModel contractA, ContractModel contractB)
        {
            this.lPSwapType = lPSwapType;
            this.lPSwapDelegate = lPSwapDelegate;
            chainModel = chain;
            this.contractRouter = contractRouter;
            this.lPEntity = lPInfo;
            this.contractAModel = contractA;
            this.contractBModel = contractB;
        }

        /// <summary>
        /// Runs one scan per iteration with no pause between passes. A pass decides whether to
        /// continue by leaving isRun set or clearing it. Because the try wraps the whole while
        /// loop, any exception that escapes a pass ends the worker silently. A type with no case,
        /// such as AliveTime, makes the loop spin without doing anything.
        /// </summary>
        public override void run()
        {
            try
            {

                // These limits apply to the whole process thread pool, not just this worker, and
                // are set again each time run starts. The minimum is set before the maximum, and
                // the maximum of 500 stays above it. The high minimum lets work items queued by
                // the fast grab orders start without waiting for the pool to add threads
                // gradually.
                ThreadPool.SetMinThreads(480, 480);
                ThreadPool.SetMaxThreads(500, 500);
                while (isRun)
                {
                    switch (lPSwapType)
                    {
                        case LPSwapType.GrabLPSwapBuy:
                            {
                                startGrabSwapBuyThread();
                            }
                            break;
                        case LPSwapType.GrabLPSwapSell:
                            {
                                startGrabSwapSellThread();
                            }
                            break;

                        case LPSwapType.DexAutoLPSwapBuy:
                            {

                                startDexAutoSwapBuyThread(lPSwapDelegate);
                            }
                            break;
                        case LPSwapType.DexAutoLPSwapSell:
                            {
                                startDexAutoSwapSellThread();
                            }
                            break;
                    }



                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Performs one grab buy pass. It first sends an AliveTime heartbeat, then waits for a pair
        /// address. Each order with loops left and reserves at or above its optional floors is
        /// loaded with token B as input, sized by AmountB, and handled by OrderType. Fast buys are
        /// queued to the thread pool. Stop-limit buys run inline once the price falls to BuyPrice.
        /// Orders that succeeded with delay or increase options go on to the second sell.
        /// </summary>
        public void startGrabSwapBuyThread()
        {
            var bidResult = new ChainResultModel();
            bidResult.Sequence = 1;
            // The "ss" format gives two-digit seconds, for example "07", so a listener can see the
            // worker is still cycling. The heartbeat carries no order, so the delegate receives
            // null.
            bidResult.StrValue = DateTime.Now.ToString("ss");
            this.lPSwapDelegate.Invoke(LPSwapType.AliveTime, bidResult, null);
            // Returns before the lock is taken. run calls straight back in, so every pass ends
            // here until setLPAddress supplies an address.
            if (String.IsNullOrEmpty(contractLP.Address))
            {
                return;
            }

            // Becomes true whenever an order still needs watching. If no order sets it, the pass
            // ends the worker.
            bool isNoStart = false;
            try
            {
                // Held for the whole pass, including the network calls of inline stop-limit buys.
                // Any other thread waiting on buyPutUpMonitorLock therefore waits until those
                // calls return. The finally block releases it.
                buyPutUpMonitorLock.EnterWriteLock();

                // Only orders with LoopSwapCount above zero are visited. After its last loop is
                // used, an order is no longer looked at here, including its Success branch.
                foreach (LPPutUpModel lPPutUp in lPBuyPutUpEntityArr)
                {
                    //循环执行跨度.
                    if (lPPutUp.LoopSwapCount > 0)
                    {
                        //池子未达到设定的容量前,不执行交易
                        if (lPPutUp.IsTokenAReservesLimit && lPEntity.TokenAReserves < lPPutUp.TokenAReservesLimit)
                        {
                            // Example: with IsTokenAReservesLimit set, a limit of 1000 and
                            // reserves of 800, the order is skipped for this pass. Skipped orders
                            // do not set isNoStart, so a pass in which every order is waiting on
                            // reserves ends the worker.
                            continue;
                        }
                        // Works the same way as the token A floor but checks the pair's token B
                        // reserves. Both floors must be met before the order is considered.
                        if (lPPutUp.IsTokenBReservesLimit && lPEntity.TokenBReserves < lPPutUp.TokenBReservesLimit)
                        {
                            continue;
                        }

                        lPPutUp.SwapEntity.Slippage = lPPutUp.Slippage;
                        // AmountB goes through its string form, so its ToString output must parse
                        // as a decimal under the current culture, or the pass's catch ends the
                        // scan.
                        lPPutUp.SwapEntity.AmountIn = decimal.Parse(lPPutUp.AmountB.ToString());
                        lPPutUp.SwapEntity.TokenCode = contractBModel.Symbol;

                        var orderType = lPPutUp.OrderType;
                        // OrderType is an int compared against enum casts. Only LPFastBuy and
                        // LPStopLimit are handled, and any other type leaves the order untouched
                        // and does not keep the worker alive.
                        switch (orderType)
                        {
                            case (int)LPOrderType.LPFastBuy:
                                //同1个是全部抢单执行二次交易.
                                {
                                    if (lPPutUp.State == (int)TransState.Ready)
                                    {
                                        // The order moves to Run before the work item is queued,
                                        // so the next pass sees Run and does not queue a second
                                        // swap for the same loop. Example: LoopSwapCount 3 and
                                        // LoopedSwapCount 0 become 2 and 1.
                                        lPPutUp.State = (int)TransState.Run;
                                        bidResult.State = (int)TransState.Run;
                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                        lPPutUp.LoopSwapCount--;
                                        lPPutUp.LoopedSwapCount++;
                                        // Reports with the literal GrabLPSwapBuy type and a Run
                                        // state before the swap is handed off.
                                        this.lPSwapDelegate.Invoke(LPSwapType.GrabLPSwapBuy, bidResult, lPPutUp);
                                        // swapGrabExeBuy runs on a pool thread after this pass may
                                        // have released the lock, and it writes State,
                                        // DealDateTime and FirstPrice on the same order object
                                        // that later passes read.
                                        System.Threading.ThreadPool.QueueUserWorkItem(state =>
                                        {
                                            swapGrabExeBuy(lPPutUp);
                                        });

                                        //买入成功后执行卖出价格高位
                                        if (lPPutUp.State == (int)TransState.Success)
                                        {
                                            if (lPPutUp.IsDelaySell || lPPutUp.IsIncreaseSell)
                                            {
                                                startSwapSellSecondThread(lPPutUp);
                                                if (lPPutUp.SecondState == (int)TransState.Ready)
                                                {
                                                    isNoStart = true; //有一条二次交易记录，监测状态    
                                                }
                                            }
                                        }
                                        // Set whether or not a second sell started, so an order
                                        // that has just been queued keeps the worker alive.
                                        isNoStart = true;
                                    }
                                    else if (lPPutUp.State == (int)TransState.Run)
                                    {
                                        // The swap is still running on a pool thread, so the order
                                        // keeps being watched until its result lands in State.
                                        isNoStart = true;
                                    }
                                    else if (lPPutUp.State == (int)TransState.Success)
                                    {
                                        // The second sell is retried on every pass. This order
                                        // keeps the worker alive only while SecondState is Ready;
                                        // once the second sell succeeds, fails out or finds no
                                        // balance, it stops counting.
                                        if (lPPutUp.IsDelaySell || lPPutUp.IsIncreaseSell)
                                        {
                                            startSwapSellSecondThread(lPPutUp);
                                            if (lPPutUp.SecondState == (int)TransState.Ready)
                                            {
                                                isNoStart = true;
                                            }
                                        }
                                    }
                                }
                                break;
                            case (int)LPOrderType.LPStopLimit:
                                {
                                    if (lPPutUp.State == (int)TransState.Ready)
                                    {
                                        // A zero TokenAPrice means setPriceReserves has not
                                        // supplied a price yet. The comparison is skipped, but
                                        // isNoStart is still set, so the worker keeps waiting.
                                        if (this.lPEntity.TokenAPrice != decimal.Zero)
                                        {
                                            // Example: with a BuyPrice of 0.5, a price of 0.48
                                            // triggers the buy, while 0.52 waits for a later pass.
                                            if (this.lPEntity.TokenAPrice <= lPPutUp.BuyPrice)
                                            {
                                                lPPutUp.State = (int)TransState.Run;
                                                lPPutUp.LoopSwapCount--;
                                                lPPutUp.LoopedSwapCount++;
                                                // Called inline on this thread while the lock is
                                                // held, so State is final by the time the loop moves
                                                // on. That is why stop-limit has no Run branch.
                                                this.swapGrabExeBuy(lPPutUp);
                                            }
                                        }

                                        isNoStart = true;
                                    }
                                    else if (lPPutUp.State == (int)TransState.Success)
                                    {
                                        if (lPPutUp.IsDelaySell || lPPutUp.IsIncreaseSell)
                                        {
                                            startSwapSellSecondThread(lPPutUp);
                                            if (lPPutUp.SecondState == (int)TransState.Ready)
                                            {
                                                isNoStart = true;
                                            }
                                        }
                                    }
                                }
                                break;
                        }

                    }
                }

                // No order set isNoStart, so run's loop exits after this pass.
                if (!isNoStart)
                {
                    //结束当前线程操作.
                    this.isRun = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                buyPutUpMonitorLock.ExitWriteLock();
            }

        }

        /// <summary>
        /// Sends one buy for an order. When SwapType is swapExactEthForTokens it pays with the
        /// native coin; any other value goes through swapExactTokensForTokens. It then records deal
        /// data on success and decides whether the order is retried.
        /// </summary>
        void swapGrabExeBuy(LPPutUpModel lPPutUp)
        {
            var bidResult = new ChainResultModel();

            // The deadline is set 20 minutes after the current UTC time and converted by
            // CoreFunUtils.GetSeconds. It is renewed on every attempt, so a retry never reuses an
            // expired deadline.
            lPPutUp.SwapEntity.Deadline = CoreFunUtils.GetSeconds(DateTime.UtcNow.AddMinutes(20));


            if (lPPutUp.SwapType == (int)FunClass.CoreFunType.swapExactEthForTokens)
            {
                // Setting the bid type before the call lets the listener show which step is in
                // progress. The helper's returned result then replaces bidResult.
                bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                // Pays with the native coin. The returned result carries the state and transaction
                // hash that the rest of this method uses.
                bidResult = Web3Ext.EthWeb3LP.swapExactEthForTokens(chainModel, lPPutUp.Account, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                lPPutUp.TranHash = bidResult.TransHash;
                lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

            }
            else
            {
                bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                // Pays with a token through the router, using the same pair contracts and swap
                // entity as the native-coin branch.
                bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokens(chainModel, lPPutUp.Account, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                lPPutUp.TranHash = bidResult.TransHash;
                lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

            }

            //成交时间和首价在状态置为成功前记下,延时/涨幅卖出以此为起点
            if (bidResult.State == (int)TransState.Success)
            {
                // DealDateTime is the start time to which startSwapSellSecondThread adds
                // DelaySellSecond. FirstPrice is the pair's TokenAPrice at this moment, not a
                // price taken from the swap itself.
                lPPutUp.DealTime = lPPutUp.SwapEntity.DealTime;
                lPPutUp.DealDateTime = lPPutUp.SwapEntity.DealDateTime;
                lPPutUp.FirstPrice = this.lPEntity.TokenAPrice;
            }
            // Copies the result state onto the order. The retry checks below read this value.
            lPPutUp.State = bidResult.State;


            //错误的重试
            if (bidResult.State != (int)TransState.Success)
            {
                // On failure with loops left, the order returns to Ready so a later pass tries
                // again. Example: LoopSwapCount 2 after the start, then an error, gives Ready, and
                // the next pass lowers the count to 1. With no loops left, the failure state stays
                // on the order.
                if (lPPutUp.LoopSwapCount > 0)
                {
                    // lPPutUp.State was just copied from the result, so a UserExit reported by the
                    // swap is kept rather than reset to Ready.
                    if (lPPutUp.State != (int)TransState.UserExit)
                    {
                        lPPutUp.State = (int)TransState.Ready;
                    }

                    //禁用需要用户批准的交易,交易滑点太大,不要试了.
                    if (bidResult.State == (int)TransState.ErrorExit)
                    {
                        // Clearing the loops removes the order from later grab buy passes, because
                        // they visit only orders with LoopSwapCount above zero.
                        lPPutUp.LoopSwapCount = 0;
                        lPPutUp.State = (int)TransState.ErrorExit;
                    }
                }
            }

            // The closing report carries the order's Sequence and BidType None, which marks the
            // step as finished for the listener.
            bidResult.Sequence = lPPutUp.Sequence;
            bidResult.BidType = (int)ChainAcquisitionType.None;
            lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

        }

        /// <summary>
        /// Performs one grab sell pass. It sends an AliveTime heartbeat, then sells token A by
        /// AmountA for each order that is still active. Fast sells are queued to the thread pool,
        /// and stop-limit sells run inline once TokenAPrice reaches SellPrice. The pass ends the
        /// worker when no order set hasPutUpSell.
        /// </summary>
        public void startGrabSwapSellThread()
        {
            try
            {
                var bidResult = new ChainResultModel();
                bidResult.Sequence = 1;
                bidResult.StrValue = DateTime.Now.ToString("ss");
                this.lPSwapDelegate.Invoke(LPSwapType.AliveTime, bidResult, null);

                // Unlike the buy scan, this one does not wait for a pair address. The write lock
                // is taken inside the try, and the finally releases it.
                sellPutUpMonitorLock.EnterWriteLock();
                hasPutUpSell = false;

                foreach (LPPutUpModel lPPutUp in this.lPSellPutUpEntityArr)
                {
                    // An order with loops left keeps the worker alive unless it is UserExit or
                    // Success. An ErrorExit order has had its loops set to zero, so it falls to
                    // the else branch.
                    if (lPPutUp.LoopSwapCount > 0)
                    {
                        if (lPPutUp.State != (int)TransState.UserExit
                        && lPPutUp.State != (int)TransState.Success)
                        {
                            hasPutUpSell = true;
                        }
                    }
                    else
                    {
                        //没有可以卖出金额的情况.
                        if (lPPutUp.State == (int)TransState.Run)
                        {
                            hasPutUpSell = true;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    lPPutUp.SwapEntity.Slippage = lPPutUp.Slippage;
                    // Sells token A. AmountA goes through its string form, so it must parse as a
                    // decimal under the current culture.
                    lPPutUp.SwapEntity.AmountIn = decimal.Parse(lPPutUp.AmountA.ToString());
                    lPPutUp.SwapEntity.TokenCode = contractAModel.Symbol;
                    // The minimum output is reset to zero on every pass before any swap is sent.
                    lPPutUp.SwapEntity.AmountOutMin = decimal.Zero;

                    var orderType = lPPutUp.OrderType;
                    switch (orderType)
                    {
                        case (int)LPOrderType.LPFastSell:
                            {
                                if (lPPutUp.State == (int)TransState.Ready)
                                {
                                    // The order moves to Run and its counters shift before
                                    // queuing, so the next pass does not queue a second sell for
                                    // the same loop. The queued swap then writes State from a pool
                                    // thread.
                                    lPPutUp.State = (int)TransState.Run;
                                    bidResult.State = (int)TransState.Run;
                                    bidResult.BidType = (int)ChainAcquisitionType.None;
                                    lPPutUp.LoopSwapCount--;
                                    lPPutUp.LoopedSwapCount++;
                                    // Uses the lPSwapType field here, where the buy scan passes
                                    // the literal GrabLPSwapBuy.
                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                    System.Threading.ThreadPool.QueueUserWorkItem(state =>
                                    {
                                        swapExeSell(lPPutUp);
                                    });
                                }
                            }
                            break;
                        case (int)LPOrderType.LPStopLimit:
                            {
                                if (lPPutUp.State == (int)TransState.Ready)
                                {
                                    // Example: with a SellPrice of 2.0, a price of 2.1 sells and
                                    // 1.9 waits. A zero TokenAPrice, meaning no price has been
                                    // supplied yet, triggers a sale only if SellPrice is zero or
                                    // below.
                                    if (this.lPEntity.TokenAPrice >= lPPutUp.SellPrice)
                                    {
                                        lPPutUp.State = (int)TransState.Run;
                                        lPPutUp.LoopSwapCount--;
                                        lPPutUp.LoopedSwapCount++;
                                        // Runs inline while the lock is held, so State is final
                                        // here. Anything other than Success keeps the worker alive
                                        // for a retry or a later check.
                                        this.swapExeSell(lPPutUp);

                                        if (lPPutUp.State != (int)TransState.Success)
                                        {
                                            hasPutUpSell = true;
                                        }
                                    }
                                    else
                                    {
                                        // Price not reached yet, so the order keeps the worker
                                        // alive.
                                        hasPutUpSell = true;
                                    }
                                }
                            }
                            break;
                    }
                }

                // No sell order needs watching any more, so run's loop exits after this pass.
                if (!hasPutUpSell)
                {
                    //结束当前线程操作.
                    this.isRun = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Releases the sell lock whether the pass finished normally or ended in the
                // swallowed exception.
                sellPutUpMonitorLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Sells an order's token A for token B through the fee-on-transfer router helper, sending
        /// the output to the order's own account. It uses the same retry rule as swapGrabExeBuy.
        /// </summary>
        void swapExeSell(LPPutUpModel lPPutUp)
        {
            lPPutUp.SwapEntity.Deadline = CoreFunUtils.GetSeconds(DateTime.UtcNow.AddMinutes(20));
            // The output recipient is set to the order's own account address before the swap is
            // sent.
            lPPutUp.SwapEntity.To = lPPutUp.Account.Address;

            var bidResult = new ChainResultModel();
            bidResult.SetBidType(ChainAcquisitionType.SwapToken);
            lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

            // Sends the sell and reports its returned result.
            bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokensSupportingFeeOnTransferTokens(chainModel, lPPutUp.Account, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
            lPPutUp.TranHash = bidResult.TransHash;
            lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);


            lPPutUp.State = bidResult.State;
            // Overwrites the hash just taken from the result with the one the helper left on
            // SwapEntity, and takes DealTime from the entity as well.
            lPPutUp.TranHash = lPPutUp.SwapEntity.TranHash;
            lPPutUp.DealTime = lPPutUp.SwapEntity.DealTime;

            // The retry rule is the same as for buys. A failure with loops left returns the order
            // to Ready unless it is UserExit, ErrorExit clears the loops, and a failure with no
            // loops keeps its state.
            if (lPPutUp.State != (int)TransState.Success)
            {
                if (lPPutUp.LoopSwapCount > 0)
                {
                    if (lPPutUp.State != (int)TransState.UserExit)
                    {
                        lPPutUp.State = (int)TransState.Ready;
                    }

                    //禁用需要用户批准的交易,交易滑点太大,不要试了.
                    if (bidResult.State == (int)TransState.ErrorExit)
                    {
                        lPPutUp.LoopSwapCount = 0;
                        lPPutUp.State = (int)TransState.ErrorExit;
                    }
                }
            }

            // The final report uses the order's Sequence and BidType None so the listener can
            // close the step.
            bidResult.Sequence = lPPutUp.Sequence;
            bidResult.BidType = (int)ChainAcquisitionType.None;
            lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

        }

        /// <summary>
        /// 启动价格高速发卖.
        /// </summary>
        /// <param name="lPPutUp"></param>
        public void startSwapSellSecondThread(LPPutUpModel lPPutUp)
        {
            // The second sell has its own counters, separate from the buy loops. With none left,
            // nothing happens, and SecondState is not changed.
            if (lPPutUp.SecondLoopSwapCount <= 0)
            {
                return;
            }

            // Account.TokenAmount is not written anywhere in this file, so the caller must refresh
            // it. Setting QueryBalanceLoss takes SecondState out of Ready, so grab buy passes stop
            // counting this order.
            if (lPPutUp.Account.TokenAmount <= decimal.Zero)
            {
                lPPutUp.SecondState = (int)TransState.QueryBalanceLoss;
                return;
            }

            // Path must already hold two slots. Setting token A then token B means the second
            // trade spends token A to receive token B.
            lPPutUp.SwapEntity.Path[0] = this.contractAModel.Address;
            lPPutUp.SwapEntity.Path[1] = this.contractBModel.Address;
            //第二次交易卖出全部购买的数量.
            lPPutUp.SwapEntity.AmountIn = lPPutUp.Account.TokenAmount;
            lPPutUp.SwapEntity.TokenCode = contractAModel.Symbol;
            lPPutUp.SwapEntity.AmountOutMin = decimal.Zero;

            // Only a Ready second sell is attempted. Run, Success and exit states fall through
            // without action.
            if (lPPutUp.SecondState == (int)TransState.Ready)
            {
                //延时交易
                if (lPPutUp.IsDelaySell)
                {
                    // Example: with a DealDateTime of 10:00:00 and a DelaySellSecond of 30, the
                    // sell fires on the first pass at or after 10:00:30.
                    if (lPPutUp.DealDateTime.AddSeconds(lPPutUp.DelaySellSecond) <= DateTime.Now)
                    {
                        lPPutUp.SecondState = (int)TransState.Run;
                        lPPutUp.SecondLoopSwapCount--;
                        lPPutUp.SecondLoopedSwapCount++;
                        swapExeSecondSell(lPPutUp);
                        if (lPPutUp.SecondState == (int)TransState.Success)
                        {
                            // SecondPrice is the pair price read after the swap returns, not a
                            // price taken from the trade itself.
                            lPPutUp.SecondPrice = this.lPEntity.TokenAPrice;
                            lPPutUp.SecondDealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                    }
                }
                else if (lPPutUp.IsIncreaseSell)
                {
                    var startPrice = lPPutUp.BuyPrice;
                    // IncreaseSellPercent is a fraction. Example: a BuyPrice of 0.5 and a percent
                    // of 0.2 give 0.1 + 0.5 = 0.6, so the sell fires once TokenAPrice reaches 0.6.
                    // The base is BuyPrice, not the FirstPrice recorded at the buy.
                    var increasePrice = lPPutUp.IncreaseSellPercent * startPrice;
                    var sellPrice = increasePrice + startPrice;
                    if (sellPrice <= lPEntity.TokenAPrice)
                    {
                        lPPutUp.SecondState = (int)TransState.Run;
                        lPPutUp.SecondLoopSwapCount--;
                        lPPutUp.SecondLoopedSwapCount++;
                        swapExeSecondSell(lPPutUp);
                        if (lPPutUp.SecondState == (int)TransState.Success)
                        {
                            lPPutUp.SecondDealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            lPPutUp.SecondPrice = lPEntity.TokenAPrice;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Sends the second sell synchronously. It discards the helper's returned result and takes
        /// the outcome from SwapEntity.State instead, then turns that outcome into SecondState with
        /// its own retry rule.
        /// </summary>
        void swapExeSecondSell(LPPutUpModel lPPutUp)
        {
            lPPutUp.SwapEntity.Deadline = CoreFunUtils.GetSeconds(DateTime.UtcNow.AddMinutes(20));
            lPPutUp.SwapEntity.To = lPPutUp.Account.Address;

            // Saves the entity's state and restores it after the call, so the second trade does
            // not overwrite the state SwapEntity held before it.
            var tempState = lPPutUp.SwapEntity.State;
            Web3Ext.EthWeb3LP.swapExactTokensForTokensSupportingFeeOnTransferTokens(chainModel, lPPutUp.Account, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
            var newState = lPPutUp.SwapEntity.State;
            lPPutUp.SwapEntity.State = tempState;
            lPPutUp.TranHash = lPPutUp.SwapEntity.TranHash;



            // On failure with second loops left, the order goes back to Ready for the next pass.
            // The UserExit check reads the first trade's State, not SecondState.
            if (newState != (int)TransState.Success)
            {
                lPPutUp.SecondState = newState;
                if (lPPutUp.SecondLoopSwapCount > 0)
                {
                    if (lPPutUp.State != (int)TransState.UserExit)
                    {
                        lPPutUp.SecondState = (int)TransState.Ready;
                    }


                    //禁用需要用户批准的交易,交易滑点太大,不要试了.
                    if (newState == (int)TransState.ErrorExit)
                    {
                        // ErrorExit clears the second loops, so startSwapSellSecondThread returns
                        // at once on later passes.
                        lPPutUp.SecondLoopSwapCount = 0;
                        lPPutUp.SecondState = (int)TransState.ErrorExit;
                    }
                }
            }
            else
            {
                // SecondState becomes Success, which stops startSwapSellSecondThread from sending
                // another second sell for this order.
                lPPutUp.SecondState = newState;
            }
        }

        /// <summary>
        /// Performs one Dex auto buy pass, synchronously under the static buy lock. For each IsBuy
        /// order of type LPFastBuy or LPOpenBook that is Ready and past its start time, it reads
        /// the token B or native-coin balance, sizes the amount, checks the router allowance for
        /// token payments and approves the maximum if short, then swaps. The final state is copied
        /// onto the order with no automatic retry.
        /// </summary>
        public void startDexAutoSwapBuyThread(LPSwapDelegate lPSwapDelegate)
        {
            isBuyStartDexSwap = true;

            // Set only while an order waits for its start time or a balance or allowance query
            // fails. Orders that finished, failed, lacked balance or were not Ready do not keep
            // the worker alive.
            bool isNoStart = false;
            try
            {
                lPBuyPutUpEntityArrLock.EnterWriteLock();
                foreach (LPPutUpModel lPPutUp in this.lPBuyPutUpEntityArr)
                {
                    // A fresh account object carries only the address and decoded key into the
                    // balance, approval and swap helpers.
                    AccountModel fromAccount = new AccountModel();
                    fromAccount.Address = lPPutUp.Account.Address;
                    fromAccount.PrivateKeyDecode = lPPutUp.Account.PrivateKeyDecode;

                    lPPutUp.SwapEntity.IsBuy = lPPutUp.IsBuy;
                    lPPutUp.SwapEntity.Slippage = lPPutUp.Slippage;
                    //没有第二次交易,也要刷新UI数据
                    lPPutUp.AliveTime = DateTime.Now.ToString("ss");
                    if (lPPutUp.IsBuy)
                    {
                        // AmountB goes through its string form, so it must parse as a decimal
                        // under the current culture.
                        lPPutUp.SwapEntity.AmountIn = decimal.Parse(lPPutUp.AmountB.ToString());
                        lPPutUp.SwapEntity.TokenCode = contractBModel.Symbol;
                        lPPutUp.SwapEntity.AmountOutMin = decimal.Zero;
                        var bidResult = new ChainResultModel();

                        var orderType = lPPutUp.OrderType;
                        switch (orderType)
                        {
                            //市价追涨
                            case (int)LPOrderType.LPFastBuy:
                            case (int)LPOrderType.LPOpenBook:
                                {
                                    if (lPPutUp.State == (int)TransState.Ready)
                                    {
                                        // StartDealTime is parsed with Convert.ToDateTime under
                                        // the current culture. An unparsable value throws, the
                                        // catch ends the pass, and the worker stops. A start time
                                        // still in the future keeps the worker alive.
                                        if (Convert.ToDateTime(lPPutUp.StartDealTime) <= DateTime.Now)
                                        {
                                            lPPutUp.State = (int)TransState.Run;
                                            // The deadline is 20 minutes after the current UTC
                                            // time, and the output goes to the order's own
                                            // address.
                                            lPPutUp.SwapEntity.Deadline = CoreFunUtils.GetSeconds(DateTime.UtcNow.AddMinutes(20));
                                            lPPutUp.SwapEntity.To = lPPutUp.Account.Address;

                                            //买入



                                            decimal tokenBAmount = -1;
                                            if (lPPutUp.SwapType == (int)CoreFunType.swapExactTokensForTokens)
                                            {
                                                bidResult.SetBidType(ChainAcquisitionType.TokenBalance);
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                bidResult = Web3Ext.EthWeb3Fun.getTokenBalance(contractBModel, chainModel.RpcUrl, fromAccount.Address);
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                // A negative DecimalValue is treated as a failed
                                                // query.
                                                tokenBAmount = bidResult.DecimalValue;

                                                if (tokenBAmount >= decimal.Zero)
                                                {
                                                    // Stores a valid token B balance on the order.
                                                    lPPutUp.TokenBBalance = new NSDecimalNumber((NSDecimal)tokenBAmount);
                                                }
                                            }
                                            else if (lPPutUp.SwapType == (int)CoreFunType.swapExactEthForTokens)
                                            {
                                                bidResult.SetBidType(ChainAcquisitionType.ChainBalance);
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                bidResult = Web3Ext.EthWeb3Fun.chainBalance(chainModel.RpcUrl, fromAccount.Address);
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                tokenBAmount = bidResult.DecimalValue;

                                                if (tokenBAmount >= decimal.Zero)
                                                {
                                                    // A native-coin balance goes into Balance, not
                                                    // TokenBBalance.
                                                    lPPutUp.Balance = new NSDecimalNumber((NSDecimal)tokenBAmount);
                                                }

                                            }
                                            bidResult.BidType = (int)ChainAcquisitionType.None;

                                            // A failed or skipped balance read puts the order back
                                            // to Ready and keeps the worker alive, so the order is
                                            // tried again on the next pass.
                                            if (tokenBAmount < decimal.Zero)
                                            {
                                                isNoStart = true;
                                                lPPutUp.State = (int)TransState.Ready;
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                            }
                                            else
                                            {
                                                if (lPPutUp.IsAllBuy)
                                                {
                                                    // The buy-all option spends the whole balance. A
                                                    // zero balance marks QueryBalanceLoss and skips the
                                                    // order without keeping the worker alive.
                                                    if (tokenBAmount == decimal.Zero)
                                                    {
                                                        lPPutUp.State = (int)TransState.QueryBalanceLoss;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        continue;
                                                    }

                                                    lPPutUp.SwapEntity.AmountIn = tokenBAmount;
                                                    lPPutUp.SwapEntity.Balance = tokenBAmount;
                                                }
                                                else
                                                {
                                                    // Example: an AmountIn of 1.5 with a balance of 1.2
                                                    // marks InsufficientBalance. An equal balance
                                                    // passes.
                                                    if (tokenBAmount < lPPutUp.SwapEntity.AmountIn)
                                                    {
                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        lPPutUp.State = (int)TransState.InsufficientBalance;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        continue;
                                                    }
                                                }







                                                //代币授权
                                                if (lPPutUp.SwapType == (int)CoreFunType.swapExactTokensForTokens)
                                                {
                                                    bidResult.SetBidType(ChainAcquisitionType.Allowance);
                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    bidResult = Web3Ext.EthWeb3Fun.getAllowance(contractBModel, chainModel.RpcUrl, fromAccount.Address, contractRouter.Address);

                                                    var tokenBAllowance = bidResult.DecimalValue;

                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    // A failed allowance read, shown as a negative
                                                    // value, returns the order to Ready and keeps the
                                                    // worker alive.
                                                    if (tokenBAllowance < decimal.Zero)
                                                    {
                                                        isNoStart = true;
                                                        lPPutUp.State = (int)TransState.Ready;
                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        continue;
                                                    }

                                                    // Example: an allowance of 0 against an AmountIn of
                                                    // 1 triggers an approveMax to the router before the
                                                    // swap. If the approval does not succeed, the order
                                                    // ends in ApproveLoss.
                                                    if (tokenBAllowance < lPPutUp.SwapEntity.AmountIn)
                                                    {
                                                        bidResult = Web3Ext.EthWeb3Fun.tokenApprove(chainModel, contractBModel, fromAccount, CoreFunType.approveMax, contractRouter.Address);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        if (bidResult.State == (int)TransState.Success)
                                                        {
                                                            bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokens(chainModel, fromAccount, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            bidResult.BidType = (int)ChainAcquisitionType.None;
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                        }
                                                        else
                                                        {
                                                            lPPutUp.SwapEntity.State = (int)TransState.ApproveLoss;
                                                            lPPutUp.State = lPPutUp.SwapEntity.State;


                                                            bidResult.BidType = (int)ChainAcquisitionType.None;
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokens(chainModel, fromAccount, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    }
                                                }
                                                else if (lPPutUp.SwapType == (int)CoreFunType.swapExactEthForTokens)
                                                {
                                                    bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    bidResult = Web3Ext.EthWeb3LP.swapExactEthForTokens(chainModel, fromAccount, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    bidResult.BidType = (int)ChainAcquisitionType.None;
                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                }

                                                // The state comes from the last result, while the
                                                // hash and deal time come from SwapEntity. A
                                                // non-Success state is final here because nothing
                                                // resets the order to Ready.
                                                lPPutUp.State = bidResult.State;
                                                lPPutUp.TranHash = lPPutUp.SwapEntity.TranHash;
                                                lPPutUp.DealTime = lPPutUp.SwapEntity.DealTime;
                                            }
                                        }
                                        else
                                        {
                                            isNoStart = true;
                                        }
                                    }


                                }
                                break;
                        }
                    }
                }
                // Released here on normal completion. An exception thrown earlier skips this line
                // and reaches the release in the catch.
                lPBuyPutUpEntityArrLock.ExitWriteLock();
            }
            catch (Exception)
            {
                lPBuyPutUpEntityArrLock.ExitWriteLock();

            }


            // No order is waiting or being retried, so run's loop exits after this pass.
            if (!isNoStart)
            {
                //结束当前线程操作.
                this.isRun = false;
            }

        }

        /// <summary>
        /// Performs one Dex auto sell pass, the counterpart of the Dex auto buy pass, under the
        /// static sell lock. For each non-buy order of type LPFastSell or LPOpenBookSell that is
        /// Ready and past its start time, it reads the token A balance, sizes the amount, always
        /// checks the allowance and approves if short, and sells through the fee-on-transfer
        /// helper.
        /// </summary>
        public void startDexAutoSwapSellThread()
        {
            bool isNoStart = false;
            try
            {
                lPSellPutUpEntityArrLock.EnterWriteLock();

                foreach (LPPutUpModel lPPutUp in this.lPSellPutUpEntityArr)
                {
                    AccountModel fromAccount = new AccountModel();
                    // Unlike the buy pass, the account copy also carries the chain's NetworkId.
                    fromAccount.NetworkId = chainModel.NetworkId;
                    fromAccount.Address = lPPutUp.Account.Address;
                    fromAccount.PrivateKeyDecode = lPPutUp.Account.PrivateKeyDecode;

                    lPPutUp.SwapEntity.IsBuy = lPPutUp.IsBuy;
                    lPPutUp.SwapEntity.Slippage = lPPutUp.Slippage;
                    if (!lPPutUp.IsBuy)
                    {
                        // Path must already hold two slots. Token A is spent for token B.
                        lPPutUp.SwapEntity.Path[0] = contractAModel.Address;
                        lPPutUp.SwapEntity.Path[1] = contractBModel.Address;
                        // AmountA goes through its string form, so it must parse as a decimal
                        // under the current culture.
                        lPPutUp.SwapEntity.AmountIn = decimal.Parse(lPPutUp.AmountA.ToString());
                        lPPutUp.SwapEntity.TokenCode = contractAModel.Symbol;
                        lPPutUp.SwapEntity.AmountOutMin = decimal.Zero;
                        var bidResult = new ChainResultModel();

                        var orderType = lPPutUp.OrderType;
                        switch (orderType)
                        {
                            //开放式
                            case (int)LPOrderType.LPFastSell:
                            case (int)LPOrderType.LPOpenBookSell:
                                {
                                    if (lPPutUp.State == (int)TransState.Ready)
                                    {
                                        // Uses the same culture-dependent parse as the buy pass. A
                                        // start time still in the future keeps the worker alive
                                        // and skips the order.
                                        if (Convert.ToDateTime(lPPutUp.StartDealTime) <= DateTime.Now)
                                        {
                                            lPPutUp.State = (int)TransState.Run;
                                            lPPutUp.SwapEntity.Deadline = CoreFunUtils.GetSeconds(DateTime.UtcNow.AddMinutes(20));
                                            lPPutUp.SwapEntity.To = lPPutUp.Account.Address;


                                            bidResult.BidType = (int)ChainAcquisitionType.None;
                                            // Reports the order's new Run state before the balance
                                            // query begins.
                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                            //卖出
                                            bidResult.SetBidType(ChainAcquisitionType.TokenBalance);
                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                            bidResult = Web3Ext.EthWeb3Fun.getTokenBalance(contractAModel, chainModel.RpcUrl, fromAccount.Address);
                                            decimal tokenAAmount = bidResult.DecimalValue;
                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                            // A negative balance means the query failed. The order
                                            // returns to Ready and the worker keeps running.
                                            if (tokenAAmount < decimal.Zero)
                                            {
                                                isNoStart = true;
                                                lPPutUp.State = (int)TransState.Ready;
                                                bidResult.BidType = (int)ChainAcquisitionType.None;
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                            }
                                            else
                                            {
                                                if (lPPutUp.IsAllSell)
                                                {
                                                    // The sell-all option sells the whole token A
                                                    // balance. Zero marks QueryBalanceLoss and skips the
                                                    // order.
                                                    if (tokenAAmount == decimal.Zero)
                                                    {
                                                        lPPutUp.State = (int)TransState.QueryBalanceLoss;
                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        continue;
                                                    }

                                                    lPPutUp.SwapEntity.AmountIn = tokenAAmount;

                                                }
                                                else
                                                {
                                                    // Example: an AmountIn of 10 with a balance of 8
                                                    // gives InsufficientBalance.
                                                    if (tokenAAmount < lPPutUp.SwapEntity.AmountIn)
                                                    {
                                                        lPPutUp.State = (int)TransState.InsufficientBalance;
                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        continue;
                                                    }
                                                }



                                                bidResult.SetBidType(ChainAcquisitionType.Allowance);
                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                bidResult = Web3Ext.EthWeb3Fun.getAllowance(contractAModel, chainModel.RpcUrl, fromAccount.Address, contractRouter.Address);
                                                decimal tokenAAllowance = bidResult.DecimalValue;

                                                this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                // A failed allowance read returns the order to
                                                // Ready. It skips the else branch, so the final
                                                // state copy below does not run for this order.
                                                if (tokenAAllowance < decimal.Zero)
                                                {
                                                    isNoStart = true;
                                                    lPPutUp.State = (int)TransState.Ready;
                                                    bidResult.BidType = (int)ChainAcquisitionType.None;
                                                    this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                }
                                                else
                                                {
                                                    // Token payment always needs an allowance here.
                                                    // Anything below AmountIn triggers approveMax to the
                                                    // router first.
                                                    if (tokenAAllowance < lPPutUp.SwapEntity.AmountIn)
                                                    {
                                                        //Allowance授权
                                                        bidResult.SetBidType(ChainAcquisitionType.Approve);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        bidResult = Web3Ext.EthWeb3Fun.tokenApprove(chainModel, contractAModel, fromAccount, CoreFunType.approveMax, contractRouter.Address);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        if (bidResult.State == (int)TransState.Success)
                                                        {
                                                            bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokensSupportingFeeOnTransferTokens(chainModel, fromAccount, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            bidResult.BidType = (int)ChainAcquisitionType.None;
                                                            // Set from the returned result first, then
                                                            // overwritten below from SwapEntity.State, so the
                                                            // entity's state is what remains on the order.
                                                            lPPutUp.State = bidResult.State;
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                        }
                                                        else
                                                        {
                                                            lPPutUp.SwapEntity.State = (int)TransState.ApproveLoss;
                                                            lPPutUp.State = lPPutUp.SwapEntity.State;

                                                            bidResult.BidType = (int)ChainAcquisitionType.None;
                                                            this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bidResult.SetBidType(ChainAcquisitionType.SwapToken);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                        bidResult = Web3Ext.EthWeb3LP.swapExactTokensForTokensSupportingFeeOnTransferTokens(chainModel, fromAccount, this.contractRouter, contractAModel, contractBModel, lPPutUp.SwapEntity);
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);

                                                        bidResult.BidType = (int)ChainAcquisitionType.None;
                                                        this.lPSwapDelegate.Invoke(lPSwapType, bidResult, lPPutUp);
                                                    }

                                                    // Unlike the buy pass, the final state is read from
                                                    // SwapEntity.State rather than from the returned
                                                    // result.
                                                    lPPutUp.State = lPPutUp.SwapEntity.State;
                                                    lPPutUp.TranHash = lPPutUp.SwapEntity.TranHash;
                                                    lPPutUp.DealTime = lPPutUp.SwapEntity.DealTime;
                                                }

                                            }
                                        }
                                        else
                                        {
                                            isNoStart = true;
                                            continue;
                                        }
                                    }

                                }
                                break;
                        }
                    }
                }
                // Released on normal completion. If an exception skips this line, the catch below
                // releases the lock instead.
                lPSellPutUpEntityArrLock.ExitWriteLock();
            }
            catch (Exception)
            {
                lPSellPutUpEntityArrLock.ExitWriteLock();
            }


            // No order is waiting or being retried, so run's loop exits after this pass.
            if (!isNoStart)
            {
                //结束当前线程操作.
                this.isRun = false;
            }
        }

        /// <summary>
        /// Setting contractLP.Address is what lets the grab buy scan pass its early return. Neither
        /// field is written under a lock.
        /// </summary>
        public void setLPAddress(String address)
        {
            lPEntity.Address = address;
            this.contractLP.Address = address;
        }

        /// <summary>
        /// Supplies the values the grab scans compare against: reserves for the floors, and
        /// TokenAPrice for stop-limit, increase sells and the recorded first and second prices.
        /// TokenBPrice is not read in this file.
        /// </summary>
        public void setPriceReserves(decimal priceA, decimal priceB, decimal reservesA, decimal reservesB)
        {
            lPEntity.TokenAPrice = priceA;
            lPEntity.TokenBPrice = priceB;
            lPEntity.TokenAReserves = reservesA;
            lPEntity.TokenBReserves = reservesB;
        }


        /// <summary>
        /// Reports one step. lPPutUp is null for AliveTime heartbeats and set for every
        /// order-related report.
        /// </summary>
        public delegate void LPSwapDelegate(LPSwapType lPSwapType, ChainResultModel chainResult, LPPutUpModel lPPutUp);
    }
}
