/*
 * Wraps Nethereum calls to an Ethereum-style JSON-RPC node in static, blocking helpers that read
 * chain and contract data, estimate gas, and send native-coin and token transactions. Methods that
 * talk to the node either build their own Web3 client from an RPC URL or ChainModel, or reuse one
 * passed in by a sibling method. Each starts an async request and blocks on Wait. Nearly all of
 * them report through a ChainResultModel whose State, value fields and ErrorMessage the caller
 * inspects, instead of catching exceptions. Senders convert the chain's gas price to wei, usually
 * take gas from a matching estimate helper and pad it, submit, then poll for the receipt every
 * four seconds until it appears or a retry limit is reached. Some senders write the padded gas
 * back into ChainModel.GasLimit, and later calls on the same model read it as their fallback.
 */
using System;
using System.Numerics;

using System.Net.Http;
using System.Threading;
using Nethereum.Web3.Accounts;
using Nethereum.Web3;
using Nethereum.Signer;
using Nethereum.Hex.HexTypes;
using Nethereum.Util;
using Nethereum.Contracts;
using Nethereum.JsonRpc.Client;
using Nethereum.RPC.Eth.DTOs;
using Web3Tool.DataModel;
using Web3Tool.FunClass;
namespace Web3Tool.Web3Ext
{
    /// <summary>
    /// Every member is static apart from the empty constructor, and gWeiUnit is the only field, so
    /// instances carry no state.
    /// </summary>
    public class EthWeb3Fun
    {
        /// <summary>
        /// Wei per gwei, 10^9; for example 5 gwei times this value is 5,000,000,000 wei.
        /// </summary>
        public static BigInteger gWeiUnit = 1000000000;
        public EthWeb3Fun()
        {
        }


        /// <summary>
        /// 创建账户
        /// </summary>
        public static AccountModel createAccount()
        {

            // Generates a random secp256k1 key locally with no RPC call, so account creation works
            // offline. The Account built from it supplies both the address and the hex private key
            // copied into the model.
            var ecKey = EthECKey.GenerateKey();
            var privateKey = ecKey.GetPrivateKeyAsBytes();
            var account = new Account(privateKey);

            AccountModel accountModel = new AccountModel()
            {

                Address = account.Address,
                PrivateKey = account.PrivateKey


            };

            return accountModel;

        }



        /// <summary>
        /// 通过私钥 得到账户地址
        /// </summary>
        public static string getAddressByPrivateKey(string privateKey)
        {
            // An empty key and any key the Account constructor rejects both come back as null, so
            // callers must null-check rather than catch.
            try
            {

                if (string.IsNullOrEmpty(privateKey))
                {
                    return null;
                }


                // The address is derived from the key alone, without contacting a node.
                var account = new Account(privateKey);
                return account.Address;
            }
            catch (Exception ex)
            {
                return null;
            }






        }

        /// <summary>
        /// 获取区块链网络当前的gasPrice
        /// </summary>
        public static ChainResultModel gasPrice(string rpcUrl)
        {

            ChainResultModel resultEnt = new ChainResultModel();

            // On failure the error is only logged through FileHelper; State and DecimalValue are
            // not set, so callers must test State for 1 before trusting the value.
            try
            {
                // A new client is built per call, so no connection or nonce state is shared
                // between calls to this class.
                var web3 = new Web3(rpcUrl);

                var task = web3.Eth.GasPrice.SendRequestAsync();

                // Wait blocks the calling thread, and any RPC error surfaces as an
                // AggregateException that the catch below handles.
                task.Wait();
                // The node answers in wei; dividing by 10^9 gives gwei, so 25,000,000,000 wei
                // becomes 25.
                decimal gasPriceResult = Web3.Convert.FromWei(task.Result, UnitConversion.EthUnit.Gwei);


                resultEnt.State = 1;
                resultEnt.DecimalValue = gasPriceResult;

                return resultEnt;


            }
            catch (Exception ex)
            {

                FileHelper.WriteLog(CoreFunType.exePath, "getGasPrice----" + ex.Message + ex.InnerException?.ToString());
            }



            return resultEnt;
        }

        /// <summary>
        /// Unlike most methods here, the client is built before the try, so a constructor failure
        /// on a malformed URL throws to the caller instead of landing in ErrorMessage.
        /// </summary>
        public static ChainResultModel chainBalance(string rpcUrl, string address)
        {
            var web3 = new Web3(rpcUrl);

            ChainResultModel resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.ChainBalance);
            try
            {
                var task = web3.Eth.GetBalance.SendRequestAsync(address);

                task.Wait();
                // The wei balance is divided by 10^18, so 1,500,000,000,000,000,000 wei yields
                // 1.5.
                resultEnt.DecimalValue = Web3.Convert.FromWei(task.Result.Value, UnitConversion.EthUnit.Ether);

                // Keeps at most 18 fractional digits, the resolution of one wei in ether; midpoint
                // values round away from zero.
                resultEnt.DecimalValue = decimal.Round(resultEnt.DecimalValue, 18, MidpointRounding.AwayFromZero);

                resultEnt.State = 1;

                return resultEnt;

            }
            catch (Exception ex)
            {

                // Wait wraps failures in an AggregateException, whose own Message is generic. When
                // an inner exception exists, its full text including the stack trace replaces the
                // message. The same pattern recurs in every catch below.
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }
        }



