#!/usr/bin/env node
// Stand-in for the EVM chain (BNB Smart Chain, chain id 56) that Web3Tool talks to over JSON-RPC.
// The real chain can't be reached from these machines, so this starts a local ganache node
// (npm "ganache") and lays out on it what the program expects to find on chain 56:
//   - WETH9 from @uniswap/v2-periphery's build, as WBNB, at CoreFunUtils.ChainTokenAddress(56)
//   - the multi-send contract (MultiSend.sol, written from its callers) at CoreFunUtils.GetMultiSendAddress(56)
//   - UniswapV2Factory (@uniswap/v2-core) and UniswapV2Router02(factory, WBNB) (@uniswap/v2-periphery)
//   - two ERC20 test tokens (TestToken.sol): "Token A"/TKA and "Token B"/TKB, 18 decimals, minted to account 0
// It writes the addresses and the funded accounts' keys to deployed.json (git-ignored) and prints them,
// then keeps serving in the foreground until killed. The port is opened only once everything is in
// place, so "answers eth_chainId" means "ready".
//
// Usage: node start.js        env: CHAIN_PORT (default 8545), CHAIN_HOST (default 127.0.0.1)
// Pools: node addpool.js TOKEN [tokenAmount] [bnbAmount]  or  node addpool.js TOKEN_A TOKEN_B [amountA] [amountB]

"use strict";

const t0 = Date.now();
const fs = require("fs");
const path = require("path");
const ganache = require("ganache");
const solc = require("solc");

const HOST = process.env.CHAIN_HOST || "127.0.0.1";
const PORT = parseInt(process.env.CHAIN_PORT || "8545", 10);
const CHAIN_ID = 56;
const MNEMONIC = "myth like bonus scare over problem client lizard pioneer submit female collect";
const ACCOUNTS = 10;
const BALANCE_ETH = 1000;
// Addresses from src/FunClass/CoreFunUtils.cs, chain 56.
const WBNB_ADDRESS = "0xbb4CdB9CBd36B01bD1cBaEBF2De08d9173bc095c"; // ChainTokenAddress(56)
const MULTISEND_ADDRESS = "0xf84DA3f3f7F91384e2CedD425363e71972B62d9C"; // GetMultiSendAddress(56)
const TOKEN_SUPPLY = 10n ** 9n * 10n ** 18n; // 1,000,000,000 tokens of 18 decimals
const OUT_FILE = path.join(__dirname, "deployed.json");

const WETH9 = require("@uniswap/v2-periphery/build/WETH9.json");
const FACTORY = require("@uniswap/v2-core/build/UniswapV2Factory.json");
const PAIR = require("@uniswap/v2-core/build/UniswapV2Pair.json");
const ROUTER = require("@uniswap/v2-periphery/build/UniswapV2Router02.json");

function log(msg) {
  console.log(`[chain ${((Date.now() - t0) / 1000).toFixed(1)}s] ${msg}`);
}

function compileOwn() {
  const files = ["MultiSend.sol", "TestToken.sol"];
  const sources = {};
  for (const f of files) sources[f] = { content: fs.readFileSync(path.join(__dirname, f), "utf8") };
  const input = {
    language: "Solidity",
    sources,
    settings: {
      optimizer: { enabled: true, runs: 200 },
      evmVersion: "london", // no PUSH0 etc.: matches the node's hardfork below
      outputSelection: { "*": { "*": ["abi", "evm.bytecode.object", "evm.deployedBytecode.object"] } },
    },
  };
  const out = JSON.parse(solc.compile(JSON.stringify(input)));
  const errors = (out.errors || []).filter((e) => e.severity === "error");
  if (errors.length) throw new Error("solc: " + errors.map((e) => e.formattedMessage).join("\n"));
  return {
    MultiSend: out.contracts["MultiSend.sol"].MultiSend,
    TestToken: out.contracts["TestToken.sol"].TestToken,
  };
}

