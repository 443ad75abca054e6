/*
 * Nethereum function messages for the ERC-20, batch-send and Uniswap V2 router calls. Each nested
 * class maps its properties onto a Solidity signature through [Function] and [Parameter]
 * attributes. The parameter order numbers, not the property order, set the ABI encoding, and the
 * function name plus Solidity types give the 4-byte selector. Inherited FunctionMessage members
 * such as AmountToSend, Gas and GasPrice carry the ETH value and fees. The fee-on-transfer swap
 * reuses the five parameters by inheritance, changes only the function name and declares no return
 * value.
 */
using System.Numerics;
using Nethereum.ABI.FunctionEncoding.Attributes;
using Nethereum.Contracts;

namespace Web3Tool.Web3Ext
{
    /// <summary>
    /// 合约函数消息(用于 GetContractTransactionHandler 估算 gas / 发送交易)
    /// </summary>
    public class FunctionHelper
    {
        /// <summary>
        /// ERC20 approve(address,uint256)
        /// </summary>
        [Function("approve", "bool")]
        public class ApproveFunction : FunctionMessage
        {
            [Parameter("address", "_spender", 1)]
            public string Spender { get; set; }

            /// <summary>
            /// TokenAmount is in the token's smallest unit: 1.5 tokens with 18 decimals is
            /// 1500000000000000000.
            /// </summary>
            [Parameter("uint256", "_value", 2)]
            public BigInteger TokenAmount { get; set; }
        }

        /// <summary>
        /// ERC20 transfer(address,uint256)
        /// </summary>
        [Function("transfer", "bool")]
        public class TransferFunction : FunctionMessage
        {
            [Parameter("address", "_to", 1)]
            public string To { get; set; }

            [Parameter("uint256", "_value", 2)]
            public BigInteger TokenAmount { get; set; }
        }

        /// <summary>
        /// ERC20 transferFrom(address,address,uint256)
        /// </summary>
        [Function("transferFrom", "bool")]
        public class TransferFromFunction : FunctionMessage
        {
            /// <summary>
            /// Sender is the owner whose tokens move. The transaction's sender must hold an
            /// allowance from that owner covering Amount.
            /// </summary>
            [Parameter("address", "_from", 1)]
            public string Sender { get; set; }

            [Parameter("address", "_to", 2)]
            public string Recipient { get; set; }

            [Parameter("uint256", "_value", 3)]
            public BigInteger Amount { get; set; }
        }

        /// <summary>
        /// 批量转账合约 sendEth(address[],uint256[]) payable
        /// </summary>
        [Function("sendEth")]
        public class SendEthFunction : FunctionMessage
        {
            /// <summary>
            /// Declared without a return type, so Nethereum decodes no output for this call.
            /// </summary>
            [Parameter("address[]", "_to", 1)]
            public string[] To { get; set; }

            [Parameter("uint256[]", "_value", 2)]
            public BigInteger[] Values { get; set; }
        }

        /// <summary>
        /// 批量转账合约 sendErc20(address,address[],uint256[]) payable
        /// </summary>
        [Function("sendErc20")]
        public class SendErc20Function : FunctionMessage
        {
            [Parameter("address", "_tokenAddress", 1)]
            public string TokenAddress { get; set; }

            [Parameter("address[]", "_to", 2)]
            public string[] To { get; set; }

            [Parameter("uint256[]", "_value", 3)]
            public BigInteger[] Values { get; set; }
        }

        /// <summary>
        /// UniswapV2Router02 swapExactETHForTokens(uint256,address[],address,uint256) payable
        /// </summary>
        [Function("swapExactETHForTokens", "uint256[]")]
        public class SwapExactETHForTokens : FunctionMessage
        {
            /// <summary>
            /// AmountOutMin is the lowest acceptable output in token units. The ETH being swapped
            /// is not a parameter; it travels as the message's AmountToSend.
            /// </summary>
            [Parameter("uint256", "amountOutMin", 1)]
            public BigInteger AmountOutMin { get; set; }

            /// <summary>
            /// Path lists token addresses from input to output, for example wrapped ETH then the
            /// token for a direct pool. Each adjacent pair must have a pool on the router's
            /// factory.
            /// </summary>
            [Parameter("address[]", "path", 2)]
            public string[] Path { get; set; }

            [Parameter("address", "to", 3)]
            public string To { get; set; }

            /// <summary>
            /// Deadline is a Unix time in seconds; the router reverts once the block timestamp
            /// passes it.
            /// </summary>
            [Parameter("uint256", "deadline", 4)]
            public BigInteger Deadline { get; set; }
        }

        /// <summary>
        /// UniswapV2Router02 swapExactTokensForTokens(uint256,uint256,address[],address,uint256)
        /// </summary>
        [Function("swapExactTokensForTokens", "uint256[]")]
        public class SwapExactTokensForTokens : FunctionMessage
        {
            /// <summary>
            /// The router pulls AmountIn from the sender with transferFrom, so it needs an approve
            /// allowance first.
            /// </summary>
            [Parameter("uint256", "amountIn", 1)]
            public BigInteger AmountIn { get; set; }

            [Parameter("uint256", "amountOutMin", 2)]
            public BigInteger AmountOutMin { get; set; }

            [Parameter("address[]", "path", 3)]
            public string[] Path { get; set; }

            [Parameter("address", "to", 4)]
            public string To { get; set; }

            [Parameter("uint256", "deadline", 5)]
            public BigInteger Deadline { get; set; }
        }

        /// <summary>
        /// UniswapV2Router02 swapExactTokensForTokensSupportingFeeOnTransferTokens(uint256,uint256,address[],address,uint256)
        /// </summary>
        [Function("swapExactTokensForTokensSupportingFeeOnTransferTokens")]
        public class SwapExactTokensForTokensSupportingFeeOnTransferTokens : SwapExactTokensForTokens
        {
        }
    }
}
