/*
 * Looks up pools, reads their reserves and sends swaps on pair and router contracts (getPair,
 * token0, getReserves, getAmountsOut and the swap functions) through Nethereum. Every network call
 * builds a fresh Web3 client and blocks with Wait. Exceptions are caught and their text is copied
 * into ChainResultModel.ErrorMessage. Each swap method runs the same sequence: convert the input
 * amount to raw units, quote getAmountsOut to get a slippage floor, estimate gas through a private
 * helper, add a 20% buffer, send the signed transaction, then poll for its receipt. Progress and
 * outcome are also written back onto the caller's SwapModel. getLPReserves stores the resolved
 * token order on the caller's ContractModel.
 */
using Nethereum.Hex;
using Nethereum.Hex.HexTypes;
using Nethereum.Web3;
using System;
using System.Collections.Generic;
using System.Numerics;
using Web3Tool.DataModel;
using Web3Tool.Enum;
using Web3Tool.FunClass;

namespace Web3Tool.Web3Ext
{
    public class EthWeb3LP
    {
        public EthWeb3LP()
        {

        }
        /// <summary>
        /// 获取LP地址
        /// </summary>
        /// <param name="rpcUrl"></param>
        /// <param name="contractFactory"></param>
        /// <param name="aAddress"></param>
        /// <param name="bAddress"></param>
        /// <returns></returns>
        public static ChainResultModel getLPAddress(string rpcUrl, ContractModel contractFactory, string aAddress, string bAddress)
        {
            ChainResultModel result = new ChainResultModel();
            try
            {
                // A read-only client is enough here because getPair is a constant call and needs
                // no signing account.
                Nethereum.Web3.Web3 web3 = new Nethereum.Web3.Web3(rpcUrl);
                var contractHandler = web3.Eth.GetContract(contractFactory.ABI, contractFactory.Address);
                // Wait blocks the calling thread until the node answers. An RPC failure then
                // arrives wrapped in an AggregateException, which is why the catch below prefers
                // InnerException.
                var pairTask = contractHandler.GetFunction("getPair").CallAsync<string>(aAddress, bAddress);
                pairTask.Wait();
                // The factory answers with the all-zero address when no pair exists for the two
                // tokens. That case is reported as State 0, but the address is still returned.
                if (pairTask.Result == "0x0000000000000000000000000000000000000000")
                {
                    result.State = 0;
                    result.Address = pairTask.Result;
                    return result;
                }

                // State 1 means a pair contract exists at Address.
                result.State = 1;
                result.Address = pairTask.Result;
                return result;
            }
            catch (System.Exception x)
            {
                // When an inner exception exists, its full ToString (type, message and stack
                // trace) replaces the short wrapper message.
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                return result;
            }
        }
        /// <summary>
        /// 获取当前的LP价格
        /// </summary>
        /// <param name="rpcUrl"></param>
        /// <param name="lPContract"></param>
        /// <param name="contractA"></param>
        /// <param name="contractB"></param>
        /// <returns></returns>
        public static ChainResultModel getLPPrice(string rpcUrl, ContractModel lPContract, ContractModel contractA, ContractModel contractB)
        {
            // Prices come only from the reserves read by getLPReserves. A failed or empty read
            // leaves both prices unset, and its State and ErrorMessage pass through unchanged.
            ChainResultModel result = getLPReserves(rpcUrl, lPContract, contractA, contractB);
            if (result.TokenAReserves > 0 && result.TokenBReserves > 0)
            {
                // Each token's spot price in units of the other is the ratio of the decimal-scaled
                // reserves. With 2 A and 1000 B in the pool, TokenAPrice is 1000 / 2 = 500 B per A
                // and TokenBPrice is 2 / 1000 = 0.002 A per B. The positive checks above keep both
                // divisions from dividing by zero.
                result.TokenAPrice = result.TokenBReserves / result.TokenAReserves;
                result.TokenBPrice = result.TokenAReserves / result.TokenBReserves;
            }

            return result;
        }
        /// <summary>
        /// 获取流动性质押量
        /// </summary>
        /// <param name="rpcUrl"></param>
        /// <param name="lPContract"></param>
        /// <param name="contractA"></param>
        /// <param name="contractB"></param>
        /// <returns></returns>
        public static ChainResultModel getLPReserves(string rpcUrl, ContractModel lPContract, ContractModel contractA, ContractModel contractB)
        {
            ChainResultModel result = new ChainResultModel();
            try
            {
                Nethereum.Web3.Web3 web3 = new Nethereum.Web3.Web3(rpcUrl);
                // A negative UnitDecimal on either token makes the method return before any RPC
                // call, with neither State nor ErrorMessage set here.
                if(contractA.UnitDecimal<0|| contractB.UnitDecimal<0)
                    return result;
                var contractHandler = web3.Eth.GetContract(lPContract.ABI, lPContract.Address);
                
                // Token0 of -1 means contractA's position in the pair is unresolved. The answer is
                // stored on the caller's contractA, so later calls with the same object skip the
                // token0 lookup. Any value other than -1 is taken as already resolved.
                if (contractA.Token0 == -1)
                {
                    // Pool reserves are ordered by token0, so token0 decides which reserve belongs
                    // to A.
                    var token0Task = contractHandler.GetFunction("token0").CallAsync<string>();
                    token0Task.Wait();
                    var token0 = token0Task.Result;
                    if (string.IsNullOrEmpty(token0))
                        return result;

                    // Both addresses are upper-cased because hex addresses can differ in letter
                    // case (checksum form) while naming the same account.
                    if (token0.ToUpper() == contractA.Address.ToUpper())
                    {
                        contractA.Token0 = 0;
                    }
                    else
                    {
                        // 0 means A is token0. 1 means A is token1, so B is token0.
                        contractA.Token0 = 1;//0,1
                    }

                    var token1Task = contractHandler.GetFunction("token1").CallAsync<string>();
                    token1Task.Wait();
                    var token1 = token1Task.Result;
                }

                // Stamped before the reserves call, so it records when the read started.
                result.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                
                // The default decoder returns the output list in order; items 0 and 1 are reserve0
                // and reserve1 as raw integer amounts.
                var reservesTask = contractHandler.GetFunction("getReserves").CallDecodingToDefaultAsync();
                reservesTask.Wait();
                // Reserves are converted only when reserve0 is positive. Otherwise both stay at
                // their defaults and getLPPrice skips pricing.
                if (((BigInteger)reservesTask.Result[0].Result) > 0)
                {
                    decimal reserve0, reserve1;
                    if (contractA.Token0 == 0)
                    {
                        // FromWei divides a raw amount by ten to the power of the token's
                        // decimals, so 1500000000000000000 with 18 decimals becomes 1.5. Each
                        // reserve must be scaled with the decimals of the token it belongs to.
                        reserve0 = Nethereum.Web3.Web3.Convert.FromWei((BigInteger)reservesTask.Result[0].Result, contractA.UnitDecimal);
                        reserve1 = Nethereum.Web3.Web3.Convert.FromWei((BigInteger)reservesTask.Result[1].Result, contractB.UnitDecimal);
                        result.TokenAReserves = reserve0;
                        result.TokenBReserves = reserve1;
                    }
                    else
                    {
                        // Here B is token0, so reserve0 is scaled with B's decimals. The two
                        // values are swapped when stored, so TokenAReserves always holds A's
                        // amount.
                        reserve0 = Nethereum.Web3.Web3.Convert.FromWei((BigInteger)reservesTask.Result[0].Result, contractB.UnitDecimal);
                        reserve1 = Nethereum.Web3.Web3.Convert.FromWei((BigInteger)reservesTask.Result[1].Result, contractA.UnitDecimal);
                        result.TokenAReserves = reserve1;
                        result.TokenBReserves = reserve0;
                    }
                    
                }

                // State 1 is set even when reserves were zero and left unconverted, so callers
                // must check the reserve values themselves.
                result.State = 1;
                return result;
            }
            catch (System.Exception x)
            {
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                return result;
            }
        }