const hex = (n) => "0x" + BigInt(n).toString(16);
const pad32 = (h) => h.replace(/^0x/, "").padStart(64, "0");
const encAddress = (a) => pad32(a.toLowerCase());
const encUint = (n) => pad32(BigInt(n).toString(16));
// A Solidity short string (< 32 bytes) as it sits in its storage slot: bytes left-aligned, length*2 in the last byte.
function shortStringSlot(s) {
  const b = Buffer.from(s, "utf8");
  if (b.length > 31) throw new Error("string too long for a short-string slot");
  const word = Buffer.alloc(32);
  b.copy(word);
  word[31] = b.length * 2;
  return "0x" + word.toString("hex");
}
// ABI encoding of (string,string,uint256) for the TestToken constructor.
function encStringArg(s) {
  const b = Buffer.from(s, "utf8");
  const data = b.toString("hex").padEnd(Math.ceil(b.length / 32) * 64, "0");
  return encUint(b.length) + data;
}
function encTokenCtor(name, symbol, supply) {
  const n = encStringArg(name);
  const headLen = 3 * 32;
  const offName = headLen;
  const offSymbol = headLen + n.length / 2;
  return encUint(offName) + encUint(offSymbol) + encUint(supply) + n + encStringArg(symbol);
}

async function main() {
  log("compiling MultiSend.sol and TestToken.sol with solc " + solc.version());
  const own = compileOwn();

  const server = ganache.server({
    chain: {
      chainId: CHAIN_ID,
      networkId: CHAIN_ID,
      // london: Nethereum's legacy (gasPrice) transactions are accepted as long as gasPrice >= the
      // block base fee, which starts at 1 gwei and only falls on this mostly idle chain; EIP-1559
      // calls (eth_feeHistory, eth_maxPriorityFeePerGas) work too.
      hardfork: "london",
      allowUnlimitedContractSize: true,
    },
    wallet: { mnemonic: MNEMONIC, totalAccounts: ACCOUNTS, defaultBalance: BALANCE_ETH },
    miner: { blockTime: 0, instamine: "eager", blockGasLimit: hex(60_000_000), defaultTransactionGasLimit: hex(12_000_000) },
    logging: { quiet: true },
  });
  const provider = server.provider;
  const rpc = (method, params = []) => provider.request({ method, params });

  const initial = provider.getInitialAccounts();
  const accounts = Object.keys(initial).map((address) => ({
    address: address.toLowerCase(),
    privateKey: initial[address].secretKey,
  }));
  const deployer = accounts[0].address;

  async function send(tx) {
    const hash = await rpc("eth_sendTransaction", [{ from: deployer, gas: hex(12_000_000), ...tx }]);
    const receipt = await rpc("eth_getTransactionReceipt", [hash]);
    if (!receipt || receipt.status !== "0x1") throw new Error("transaction failed: " + JSON.stringify({ tx, receipt }));
    return receipt;
  }
  async function deploy(name, bytecode, ctorArgs = "") {
    const r = await send({ data: "0x" + bytecode.replace(/^0x/, "") + ctorArgs });
    log(`deployed ${name} at ${r.contractAddress}`);
    return r.contractAddress;
  }
  const call = (to, data) => rpc("eth_call", [{ to, data }, "latest"]);

  // WETH9 as WBNB: runtime code at the fixed address; its name/symbol/decimals are storage set by
  // its constructor (slots 0, 1, 2), so they are written directly.
  await rpc("evm_setAccountCode", [WBNB_ADDRESS, "0x" + WETH9.evm.deployedBytecode.object]);
  await rpc("evm_setAccountStorageAt", [WBNB_ADDRESS, "0x" + encUint(0), shortStringSlot("Wrapped BNB")]);
  await rpc("evm_setAccountStorageAt", [WBNB_ADDRESS, "0x" + encUint(1), shortStringSlot("WBNB")]);
  await rpc("evm_setAccountStorageAt", [WBNB_ADDRESS, "0x" + encUint(2), "0x" + encUint(18)]);
  log(`placed WETH9 (as WBNB) at ${WBNB_ADDRESS}`);

  await rpc("evm_setAccountCode", [MULTISEND_ADDRESS, "0x" + own.MultiSend.evm.deployedBytecode.object]);
  log(`placed MultiSend at ${MULTISEND_ADDRESS}`);

  // Uniswap V2. UniswapV2Library.pairFor has the pair's init code hash compiled in; it must be
  // keccak256 of the UniswapV2Pair creation code that the factory deploys with CREATE2.
  const pairHash = (await rpc("web3_sha3", ["0x" + PAIR.evm.bytecode.object])).slice(2);
  let routerCode = ROUTER.evm.bytecode.object;
  if (!routerCode.includes(pairHash)) {
    const known = ["96e8ac42782006f8894161745b24916fe9339b629bc3e7ca895b7c575c1d299f", "96e8ac4277198ff8b6f785478aa9a39f403cb768dd02cbee326c3e7da348845f"];
    const found = known.find((h) => routerCode.includes(h));
    if (!found) throw new Error("router bytecode: init code hash not found, cannot patch");
    routerCode = routerCode.split(found).join(pairHash);
    log(`patched the router's pair init code hash ${found} -> ${pairHash}`);
  } else {
    log(`router's pair init code hash matches the pair bytecode (${pairHash})`);
  }
  if (!FACTORY.evm.bytecode.object.includes(PAIR.evm.bytecode.object)) {
    throw new Error("factory does not embed the same UniswapV2Pair bytecode");
  }
  const factory = await deploy("UniswapV2Factory", FACTORY.evm.bytecode.object, encAddress(deployer));
  const router = await deploy("UniswapV2Router02", routerCode, encAddress(factory) + encAddress(WBNB_ADDRESS));

  const tokenA = await deploy("Token A (TKA)", own.TestToken.evm.bytecode.object, encTokenCtor("Token A", "TKA", TOKEN_SUPPLY));
  const tokenB = await deploy("Token B (TKB)", own.TestToken.evm.bytecode.object, encTokenCtor("Token B", "TKB", TOKEN_SUPPLY));

  // Self-checks of what the program reads.
  const word = (r) => "0x" + r.slice(2).padStart(64, "0").slice(-40);
  if (word(await call(router, "0xc45a0155")).toLowerCase() !== factory.toLowerCase()) throw new Error("router.factory() mismatch");
  if (word(await call(router, "0xad5c4648")).toLowerCase() !== WBNB_ADDRESS.toLowerCase()) throw new Error("router.WETH() mismatch");
  if (BigInt(await call(MULTISEND_ADDRESS, "0x61bd6725")) !== 100n) throw new Error("packCount() mismatch");
  if (BigInt(await call(WBNB_ADDRESS, "0x313ce567")) !== 18n) throw new Error("WBNB decimals() mismatch");

  const deployed = {
    rpcUrl: `http://${HOST}:${PORT}`,
    chainId: CHAIN_ID,
    networkId: CHAIN_ID,
    mnemonic: MNEMONIC,
    contracts: {
      wbnb: WBNB_ADDRESS,
      multisend: MULTISEND_ADDRESS,
      factory,
      router,
      pairInitCodeHash: "0x" + pairHash,
      tokenA,
      tokenB,
    },
    tokens: [
      { address: tokenA, name: "Token A", symbol: "TKA", decimals: 18, totalSupply: TOKEN_SUPPLY.toString(), owner: deployer },
      { address: tokenB, name: "Token B", symbol: "TKB", decimals: 18, totalSupply: TOKEN_SUPPLY.toString(), owner: deployer },
      { address: WBNB_ADDRESS, name: "Wrapped BNB", symbol: "WBNB", decimals: 18, totalSupply: "0", owner: null },
    ],
    accounts: accounts.map((a) => ({ ...a, balanceEth: BALANCE_ETH })),
    abi: {
      multisend: own.MultiSend.abi,
      erc20: own.TestToken.abi,
      wbnb: WETH9.abi,
      factory: FACTORY.abi,
      router: ROUTER.abi,
      pair: PAIR.abi,
    },
  };

  // Written beside, then renamed in the same tick as the port opens: whoever gets an answer from
  // the port finds the file complete, and a start that can't have the port leaves the file alone.
  const tmpFile = OUT_FILE + ".tmp";
  fs.writeFileSync(tmpFile, JSON.stringify(deployed, null, 2) + "\n");
  try {
    await server.listen(PORT, HOST);
  } catch (e) {
    fs.rmSync(tmpFile, { force: true });
    throw new Error(`cannot listen on ${HOST}:${PORT}: ${e.message}`);
  }
  fs.renameSync(tmpFile, OUT_FILE);

  const summary = { ...deployed };
  delete summary.abi;
  console.log(JSON.stringify(summary, null, 2));
  log(`ready: ${deployed.rpcUrl} chain id ${CHAIN_ID}; wrote ${OUT_FILE}`);

  const stop = async (sig) => {
    log(`${sig}: stopping`);
    try {
      await server.close();
    } finally {
      process.exit(0);
    }
  };
  process.on("SIGINT", () => stop("SIGINT"));
  process.on("SIGTERM", () => stop("SIGTERM"));
}

main().catch((e) => {
  console.error("[chain] failed:", e && e.stack ? e.stack : e);
  process.exit(1);
});
