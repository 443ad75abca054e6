// SPDX-License-Identifier: MIT
// Stand-in for the multi-send contract that Web3Tool calls at CoreFunUtils.GetMultiSendAddress(chainId).
// Its source was never part of the product; this is written from its callers
// (EthWeb3Fun.getPackCount / sendEth / sendErc20 / sendEthBatchToSingle and BatchTransferByContractThread).
// Its runtime code is placed at the address with evm_setAccountCode, so it has no constructor and no
// initialised storage: everything it needs is a constant.
pragma solidity ^0.8.0;

contract MultiSend {
    // How many recipients the tool puts into one transaction (EthWeb3Fun.getPackCount).
    uint256 private constant PACK_COUNT = 100;

    event EthSent(address indexed from, uint256 recipients, uint256 total, uint256 kept);
    event Erc20Sent(address indexed from, address indexed token, uint256 recipients, uint256 total);

    function packCount() external pure returns (uint256) {
        return PACK_COUNT;
    }

    // Pays values[i] to to[i] out of msg.value. The tool sends the sum plus a fee
    // (0.7 x gas limit x gas price); what is left over stays in the contract, as the
    // caller's fee arithmetic (batch-to-single "collect all") expects.
    function sendEth(address[] calldata to, uint256[] calldata values) external payable {
        require(to.length == values.length, "MultiSend: length mismatch");
        uint256 total = 0;
        for (uint256 i = 0; i < to.length; i++) {
            total += values[i];
        }
        require(msg.value >= total, "MultiSend: value below total");
        for (uint256 i = 0; i < to.length; i++) {
            (bool ok, ) = payable(to[i]).call{value: values[i]}("");
            require(ok, "MultiSend: payment failed");
        }
        emit EthSent(msg.sender, to.length, total, msg.value - total);
    }

    // Moves values[i] of token from the sender to to[i]; the sender approved this contract first.
    // Payable because the tool sends a fee with it; the fee stays in the contract.
    function sendErc20(address token, address[] calldata to, uint256[] calldata values) external payable {
        require(to.length == values.length, "MultiSend: length mismatch");
        uint256 total = 0;
        for (uint256 i = 0; i < to.length; i++) {
            // transferFrom(address,address,uint256); tolerates tokens that return nothing.
            (bool ok, bytes memory ret) = token.call(abi.encodeWithSelector(0x23b872dd, msg.sender, to[i], values[i]));
            require(ok && (ret.length == 0 || abi.decode(ret, (bool))), "MultiSend: transferFrom failed");
            total += values[i];
        }
        emit Erc20Sent(msg.sender, token, to.length, total);
    }
}