        /// <summary>
        /// 读取合约相关属性数据
        /// </summary>
        public static ChainResultModel getContractInfo(ContractModel contractEntity, string rpcUrl)
        {
            // Reads symbol, name, totalSupply and decimals one after another through the supplied
            // ABI. Each call blocks before the next starts, so latency is the sum of four round
            // trips.
            ChainResultModel resultEnt = new ChainResultModel();


            try
            {
                var web3 = new Web3(rpcUrl);
                // Address is copied before any RPC so it is present even in a failed result.
                resultEnt.Address = contractEntity.Address;
                var contract = web3.Eth.GetContract(contractEntity.ABI, contractEntity.Address);
                // If the ABI lacks symbol or name, GetFunction or the call throws and the outer
                // catch records it; nothing after that point is filled.
                var symbolFunc = contract.GetFunction("symbol");
                var symbolTask = symbolFunc.CallAsync<string>();
                symbolTask.Wait();
                resultEnt.Symbol = symbolTask.Result;

                var nameFunc = contract.GetFunction("name");
                var nameTask = nameFunc.CallAsync<string>();
                nameTask.Wait();
                resultEnt.Name = nameTask.Result;


                var totalSupplyFunc = contract.GetFunction("totalSupply");
                var totalSupplyTask = totalSupplyFunc.CallAsync<BigInteger>();
                totalSupplyTask.Wait();


                // decimals has its own try, so its failure returns early with Symbol and Name
                // already set but without IntValue or DecimalValue. A failure in symbol, name or
                // totalSupply falls to the outer catch instead.
                try
                {
                    var function = contract.GetFunction("decimals");
                    var decimalsTask = function.CallAsync<int>();

                    decimalsTask.Wait();

                    // State becomes 1 here, before the supply conversion below; if that conversion
                    // throws, the outer catch records the error while State stays 1.
                    resultEnt.State = 1;
                    resultEnt.IntValue = decimalsTask.Result;
                }
                catch (Exception ex)
                {

                    resultEnt.ErrorMessage = ex.Message;
                    if (ex.InnerException != null)
                    {

                        resultEnt.ErrorMessage = ex.InnerException.ToString();
                    }

                    return resultEnt;
                }


                // Scales the raw supply by 10^decimals: 1,000,000 × 10^18 with 18 decimals gives
                // 1,000,000. The cast to decimal throws OverflowException beyond about 7.9 ×
                // 10^28, and the outer catch records that.
                resultEnt.DecimalValue = (decimal)Web3.Convert.FromWeiToBigDecimal(totalSupplyTask.Result, resultEnt.IntValue);

            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

            }



            return resultEnt;


        }





        /// <summary>
        /// A missing or malformed contract address yields State 5 at once, without any RPC call;
        /// only a well-formed address reaches the node.
        /// </summary>
        public static ChainResultModel getUnitDecimal(ContractModel contractEntity, string rpcUrl)
        {
            ChainResultModel result = new ChainResultModel();
            result.Address = contractEntity.Address;

            if (!string.IsNullOrEmpty(contractEntity.Address))
            {
                if (!IsValidEthAddress(contractEntity.Address))
                {
                    result.State = 5;
                    return result;
                }
            }
            else
            {

                result.State = 5;
                return result;
            }

            try
            {
                var web3 = new Web3(rpcUrl);
                // The ABI must declare decimals, or GetFunction fails and the error is only
                // logged.
                var contract = web3.Eth.GetContract(contractEntity.ABI, contractEntity.Address);

                var func = contract.GetFunction("decimals");
                var decimalsTask = func.CallAsync<int>();
                decimalsTask.Wait();
                result.State = 1;
                result.IntValue = decimalsTask.Result;

            }
            catch (RpcResponseException ex)
            {
                // All four handlers log the same text. On any failure neither State nor IntValue
                // is assigned here, so the caller sees no 1 and no 5.
                FileHelper.WriteLog(CoreFunType.exePath, ex.Message + ex.InnerException?.ToString());
            }
            catch (AggregateException ex)
            {
                FileHelper.WriteLog(CoreFunType.exePath, ex.Message + ex.InnerException?.ToString());

            }
            catch (HttpRequestException ex)
            {
                FileHelper.WriteLog(CoreFunType.exePath, ex.Message + ex.InnerException?.ToString());
            }
            catch (Exception ex)
            {
                FileHelper.WriteLog(CoreFunType.exePath, ex.Message + ex.InnerException?.ToString());
            }

            return result;

        }