            /// <summary>
            /// 兑换代币
            /// </summary>
            /// <param name="chain"></param>
            /// <param name="accountEntity"></param>
            /// <param name="routerContract"></param>
            /// <param name="contractA"></param>
            /// <param name="contractB"></param>
            /// <param name="swapEntity"></param>
            /// <returns></returns>
            public static ChainResultModel swapExactTokensForTokens(ChainModel chain, AccountModel accountEntity, ContractModel routerContract, ContractModel contractA, ContractModel contractB, SwapModel swapEntity)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.SwapToken);

            try
            {

                // The client signs with an account built from the decoded private key and
                // chain.NetworkId. The chain id is part of the signature, so the transaction is
                // valid only on that network.
                Nethereum.Web3.Web3 web3 = new Nethereum.Web3.Web3(new Nethereum.Web3.Accounts.Account(accountEntity.PrivateKeyDecode, chain.NetworkId), chain.RpcUrl);

                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);

                BigInteger amountIn = 0;
                // The input token's decimals are picked by comparing TokenCode with
                // contractA.Symbol, ignoring case. Any mismatch is treated as token B.
                if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                {
                    // ToWei multiplies by ten to the power of the decimals, so 2.5 with 6 decimals
                    // gives 2500000 raw units.
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractA.UnitDecimal);
                }
                else
                {
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractB.UnitDecimal);
                }

                // The chain model holds the gas price in gwei and it is converted to wei here.
                // This price is used for sending, while the estimate helper reads
                // swapEntity.GasPrice instead.
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);
                //计算滑点，得出滑点的数量
                BigInteger amountOutMin = 0;
                // A Slippage of 90 or more skips the quote entirely. amountOutMin then stays 0, so
                // the router accepts any output, and AmountOut is not refreshed.
                if (swapEntity.Slippage < 90)
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // getAmountsOut returns one amount per path element. Item 1 is the amount
                    // after the first hop, which is the final output when Path holds two tokens.
                    var amountsOutTask = contractHandler.GetFunction("getAmountsOut").CallDecodingToDefaultAsync(amountIn, swapEntity.Path);
                    amountsOutTask.Wait();
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // The first decoded output is the uint array, which the default decoder yields
                    // as a List<BigInteger>.
                    List<BigInteger> list = (List<BigInteger>)amountsOutTask.Result[0].Result;
                    decimal slipprice = 0;
                    // The output token is the other one of the pair: selling A yields B, so B's
                    // decimals scale the quote.
                    if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                    {
                        swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal);
                        // The quote is lowered by Slippage percent to give the minimum the router
                        // must deliver, then converted back to raw units of the output token. The
                        // swap reverts if the real output falls below this minimum.
                        slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                        amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractB.UnitDecimal);
                    }
                    else
                    {
                        swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal);
                        slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                        amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractA.UnitDecimal);
                    }
                }
                //计算gaslimit
                BigInteger gasNumber = swapEntity.GasLimit;
                // swapEntity.GasLimit is used as given only when IsEstimateLimit is true;
                // otherwise a node estimate replaces it.
                if (!swapEntity.IsEstimateLimit)
                {
                    // result is replaced by the estimate's result object, so its bid type stays
                    // EstimateSwap until it is reset after sending. On failure that object is
                    // returned with its ErrorMessage, and its State is copied onto swapEntity.
                    result = estimateSwapExactTokensForTokens(web3, accountEntity, routerContract, swapEntity, amountIn, amountOutMin);
                    if (result.State != 1)
                    {
                        swapEntity.State = result.State;
                        return result;
                    }    

                    gasNumber = result.BigValue;
                }
                // Adds a 20% margin using integer arithmetic that rounds the margin down: 150001
                // gas gives 150001 + 30000 = 180001.
                gasNumber = gasNumber + (gasNumber * 20 / 100);
                // The same gas and price are set as transaction-manager defaults and on the
                // explicit input below.
                contractHandler.Eth.TransactionManager.DefaultGas = gasNumber;
                contractHandler.Eth.TransactionManager.DefaultGasPrice = gasPrice;

                {

                    // Data is empty because the function object encodes the swap arguments itself.
                    // Value is zero because a token-to-token swap sends no native coin.
                    var functionInput = new Nethereum.RPC.Eth.DTOs.TransactionInput("", new HexBigInteger(gasNumber), accountEntity.Address);
                    functionInput.Value = new HexBigInteger(0);
                    functionInput.GasPrice = new HexBigInteger(gasPrice);

                    // The task yields the transaction hash once the node accepts it, not the
                    // outcome of the swap. The outcome is read from the receipt below.
                    var transaction = contractHandler.GetFunction("swapExactTokensForTokens").SendTransactionAsync(functionInput, amountIn, amountOutMin, swapEntity.Path, swapEntity.To, swapEntity.Deadline);
                    transaction.Wait();

                    swapEntity.DealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    swapEntity.DealDateTime = DateTime.Now;
                    // Restores the swap bid type, which the estimate step overwrote when it
                    // replaced result.
                    result.SetBidType(ChainAcquisitionType.SwapToken);
                    int times = 0;
                    swapEntity.TranHash = transaction.Result;
                    result.TransHash = transaction.Result;
                    //监控交易结果
                    while (true)
                    {
                        // A null receipt means the transaction has not been mined yet.
                        var transRecpt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(transaction.Result);
                        transRecpt.Wait();
                        if (transRecpt.Result != null)
                        {
                            // Receipt status is 1 for success and 0 for a reverted transaction,
                            // and State mirrors it.
                            swapEntity.State = (int)transRecpt.Result.Status.ToUlong();
                            result.State = (int)transRecpt.Result.Status.ToUlong();
                            break;
                        }
                        // After 20 waits of 2 seconds (21 receipt queries, about 40 seconds plus
                        // request time) the swap gets State 2 and is left pending. The hash is
                        // still returned so it can be checked later.
                        if (times >= 20)
                        {
                            swapEntity.State = 2;
                            result.State = 2;
                            break;
                        }
                        System.Threading.Thread.Sleep(2 * 1000);
                        times = times + 1;
                    }
                }



            }
            catch (System.Exception x)
            {
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                // swapEntity receives whatever State result holds at the point of failure. That
                // depends on whether result had already been replaced by the estimate.
                swapEntity.State = result.State;
                return result;
            }


            return result;
        }

        /// <summary>
        /// Asks the node how much gas the swap would use, with the same arguments that will be
        /// sent. A revert during simulation, such as an unmet amountOutMin or a past Deadline,
        /// arrives as an exception, and this method then leaves State unset.
        /// </summary>
        private static ChainResultModel estimateSwapExactTokensForTokens(Nethereum.Web3.Web3 web3, AccountModel accountEntity, ContractModel routerContract, SwapModel swapEntity, BigInteger amountIn, BigInteger amountOutMin)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.EstimateSwap);

            try
            {
                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);
                // This helper takes its gas price from swapEntity.GasPrice, not from the chain
                // model.
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(swapEntity.GasPrice, CoreFunType.gWeiUnit);
                contractHandler.Eth.TransactionManager.DefaultGasPrice = gasPrice;

                // The typed message mirrors the router call, so the estimated data matches what
                // swapExactTokensForTokens later sends.
                var contractMessage = new FunctionHelper.SwapExactTokensForTokens
                {

                    AmountIn = amountIn,
                    AmountOutMin = amountOutMin,
                    Path = swapEntity.Path,
                    To = swapEntity.To,
                    Deadline = swapEntity.Deadline,

                };
                // The estimate targets the router address and returns raw gas units, which the
                // caller then buffers.
                var estimate = web3.Eth.GetContractTransactionHandler<FunctionHelper.SwapExactTokensForTokens>().EstimateGasAsync(routerContract.Address, contractMessage);
                estimate.Wait();
                result.State = 1;
                // BigValue carries the gas units; State 1 tells the caller the value is usable.
                result.BigValue = estimate.Result.Value;
                return result;
            }
            catch (System.Exception x)
            {
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                return result;
            }
        }
        /// <summary>
        /// ETH兑换代币，兑换指定数量代币
        /// </summary>
        /// <param name="chain"></param>
        /// <param name="accountEntity"></param>
        /// <param name="routerContract"></param>
        /// <param name="contractA"></param>
        /// <param name="contractB"></param>
        /// <param name="swapEntity"></param>
        /// <returns></returns>
        public static ChainResultModel swapExactEthForTokens(ChainModel chain, AccountModel accountEntity, ContractModel routerContract, ContractModel contractA, ContractModel contractB, SwapModel swapEntity)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.SwapToken);

            try
            {
                // Same signing setup as the token swap: key plus network id.
                Nethereum.Web3.Web3 web3 = new Nethereum.Web3.Web3(new Nethereum.Web3.Accounts.Account(accountEntity.PrivateKeyDecode, chain.NetworkId), chain.RpcUrl);

                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);

                BigInteger amountIn = 0;
                if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                {
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractA.UnitDecimal);
                }
                else
                {
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractB.UnitDecimal);
                }

                // Unlike the token swap, this method takes the gas price for sending from
                // swapEntity.GasPrice, the same source its estimate uses.
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(swapEntity.GasPrice, CoreFunType.gWeiUnit);



                //计算滑点，得出滑点的数量
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // The quote is always requested here; no slippage threshold skips it.
                var amountsOutTask = contractHandler.GetFunction("getAmountsOut").CallDecodingToDefaultAsync(amountIn, swapEntity.Path);
                amountsOutTask.Wait();
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                List<BigInteger> list = (List<BigInteger>)amountsOutTask.Result[0].Result;
                decimal slipprice = 0;
                BigInteger amountOutMin = 0;
                if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                {//A可以置换到B，那么最小兑换应该是换到B的情况
                    swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal);
                    // The quote is lowered by Slippage percent and converted back to raw units of
                    // the output token to form amountOutMin.
                    slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                    
                    amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractB.UnitDecimal);
                }
                else
                {
                    swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal);
                    slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                    amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractA.UnitDecimal);
                }
                //计算gaslimit
                result = estimateSwapExactETHForTokens(web3, accountEntity, routerContract, swapEntity, amountIn, amountOutMin);
                // A failed estimate stops the swap before anything is sent.
                if (result.State != 1)
                {
                    swapEntity.State = result.State;
                    return result;
                }
                    
                BigInteger gasNumber = result.BigValue;
                // Same 20% margin with the margin rounded down, as in the token swap.
                gasNumber = gasNumber + (gasNumber * 20 / 100);

                //交易前检查账户余额是否足够
                var functionInput = new Nethereum.RPC.Eth.DTOs.TransactionInput("", new HexBigInteger(gasNumber), accountEntity.Address);
                // functionInput only holds the computed Value. The transaction actually sent is
                // functionInput1, which copies that Value.
                functionInput.To = routerContract.Address;

                // A positive Balance makes amountIn cover gas as well: the maximum gas cost
                // (buffered gas units times gas price) is taken out of it before sending.
                if (swapEntity.Balance > 0)
                {
                    //剩余余额是否足够
                    BigInteger gasAmount = gasNumber * gasPrice;//gas费用
                    // If gas alone would use up all of amountIn, State -100 is reported and
                    // nothing is sent.
                    if (amountIn - gasAmount <= 0)
                    {
                        swapEntity.State = -100;
                        result.State = -100;
                        return result;
                    }
                    //扣除gas费后兑换量变小，最小兑换量按比例折算
                    amountOutMin = amountOutMin * (amountIn - gasAmount) / amountIn;
                    // Example: amountIn 10^18 wei, gas cost 10^16 wei and amountOutMin 1000 raw
                    // units give a value of 99 × 10^16 and amountOutMin 1000 × 99×10^16 / 10^18 =
                    // 990. Multiplying before dividing keeps integer precision.
                    functionInput.Value = new HexBigInteger(amountIn - gasAmount );
                }
                else
                {
                    //计算兑换的ETH数量
                    
                    functionInput.Value = new HexBigInteger(amountIn );
                }

                // Carries gas, sender, native value and gas price. The ETH being swapped travels
                // as Value, not as a function argument.
                var functionInput1 = new Nethereum.RPC.Eth.DTOs.TransactionInput
                {
                    Data = "",
                    Gas = new HexBigInteger(gasNumber),
                    From = accountEntity.Address,
                    Value = functionInput.Value,
                    GasPrice = new HexBigInteger(gasPrice),
                };

                // swapExactETHForTokens has no amountIn parameter, so the router swaps whatever
                // Value carries. The first Path element is therefore expected to be the wrapped
                // native token.
                var transaction = contractHandler.GetFunction("swapExactETHForTokens").SendTransactionAsync(functionInput1, amountOutMin, swapEntity.Path, swapEntity.To, swapEntity.Deadline);
                transaction.Wait();

                swapEntity.DealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                swapEntity.DealDateTime = DateTime.Now;
                result.SetBidType(ChainAcquisitionType.SwapToken);
                // The hash is recorded before polling, so a timeout or later error still returns
                // it.
                result.TransHash = transaction.Result;

                //监控交易结果
                int times = 0;
                swapEntity.TranHash = transaction.Result;
                // Same polling as the token swap: up to 21 receipt queries two seconds apart,
                // ending in State 2 if no receipt appears.
                while (true)
                {
                    var transRecpt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(transaction.Result);
                    transRecpt.Wait();
                    if (transRecpt.Result != null)
                    {
                        swapEntity.State = (int)transRecpt.Result.Status.ToUlong();
                        result.State = (int)transRecpt.Result.Status.ToUlong();
                        break;
                    }
                    if (times >= 20)
                    {
                        swapEntity.State = 2;
                        result.State = 2;
                        break;
                    }

                    System.Threading.Thread.Sleep(2 * 1000);
                    times = times + 1;

                }

            }
            catch (System.Exception x)
            {
                swapEntity.State = 5;

                // This catch does not return; result falls through to the final return carrying
                // the error text.
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                swapEntity.State = result.State;
            }


            return result;
        }
        /// <summary>
        /// Estimates gas for the native-coin swap with the same minimum, path, recipient and
        /// deadline that will be sent.
        /// </summary>
        private static ChainResultModel estimateSwapExactETHForTokens(Nethereum.Web3.Web3 web3, AccountModel accountEntity, ContractModel routerContract, SwapModel swapEntity, BigInteger amountIn, BigInteger amountOutMin)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.EstimateSwap);

            try
            {
                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(swapEntity.GasPrice, CoreFunType.gWeiUnit);
                contractHandler.Eth.TransactionManager.DefaultGasPrice = gasPrice;
                var contractMessage = new FunctionHelper.SwapExactETHForTokens
                {
                    AmountOutMin = amountOutMin,
                    Path = swapEntity.Path,
                    To = swapEntity.To,
                    Deadline = swapEntity.Deadline,

                };
                // AmountToSend is the message's transaction value, so the simulation includes
                // amountIn as native coin sent to the router.
                contractMessage.AmountToSend = amountIn;

                var estimate = web3.Eth.GetContractTransactionHandler<FunctionHelper.SwapExactETHForTokens>().EstimateGasAsync(routerContract.Address, contractMessage);

                estimate.Wait();

                // BigValue carries the gas units; State 1 tells the caller the value is usable.
                result.BigValue = estimate.Result.Value;
                result.State = 1;
                return result;
            }
            catch (System.Exception x)
            {
                swapEntity.State = 5;
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                return result;
            }
        }

        /// <summary>
        /// 兑换代币，兑换指定数量的代币；支持卖出税费的代币方案
        /// </summary>
        /// <param name="chain"></param>
        /// <param name="accountEntity"></param>
        /// <param name="routerContract"></param>
        /// <param name="contractA"></param>
        /// <param name="contractB"></param>
        /// <param name="swapEntity"></param>
        /// <returns></returns>
        public static ChainResultModel swapExactTokensForTokensSupportingFeeOnTransferTokens(ChainModel chain, AccountModel accountEntity, ContractModel routerContract, ContractModel contractA, ContractModel contractB, SwapModel swapEntity)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.SwapToken);

            try
            {


                // Same signing setup as the other swaps.
                Nethereum.Web3.Web3 web3 = new Nethereum.Web3.Web3(new Nethereum.Web3.Accounts.Account(accountEntity.PrivateKeyDecode, chain.NetworkId), chain.RpcUrl);

                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);

                BigInteger amountIn = 0;
                if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                {
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractA.UnitDecimal);
                }
                else
                {
                    amountIn = Nethereum.Web3.Web3.Convert.ToWei(swapEntity.AmountIn, contractB.UnitDecimal);
                }

                // The gas price for sending comes from chain.GasPrice, while the estimate helper
                // sets swapEntity.GasPrice on its own handler.
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);


                //计算滑点，得出滑点的数量
                var amountsOutTask = contractHandler.GetFunction("getAmountsOut").CallDecodingToDefaultAsync(amountIn, swapEntity.Path);
                // The quote is always requested here, and item 1 of the returned amounts again
                // serves as the expected output.
                amountsOutTask.Wait();
                List<BigInteger> list = (List<BigInteger>)amountsOutTask.Result[0].Result;
                decimal slipprice = 0;
                BigInteger amountOutMin = 0;
                if (contractA.Symbol.ToUpper() == swapEntity.TokenCode.ToUpper())
                {
                    swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal);
                    // The quote is lowered by Slippage percent and converted to raw units of the
                    // output token to form amountOutMin.
                    slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractB.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                    amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractB.UnitDecimal);
                }
                else
                {
                    swapEntity.AmountOut = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal);
                    slipprice = Nethereum.Web3.Web3.Convert.FromWei(list[1], contractA.UnitDecimal) * (decimal)(1 - (swapEntity.Slippage / 100));
                    amountOutMin = Nethereum.Web3.Web3.Convert.ToWei(slipprice, contractA.UnitDecimal);
                }
                //计算gaslimit
                result = estimateSwapExactTokensForTokensSupportingFeeOnTransferTokens(web3, accountEntity, routerContract, swapEntity, amountIn, amountOutMin);
                // On estimate failure the result is returned without copying its State onto
                // swapEntity, unlike in the other swap methods.
                if (result.State != 1)
                {
                    return result;
                }
                BigInteger gasNumber = result.BigValue;
                // Same 20% margin with the margin rounded down.
                gasNumber = gasNumber + (gasNumber * 20 / 100);
                // Value is 0 because both sides of the swap are tokens.
                var functionInput = new Nethereum.RPC.Eth.DTOs.TransactionInput
                {
                    Data = "",
                    Gas = new HexBigInteger(gasNumber),
                    From = accountEntity.Address,
                    Value = new HexBigInteger(0),
                    GasPrice = new HexBigInteger(gasPrice),
                };



                // The fee-supporting router function checks amountOutMin against the balance the
                // recipient actually gains, so tokens that charge a fee on transfer can still
                // pass. The arguments are otherwise the same as for swapExactTokensForTokens.
                var transaction = contractHandler.GetFunction("swapExactTokensForTokensSupportingFeeOnTransferTokens").SendTransactionAsync(functionInput, amountIn, amountOutMin, swapEntity.Path, swapEntity.To, swapEntity.Deadline);
                transaction.Wait();

                //监控交易结果
                swapEntity.DealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                int times = 0;
                swapEntity.TranHash = transaction.Result;
                result.TransHash = transaction.Result;
                // Restores the swap bid type, which the estimate step overwrote when it replaced
                // result.
                result.SetBidType(ChainAcquisitionType.SwapToken);
                while (true)
                {
                    // Receipt errors are caught inside the loop and end the method at once,
                    // returning the hash already stored in TransHash together with the error text.
                    try
                    {
                        var transRecpt = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(transaction.Result);
                        transRecpt.Wait();
                        if (transRecpt.Result != null)
                        {
                            // Receipt status 1 or 0 is copied first to swapEntity, then to result.
                            swapEntity.State = (int)transRecpt.Result.Status.ToUlong();
                            result.State = swapEntity.State;
                            break;
                        }
                    }
                    catch (System.Exception x)
                    {
                        result.ErrorMessage = x.Message;
                        if (x.InnerException != null)
                            result.ErrorMessage = x.InnerException.ToString();
                        swapEntity.State = result.State;
                        return result;
                    }
                    // Same limit as the other swaps: after 20 two-second waits, State 2 marks the
                    // swap as still pending.
                    if (times >= 20)
                    {
                        swapEntity.State = 2;
                        result.State = 2;
                        break;
                    }

                    System.Threading.Thread.Sleep(2 * 1000);
                    times = times + 1;
                }
                return result;

            }
            catch (System.Exception x)
            {

                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                swapEntity.State = result.State;
                return result;
            }


        }
        /// <summary>
        /// Gas estimate for the fee-supporting swap, built from the same amount, minimum, path,
        /// recipient and deadline that will be sent.
        /// </summary>
        private static ChainResultModel estimateSwapExactTokensForTokensSupportingFeeOnTransferTokens(Nethereum.Web3.Web3 web3, AccountModel accountEntity, ContractModel routerContract, SwapModel swapEntity, BigInteger amountIn, BigInteger amountOutMin)
        {
            ChainResultModel result = new ChainResultModel();
            result.SetBidType(ChainAcquisitionType.EstimateSwap);

            try
            {
                var contractHandler = web3.Eth.GetContract(routerContract.ABI, routerContract.Address);
                BigInteger gasPrice = Nethereum.Web3.Web3.Convert.ToWeiFromUnit(swapEntity.GasPrice, CoreFunType.gWeiUnit);
                contractHandler.Eth.TransactionManager.DefaultGasPrice = gasPrice;
                var contractMessage = new FunctionHelper.SwapExactTokensForTokensSupportingFeeOnTransferTokens
                {

                    AmountIn = amountIn,
                    AmountOutMin = amountOutMin,
                    Path = swapEntity.Path,
                    To = swapEntity.To,
                    Deadline = swapEntity.Deadline,

                };

                // The estimate targets the router, and a simulated revert arrives as an exception
                // handled by the catch below.
                var estimate = web3.Eth.GetContractTransactionHandler<FunctionHelper.SwapExactTokensForTokensSupportingFeeOnTransferTokens>().EstimateGasAsync(routerContract.Address, contractMessage);
                estimate.Wait();
                result.State = 1;
                result.BigValue = estimate.Result.Value;
                return result;
            }
            catch (System.Exception x)
            {
                result.ErrorMessage = x.Message;
                if (x.InnerException != null)
                    result.ErrorMessage = x.InnerException.ToString();
                return result;
            }
        }


    }

    

  
}