        /// <summary>
        /// Reads a packCount value from the multi-send contract; any failure, including overflow,
        /// is reported as State 5 with no message.
        /// </summary>
        public static ChainResultModel getPackCount(ContractModel multiContract, string rpcUrl)
        {
            ChainResultModel result = new ChainResultModel();
            try
            {
                var web3 = new Web3(rpcUrl);

                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);
                var packCountFunc = contractObj.GetFunction("packCount");


                // BigInteger is requested so that large on-chain uint values decode without loss
                // before the narrowing below.
                var packCountTask = packCountFunc.CallAsync<BigInteger>();
                packCountTask.Wait();
                result.State = 1;

                // The explicit cast throws OverflowException above 2,147,483,647, which the catch
                // turns into State 5.
                result.IntValue = (int)packCountTask.Result;


                return result;
            }
            catch (Exception ex)
            {

                result.State = 5;
                return result;
            }

        }


        /// <summary>
        /// The raw balanceOf result is divided by 10^UnitDecimal, so UnitDecimal must already hold
        /// the token's decimals, for example from getUnitDecimal.
        /// </summary>
        public static ChainResultModel getTokenBalance(ContractModel contract, string rpcUrl, string address)
        {
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.TokenBalance);
            resultEnt.ContractAddress = contract.Address;

            try
            {
                var web3 = new Web3(rpcUrl);

                // The client is already built, but an empty ABI or address returns here with a
                // message and without setting State.
                if (string.IsNullOrEmpty(contract.ABI) || string.IsNullOrEmpty(contract.Address))
                {
                    resultEnt.ErrorMessage = "合约地址或者ABI为空";
                    return resultEnt;
                }

                var contractObj = web3.Eth.GetContract(contract.ABI, contract.Address);
                var func = contractObj.GetFunction("balanceOf");

                var balanceTask = func.CallAsync<BigInteger>(address);
                balanceTask.Wait();

                // A raw 2,500,000 with UnitDecimal 6 gives 2.5.
                resultEnt.DecimalValue = Web3.Convert.FromWei(balanceTask.Result, contract.UnitDecimal);


                resultEnt.State = 1;

                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;


            }



        }

        /// <summary>
        /// Checks only the hex form of the string, with no call to the node.
        /// </summary>
        public static bool IsValidEthAddress(string address)
        {
            return AddressExtensions.IsValidEthereumAddressHexFormat(address);
        }

        public static bool IsTheSameAddress(string address, string otherAddress)
        {
            return AddressExtensions.IsTheSameAddress(address, otherAddress);
        }


        /// <summary>
        /// Success is signalled only by Address being filled, because State is not set on either
        /// path; failures are logged and return the result with Address unset.
        /// </summary>
        public static ChainResultModel getDexFactory(ContractModel contract, string rpcUrl)
        {
            var resultEnt = new ChainResultModel();

            try
            {
                var web3 = new Web3(rpcUrl);

                var contractObj = web3.Eth.GetContract(contract.ABI, contract.Address);
                var func = contractObj.GetFunction("factory");

                var factoryTask = func.CallAsync<string>();
                factoryTask.Wait();

                resultEnt.Address = factoryTask.Result;


                return resultEnt;

            }
            catch (Exception ex)
            {
                FileHelper.WriteLog(CoreFunType.exePath, ex.Message + ex.InnerException?.ToString());

                return resultEnt;

            }



        }


        /// <summary>
        /// Reads allowance(owner, spender) and scales it by the token's UnitDecimal; owner and
        /// contract are stamped on the result before the call so they survive a failure.
        /// </summary>
        public static ChainResultModel getAllowance(ContractModel ercContract, string rpcUrl, string owner, string spender)
        {

            decimal allowance = -1;
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.Allowance);
            resultEnt.ContractAddress = ercContract.Address;
            resultEnt.Address = owner;

            try
            {

                var web3 = new Web3(rpcUrl);

                var contractObj = web3.Eth.GetContract(ercContract.ABI, ercContract.Address);


                resultEnt.SetBidType(Enum.ChainAcquisitionType.Allowance);
                // Arguments go in ABI order, owner then spender; swapping them reads a different
                // allowance.
                var approveAllowanceTask = contractObj.GetFunction("allowance").CallAsync<BigInteger>(owner, spender);
                approveAllowanceTask.Wait();
                Console.WriteLine(approveAllowanceTask.Result);

                // A raw 1,000,000,000,000,000,000 with UnitDecimal 18 gives 1.
                allowance = Web3.Convert.FromWei(approveAllowanceTask.Result, ercContract.UnitDecimal);

                resultEnt.State = 1;
                resultEnt.DecimalValue = allowance;


                return resultEnt;

            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }



                return resultEnt;
            }



        }




        //直接转币
        public static ChainResultModel SendToken(ChainModel chainModel, AccountModel accountModel, BigInteger gasLimit, string to, BigInteger amount)
        {
            // Sends native coin, with amount in wei, to a plain address using the caller's gas
            // limit and the chain's gas price. State 5 marks an exception, 2 a receipt not seen in
            // time, and otherwise the receipt status.
            var resultEnt = new ChainResultModel();
            try
            {


                // The account carries the chain id, so the transaction manager signs locally with
                // that id and sends the raw transaction; the private key never goes to the node.
                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);
                var web3 = new Web3(acc, chainModel.RpcUrl);


                // ToWeiFromUnit multiplies ChainModel.GasPrice by CoreFunType.gWeiUnit to get the
                // per-gas price in wei.
                BigInteger gP = Web3.Convert.ToWeiFromUnit(chainModel.GasPrice, CoreFunType.gWeiUnit);



                TransactionInput transactionEntity = new TransactionInput();

                // Empty data makes this a plain value transfer. No nonce is set, so the
                // transaction manager chooses one.
                transactionEntity.Data = "";
                transactionEntity.Gas = new HexBigInteger(gasLimit);
                transactionEntity.From = accountModel.Address;
                transactionEntity.To = to;
                transactionEntity.Value = new HexBigInteger(amount);
                transactionEntity.GasPrice = new HexBigInteger(gP);

                // The result is the transaction hash as soon as the node accepts it; mining is
                // awaited separately below.
                var task = web3.Eth.TransactionManager.SendTransactionAsync(transactionEntity);

                task.Wait();

                resultEnt.TransHash = task.Result;

                // The receipt is requested before the counter is checked, so with limit 14 there
                // are up to 15 requests and 14 four-second sleeps, about 56 seconds, before State
                // 2. A transaction still pending then may yet be mined; State 2 only means it was
                // not seen.
                int i = 0;

                while (true)
                {

                    var receiptTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(task.Result);
                    receiptTask.Wait();

                    if (receiptTask.Result != null)
                    {

                        // Receipt status is 1 for success and 0 for reverted execution, copied
                        // straight into State.
                        resultEnt.State = (int)receiptTask.Result.Status.ToUlong();
                        break;
                    }


                    if (i >= 14)
                    {
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    i++;
                }



                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                resultEnt.State = 5;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }



        }




        public static ChainResultModel estimateTransfer(ChainModel chainModel, AccountModel accountModel, string to, BigInteger amount)
        {
            // The result holds gas units in BigValue; estimation signs and sends nothing, and the
            // account only configures the client.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendEth);

            try
            {


                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);
                var web3 = new Web3(acc, chainModel.RpcUrl);


                // amount is already in wei; the empty data string in the CallInput makes this
                // estimate a plain value transfer.
                HexBigInteger value = new HexBigInteger(amount);

                CallInput callEntity = new CallInput("", to, value);
                callEntity.From = accountModel.Address;
                var task = web3.Eth.TransactionManager.EstimateGasAsync(callEntity);
                task.Wait();


                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;

                return resultEnt;

            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }



        }



        //批准额度
        public static ChainResultModel tokenApprove(ChainModel chainModel, ContractModel ercContract, AccountModel accountModel, decimal amount, string spender)
        {



            // Converts the token amount by UnitDecimal, estimates gas, sends approve(spender,
            // amount) with zero value and the unpadded estimate, then polls up to 21 times four
            // seconds apart, about 80 seconds.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.Approve);
            resultEnt.ContractAddress = ercContract.Address;
            resultEnt.Address = accountModel.Address;

            try
            {
                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);
                var web3 = new Web3(acc, chainModel.RpcUrl);
                var contract = web3.Eth.GetContract(ercContract.ABI, ercContract.Address);




                // 100 tokens at 6 decimals becomes 100,000,000 base units.
                var approveTotalAmount = Web3.Convert.ToWei(amount, ercContract.UnitDecimal);

                BigInteger gP = Web3.Convert.ToWeiFromUnit(chainModel.GasPrice, CoreFunType.gWeiUnit);



                // On estimation failure its own model, with State -5 and bid type Approve, is
                // returned directly, so the ContractAddress and Address filled above are not in
                // the returned result.
                var estimateResult = estimateApprove(web3, ercContract, gP, approveTotalAmount, accountModel.Address, spender);
                BigInteger estimateApproveGas = estimateResult.BigValue;

                if (estimateResult.State != 1)
                {
                    return estimateResult;
                }


                TransactionInput transactionEntity = new TransactionInput();

                transactionEntity.Data = "";
                transactionEntity.Gas = new HexBigInteger(estimateApproveGas);
                transactionEntity.From = accountModel.Address;
                transactionEntity.Value = new HexBigInteger(0);
                transactionEntity.GasPrice = new HexBigInteger(gP);




                // Arguments follow the approve ABI order, spender then amount; the function call
                // supplies the encoded data that the transaction input carries.
                var approveTask = contract.GetFunction("approve").SendTransactionAsync(transactionEntity, spender, approveTotalAmount);
                approveTask.Wait();
                // DecimalValue records the requested token amount as soon as the transaction is
                // accepted, before its receipt is known.
                resultEnt.DecimalValue = amount;

                var number = 0;
                while (true)
                {

                    var receiptApproveTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(approveTask.Result);
                    receiptApproveTask.Wait();

                    if (receiptApproveTask.Result != null)
                    {

                        resultEnt.State = (int)receiptApproveTask.Result.Status.ToUlong();
                        break;
                    }


                    // Limit 20 means up to 21 receipt requests before State 2 is reported.
                    if (number >= 20)
                    {
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    number++;
                }

                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                // State 5 marks any exception, including a send rejected by the node after a
                // successful estimate.
                resultEnt.State = 5;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }




        }

        public static ChainResultModel estimateApprove(Web3 web3, ContractModel contractEntity, BigInteger gPrice, BigInteger amount, string owner, string spender)
        {
            // The typed message carries owner as sender, spender, amount and gas price, and the
            // handler estimates it against the token address. Failure sets State -5, fills
            // ErrorMessage and also logs.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.Approve);
            try
            {

                FunctionHelper.ApproveFunction approveMessage = new FunctionHelper.ApproveFunction
                {
                    FromAddress = owner,
                    
                    GasPrice = gPrice,
                    Spender = spender,
                    TokenAmount = amount
                };

                // Only eth_estimateGas is issued; nothing is signed or broadcast.
                var task = web3.Eth.GetContractTransactionHandler<FunctionHelper.ApproveFunction>().EstimateGasAsync(contractEntity.Address, approveMessage);

                task.Wait();

                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;

                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.State = -5;
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }
                FileHelper.WriteLog(CoreFunType.exePath, "estimateApprove" + ex.Message + ex.InnerException?.ToString());
                return resultEnt;
            }



        }





        public static ChainResultModel sendEth(ChainModel chainModel, AccountModel accountModel, ContractModel ercContract, ContractModel multiContract, decimal payableAmount, decimal gasValue, string[] toAddresses, BigInteger[] amounts, long nonce, BigInteger gasLimit)
        {

            // Calls sendEth(toAddresses, amounts) on the multi-send contract with native coin
            // attached. A gasLimit of zero or less triggers estimateSendEth, falling back to a
            // positive chainModel.GasLimit when estimation fails; otherwise the failed estimate
            // result is returned.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendEth);
            
            try
            {

                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);
                var web3 = new Web3(acc, chainModel.RpcUrl);
                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);


                BigInteger gp = Web3.Convert.ToWeiFromUnit(chainModel.GasPrice, CoreFunType.gWeiUnit);

                BigInteger estimateGasEth;
                if (gasLimit <= 0)
                {

                    ChainResultModel resultGasEthEnt = estimateSendEth(web3, contractObj, accountModel, multiContract, payableAmount, toAddresses, amounts, gp);

                    estimateGasEth = resultGasEthEnt.BigValue;


                    // The estimate result's BigValue is read before State is checked, so a failed
                    // estimate leaves estimateGasEth at whatever that model holds until the
                    // fallback replaces it.
                    if (resultGasEthEnt.State != 1)
                    {

                        if (chainModel.GasLimit > 0) //异常情况下用设置的值
                        {
                            estimateGasEth = chainModel.GasLimit;
                        }
                        else
                        {
                            return resultGasEthEnt;

                        }


                    }
                }
                else
                {
                    estimateGasEth = gasLimit;
                }
                // Integer padding of 10%: 100,000 becomes 110,000, and since the division
                // truncates, 21,005 gains 2,100.
                estimateGasEth += (estimateGasEth * 10 / 100);
                if (estimateGasEth > 0)
                {
                    // Writes to the caller's ChainModel; a later failed estimate on the same model
                    // falls back to this padded figure, which that call pads again.
                    chainModel.GasLimit = estimateGasEth;
                }

                // Seventy percent of the padded gas: 110,000 − 33,000 = 77,000.
                BigInteger gasPercent = (estimateGasEth - ((estimateGasEth * 30) / 100));


                // Attached value is that gas figure times the gas price plus payableAmount in wei.
                // At 77,000 gas, 5 gwei and payableAmount 0.1 that is 385,000,000,000,000 +
                // 100,000,000,000,000,000 wei. ToWei without a unit treats payableAmount as having
                // 18 decimals.
                BigInteger estimateGasValue = (gasPercent) * gp + Web3.Convert.ToWei(payableAmount);



                TransactionInput transactionEntity = new TransactionInput();
                transactionEntity.From = accountModel.Address;
                transactionEntity.Gas = new HexBigInteger(estimateGasEth);
                transactionEntity.GasPrice = new HexBigInteger(gp);
                transactionEntity.Value = new HexBigInteger(estimateGasValue);

                transactionEntity.To = multiContract.Address;
                // A negative nonce leaves the choice to the transaction manager; zero or more
                // fixes the transaction to that nonce.
                if (nonce >= 0)
                {

                    transactionEntity.Nonce = new HexBigInteger(nonce);

                }








                // Arguments follow the contract ABI order, recipients then amounts; the two arrays
                // are passed through unchanged.
                var sendEthTask = contractObj.GetFunction("sendEth").SendTransactionAsync(transactionEntity, toAddresses, amounts);

                sendEthTask.Wait();
                int i = 0;

                // BigValue reports the padded gas limit actually used, and CreateTime the local
                // send time.
                resultEnt.TransHash = sendEthTask.Result;
                resultEnt.BigValue = estimateGasEth;

                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");



                // The same polling pattern with limit 20 gives up to 21 requests, about 80
                // seconds, before State 2. Exceptions are reported only through ErrorMessage here;
                // State is not set to 5.
                while (true)
                {

                    var receiptTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(sendEthTask.Result);
                    receiptTask.Wait();

                    if (receiptTask.Result != null)
                    {

                        resultEnt.State = (int)receiptTask.Result.Status.ToUlong();
                        break;
                    }


                    if (i >= 20)
                    {
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    i++;
                }

                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }



        //批量向单一账户转账

        public static ChainResultModel sendEthBatchToSingle(ChainModel chainModel, AccountModel accountModel, ContractModel ercContract, 
            ContractModel multiContract, decimal payableAmount, decimal balance, string[] toAddresses, BigInteger[] amounts,  BigInteger gasLimit)
        {

            // Makes the same contract call as sendEth without estimation or padding: gasLimit is
            // used as given, value is payableAmount converted to wei, and the nonce is left to the
            // transaction manager. Polling matches sendEth.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendEth);
            try
            {

                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);
                var web3 = new Web3(acc, chainModel.RpcUrl);

                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);

                BigInteger gp = Web3.Convert.ToWeiFromUnit(chainModel.GasPrice, CoreFunType.gWeiUnit);

                TransactionInput transactionEntity = new TransactionInput();
                transactionEntity.From = accountModel.Address;
                transactionEntity.Gas = new HexBigInteger(gasLimit);
                transactionEntity.GasPrice = new HexBigInteger(gp);
                // payableAmount is converted with 18 decimals, so 0.5 becomes
                // 500,000,000,000,000,000 wei.
                transactionEntity.Value = new HexBigInteger(Web3.Convert.ToWei(payableAmount));
                transactionEntity.To = multiContract.Address;




                var sendEthTask = contractObj.GetFunction("sendEth").SendTransactionAsync(transactionEntity, toAddresses, amounts);


                sendEthTask.Wait();


                int i = 0;





                resultEnt.TransHash = sendEthTask.Result;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                while (true)
                {

                    var receiptTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(sendEthTask.Result);
                    receiptTask.Wait();

                    if (receiptTask.Result != null)
                    {

                        resultEnt.State = (int)receiptTask.Result.Status.ToUlong();
                        break;
                    }


                    if (i >= 20)
                    {
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    i++;
                }


                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }
        }
        public static ChainResultModel estimateSendEth(Web3 web3, Contract contractObj, AccountModel accountModel, ContractModel multiContract, decimal payableAmount, string[] toAddresses, BigInteger[] amounts, BigInteger gasPrice)
        {
            // Reuses the caller's client and contract. It sets the default gas price on the
            // contract's transaction manager, then estimates sendEth with the recipient list and
            // the attached amount in wei.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendEth);
            try
            {

                BigInteger gp = gasPrice;
                contractObj.Eth.TransactionManager.DefaultGasPrice = gp;

                FunctionHelper.SendEthFunction sendEthFunction = new FunctionHelper.SendEthFunction
                {
                    FromAddress = accountModel.Address,
                    To = toAddresses,
                    Values = amounts,
                    GasPrice = gp,
                    AmountToSend = Web3.Convert.ToWei(payableAmount)
                };


                // The typed handler takes the target address separately, so the message carries
                // only call data, sender, price and value.
                var sendEthHandler = web3.Eth.GetContractTransactionHandler<FunctionHelper.SendEthFunction>();
                var task = sendEthHandler.EstimateGasAsync(multiContract.Address, sendEthFunction);

                task.Wait();






                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;

                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }



        }




        public static ChainResultModel estimateSendEth(ChainModel chain, AccountModel accountModel, ContractModel multiContract, decimal payableAmount, string[] toAddresses, BigInteger[] amounts)
        {

            // Builds an account-bound client from ChainModel and converts its gas price itself, so
            // it can run without sendEth. The result is tagged EstimateSendEth and stamped with
            // CreateTime.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.EstimateSendEth);
            try
            {

                var acc = new Account(accountModel.PrivateKeyDecode, chain.NetworkId);
                var web3 = new Web3(acc, chain.RpcUrl);
                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);

                BigInteger gp = Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);

                contractObj.Eth.TransactionManager.DefaultGasPrice = gp;

                FunctionHelper.SendEthFunction sendEthFunction = new FunctionHelper.SendEthFunction
                {
                    FromAddress = accountModel.Address,
                    To = toAddresses,
                    Values = amounts,
                    GasPrice = gp,
                    AmountToSend = Web3.Convert.ToWei(payableAmount)
                };


                var sendEthHandler = web3.Eth.GetContractTransactionHandler<FunctionHelper.SendEthFunction>();
                var task = sendEthHandler.EstimateGasAsync(multiContract.Address, sendEthFunction);


                task.Wait();


                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }



        //ERC20

        public static ChainResultModel sendErc20(ChainModel chainModel, AccountModel accountModel, ContractModel ercContract, ContractModel multiContract, decimal payableAmount, string[] toAddresses, BigInteger[] amounts, long nonce)
        {


            // Batch token transfer through the multi-send contract's sendErc20(token, recipients,
            // amounts). Gas is always estimated first, then padded 10%, written back to
            // chainModel.GasLimit, and the receipt is polled up to 21 times like sendEth.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendErc20);
            try
            {

                var acc = new Account(accountModel.PrivateKeyDecode, chainModel.NetworkId);

                var web3 = new Web3(acc, chainModel.RpcUrl);

                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);

                BigInteger gp = Web3.Convert.ToWeiFromUnit(chainModel.GasPrice, CoreFunType.gWeiUnit);


                // The estimate includes payableAmount converted to wei as the attached value.
                var resultSend = estimateSendErc20(web3, contractObj, accountModel, ercContract,multiContract, payableAmount, toAddresses, amounts, gp);

                BigInteger estimateGasErc20 = resultSend.BigValue;

                if (resultSend.State != 1)
                {
                    if (chainModel.GasLimit > 0)//估算异常时用 主机设置的Gas
                    {
                        estimateGasErc20 = chainModel.GasLimit;
                    }
                    else
                    {
                        return resultSend;
                    }

                }

                // Truncating 10% padding: 200,000 estimated gas becomes 220,000.
                estimateGasErc20 += (estimateGasErc20 * 10 / 100);

                //防止钱包用户设置GasLimit 不合理，导致批量转账失败
                if (estimateGasErc20 > 0)
                {
                    chainModel.GasLimit = estimateGasErc20;
                }


                



                BigInteger percentNumber = (estimateGasErc20 - ((estimateGasErc20 * 30) / 100));

                // Seventy percent of the padded gas times the gas price. At 220,000 gas and 5 gwei
                // that is 154,000 × 5,000,000,000 = 770,000,000,000,000 wei; payableAmount is not
                // added here.
                BigInteger sendValue = percentNumber * gp;

                TransactionInput transactionEntity = new TransactionInput();
                transactionEntity.Gas = new HexBigInteger(estimateGasErc20);
                transactionEntity.GasPrice = new HexBigInteger(gp);
                transactionEntity.Value = new HexBigInteger(sendValue);
                transactionEntity.From = accountModel.Address;
                transactionEntity.To = multiContract.Address;



                // The token address goes first, ahead of the recipient and amount arrays, matching
                // the contract ABI order.
                var sendErc20Task = contractObj.GetFunction("sendErc20").SendTransactionAsync(transactionEntity, ercContract.Address, toAddresses, amounts);
                sendErc20Task.Wait();


                int i = 0;


                resultEnt.TransHash = sendErc20Task.Result;
                resultEnt.BigValue = estimateGasErc20;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                while (true)
                {

                    var receiptTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(sendErc20Task.Result);
                    receiptTask.Wait();

                    if (receiptTask.Result != null)
                    {

                        resultEnt.State = (int)receiptTask.Result.Status.ToUlong();
                        break;
                    }


                    if (i >= 20)
                    {
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    i++;
                }

                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }
        }

        public static ChainResultModel estimateSendErc20(Web3 web3, Contract contractObj, AccountModel accountModel, ContractModel ercContract,ContractModel multiContract, decimal payableAmount, string[] toAddresses, BigInteger[] amounts, BigInteger gasPrice)
        {


            // Estimates sendErc20 on the caller's client with the token address, recipients,
            // amounts and attached amount in the typed message; sendErc20 relies on State and
            // BigValue.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendErc20);
            try
            {

                BigInteger gp = gasPrice;
                // The default gas price is set on the contract's transaction manager before
                // estimating, as in estimateSendEth.
                contractObj.Eth.TransactionManager.DefaultGasPrice = gp;

                FunctionHelper.SendErc20Function sendErc20Function = new FunctionHelper.SendErc20Function
                {
                    FromAddress = accountModel.Address,
                    To = toAddresses,
                    Values = amounts,
                    TokenAddress = ercContract.Address,
                    GasPrice = gp,
                    AmountToSend = Web3.Convert.ToWei(payableAmount)
                    
                };

                var sendErc20Handler = web3.Eth.GetContractTransactionHandler<FunctionHelper.SendErc20Function>();
                var task = sendErc20Handler.EstimateGasAsync(multiContract.Address, sendErc20Function);

                task.Wait();







                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }




        public static ChainResultModel estimateSendErc20(ChainModel chain, AccountModel accountModel, ContractModel ercContract,ContractModel multiContract, string[] toAddresses, BigInteger[] amounts)
        {

            // Uses a client without an account, so estimation needs only the sender address, with
            // the attached amount fixed at zero.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.SendErc20);
            try
            {

                var web3 = new Web3(chain.RpcUrl);
                var contractObj = web3.Eth.GetContract(multiContract.ABI, multiContract.Address);
                
                // The gas price is converted as in the senders so the estimate is made at the
                // price that would be paid.
                BigInteger gp = Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);
                
                contractObj.Eth.TransactionManager.DefaultGasPrice = gp;

                FunctionHelper.SendErc20Function sendErc20Function = new FunctionHelper.SendErc20Function
                {
                    FromAddress = accountModel.Address,
                    To = toAddresses,
                    Values = amounts,
                    TokenAddress = ercContract.Address,
                    GasPrice = gp,
                    AmountToSend = Web3.Convert.ToWei(0)
                };

                var sendErc20Handler = web3.Eth.GetContractTransactionHandler<FunctionHelper.SendErc20Function>();
                var task = sendErc20Handler.EstimateGasAsync(multiContract.Address, sendErc20Function);
                task.Wait();
                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }






        public static ChainResultModel getLatestBlockNumber(string rpcUrl)
        {
            // Reads the latest block number, giving up after five seconds.
            var resultEnt = new ChainResultModel();

            try
            {
                var web3 = new Web3(rpcUrl);

                web3.Eth.DefaultBlock.SetValue(BlockParameter.BlockParameterType.latest);

                var task = web3.Eth.Blocks.GetBlockNumber.SendRequestAsync();
                // Wait(5000) returns false if the request has not finished; the thrown timeout
                // goes to the shared catch, and the request itself keeps running.
                if (!task.Wait(5000))
                {
                    throw new TimeoutException();
                }

                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;
                return resultEnt;

            }
            catch (System.Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;


            }

        }




        public static ChainResultModel transferContract(ChainModel chain, AccountModel fromAccount, ContractModel contractEntity, AccountModel toAccountEnt, BigInteger estimateGas)
        {
            // Sends a token transfer(to, amount) from fromAccount, taking amount from
            // toAccountEnt.Amount scaled by UnitDecimal. Gas is estimateGas if positive, otherwise
            // a fresh estimate, and in both cases it is padded 16%.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.TokenTransfer);
            try
            {
                var acc = new Account(fromAccount.PrivateKeyDecode, new BigInteger(chain.NetworkId));
                var web3 = new Web3(acc, chain.RpcUrl);

                var contractObj = web3.Eth.GetContract(contractEntity.ABI, contractEntity.Address);
                var amount = Web3.Convert.ToWei(toAccountEnt.Amount, contractEntity.UnitDecimal);



                BigInteger gp = Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);


                if (estimateGas <= 0)
                {
                    // The estimate's model replaces resultEnt, so on success the returned object
                    // keeps its EstimateTransfer bid type and estimated BigValue, and only
                    // TransHash, CreateTime and State are added.
                    resultEnt = estimateTransferContract(web3, contractObj, contractEntity, fromAccount, toAccountEnt, gp);
                    if (resultEnt.State == 1)
                    {
                        estimateGas = resultEnt.BigValue;
                    }
                    else
                    {
                        return resultEnt;
                    }
                }

                // Truncating 16% padding: 50,000 becomes 58,000.
                estimateGas += (estimateGas * 16 / 100);


                TransactionInput transactionEntity = new TransactionInput();
                transactionEntity.From = fromAccount.Address;
                transactionEntity.Gas = new HexBigInteger(estimateGas);
                transactionEntity.GasPrice = new HexBigInteger(gp);





                // No value is set, so only tokens move; the argument order is recipient then
                // base-unit amount.
                var task = contractObj.GetFunction("transfer").SendTransactionAsync(transactionEntity, toAccountEnt.Address, amount);
                task.Wait();

                resultEnt.TransHash = task.Result;
                resultEnt.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                int i = 0;

                // Limit 10 gives up to 11 receipt requests, about 40 seconds. The outcome is also
                // copied into toAccountEnt.State, so the caller's recipient model records its own
                // result.
                while (true)
                {

                    var receiptTask = web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(task.Result);
                    receiptTask.Wait();

                    if (receiptTask.Result != null)
                    {

                        toAccountEnt.State = (int)receiptTask.Result.Status.ToUlong();
                        resultEnt.State = toAccountEnt.State;

                        break;
                    }


                    if (i >= 10)
                    {
                        toAccountEnt.State = 2;
                        resultEnt.State = 2;
                        break;
                    }


                    Thread.Sleep(4000);
                    i++;
                }

                return resultEnt;
            }
            catch (Exception ex)
            {

                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }


        public static ChainResultModel estimateTransferContract(ChainModel chain, ContractModel contract, AccountModel fromAccount, AccountModel toAccountEnt)
        {

            // Builds the account-bound client and delegates. This catch only sees setup failures
            // such as an unreadable key, because the inner overload catches its own errors; a
            // result from here has no bid type set.
            var resultEnt = new ChainResultModel();
            try
            {

                var acc = new Account(fromAccount.PrivateKeyDecode, new BigInteger(chain.NetworkId));
                var web3 = new Web3(acc, chain.RpcUrl);

                var contractObj = web3.Eth.GetContract(contract.ABI, contract.Address);

                BigInteger gp = Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);
                // The inner result replaces resultEnt entirely and is returned as is.
                resultEnt = estimateTransferContract(web3, contractObj, contract, fromAccount, toAccountEnt, gp);
                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }

        }




        public static ChainResultModel estimateTransferContract(Web3 web3, Contract contractObj, ContractModel contract, AccountModel fromAccount, AccountModel toAccountEnt, BigInteger gPrice)
        {

            // Estimates transfer(to, amount) without sending; State 1 and BigValue hold the gas
            // units.
            var resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.EstimateTransfer);
            try
            {


                // Scales by the token's decimals: 2.5 at 6 decimals is 2,500,000.
                var amount = Web3.Convert.ToWei(toAccountEnt.Amount, contract.UnitDecimal);

                FunctionHelper.TransferFunction transferMessage = new FunctionHelper.TransferFunction
                {
                    FromAddress = fromAccount.Address,
                    To = toAccountEnt.Address,
                    TokenAmount = amount,
                    GasPrice=gPrice
                };


                var transferHandler = web3.Eth.GetContractTransactionHandler<FunctionHelper.TransferFunction>();
                var task = transferHandler.EstimateGasAsync(contract.Address, transferMessage);

                task.Wait();


                resultEnt.State = 1;
                resultEnt.BigValue = task.Result.Value;
                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {

                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }



        }






        //TransferFrom

        public static BigInteger estimateTransferFromContract(ChainModel chain, AccountModel fromAccount, ContractModel contractEntity, AccountModel toAccountEnt)
        {

            // There is no try here or in the overload it calls, so failures propagate to the
            // caller, typically as an AggregateException from Wait. The client has no account.
            var web3 = new Web3(chain.RpcUrl);

            var contractObj = web3.Eth.GetContract(contractEntity.ABI, contractEntity.Address);
            // The amount is scaled by UnitDecimal the same way as in transferContract.
            var amount = Web3.Convert.ToWei(toAccountEnt.Amount, contractEntity.UnitDecimal);



            BigInteger gp = Web3.Convert.ToWeiFromUnit(chain.GasPrice, CoreFunType.gWeiUnit);


            return estimateTransferFromContract(web3, contractObj, fromAccount, contractEntity, toAccountEnt, amount, gp);

        }

        public static BigInteger estimateTransferFromContract(Web3 web3, Contract contractObj, AccountModel fromAccount, ContractModel contractEntity, AccountModel toAccountEnt, BigInteger amount, BigInteger gPrice)
        {

            // Sender and caller are both fromAccount, so the estimate models an account moving its
            // own tokens through transferFrom.
            FunctionHelper.TransferFromFunction transferFromMessage = new FunctionHelper.TransferFromFunction
            {
                FromAddress = fromAccount.Address,
                Sender = fromAccount.Address,
                Recipient = toAccountEnt.Address,
                Amount = amount,
                GasPrice = gPrice
            };

            var transferFromHandler = web3.Eth.GetContractTransactionHandler<FunctionHelper.TransferFromFunction>();
            var task = transferFromHandler.EstimateGasAsync(contractEntity.Address, transferFromMessage);

            task.Wait();




            // Returns raw gas units without padding; callers add any margin themselves.
            return task.Result.Value;


        }




        public static ChainResultModel getNonceByAddress(string rpcUrl, string address)
        {
            // The nonce is the number of transactions the address has sent as of the latest block,
            // returned in IntValue.
            ChainResultModel resultEnt = new ChainResultModel();
            resultEnt.SetBidType(Enum.ChainAcquisitionType.AccountNonce);

            try
            {
                var web3 = new Web3(rpcUrl);
                // Trim tolerates surrounding whitespace; a null address throws inside the try and
                // is reported through ErrorMessage.
                var count = web3.Eth.Transactions.GetTransactionCount.SendRequestAsync(address.Trim(), BlockParameter.CreateLatest());
                // Waits at most two seconds; on timeout the request is not cancelled, only
                // abandoned.
                if (!count.Wait(2000))
                {
                    throw new TimeoutException();
                }

                resultEnt.State = 1;
                // The cast throws above 2,147,483,647, and the catch records that like any other
                // failure.
                resultEnt.IntValue = (int)count.Result.Value;
                return resultEnt;
            }
            catch (Exception ex)
            {
                resultEnt.ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    resultEnt.ErrorMessage = ex.InnerException.ToString();
                }

                return resultEnt;
            }
        }



        public static BigInteger getWei(decimal amount, int unitDecimal)
        {
            // A negative decimal count returns -1 instead of a wei value, so callers must check
            // for it.
            if (unitDecimal < 0)
            {

                return -1;
            }

            // Scales by 10^unitDecimal: 1.5 with 18 decimals gives 1,500,000,000,000,000,000.
            return Web3.Convert.ToWei(amount, unitDecimal);

        }
    }
}
