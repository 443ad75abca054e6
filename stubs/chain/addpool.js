#!/usr/bin/env node
// Part of the stand-in chain (stubs/chain, which replaces the BNB Smart Chain that Web3Tool talks to):
// creates a Uniswap V2 pool with liquidity on the running local node, when a run wants one.
// The LP window waits for a pool that doesn't exist yet, so start.js creates none.
//
// Usage:
//   node addpool.js TOKEN [tokenAmount] [bnbAmount]            TOKEN/WBNB via router.addLiquidityETH
//   node addpool.js TOKEN_A TOKEN_B [amountA] [amountB]         TOKEN_A/TOKEN_B via router.addLiquidity
// TOKEN may be an address or one of the names tokenA, tokenB, wbnb from deployed.json.
// Amounts are in whole tokens / BNB (decimals allowed); defaults 1000000 tokens and 100 BNB (or 1000000 of each).
// Sent from account 0 (unlocked in ganache) with eth_sendTransaction. RPC: env CHAIN_RPC, else deployed.json's rpcUrl.
// Prints the pair address, its reserves and a router.getAmountsOut quote, as JSON on the last line.

"use strict";

const fs = require("fs");
const path = require("path");

const deployed = JSON.parse(fs.readFileSync(path.join(__dirname, "deployed.json"), "utf8"));
const RPC = process.env.CHAIN_RPC || deployed.rpcUrl;
const FROM = deployed.accounts[0].address;
const { router, factory, wbnb } = deployed.contracts;
const MAX_UINT = (1n << 256n) - 1n;

let rpcId = 0;
async function rpc(method, params = []) {
  const res = await fetch(RPC, {
    method: "POST",
    headers: { "content-type": "application/json" },
    body: JSON.stringify({ jsonrpc: "2.0", id: ++rpcId, method, params }),
  });
  const j = await res.json();
  if (j.error) throw new Error(`${method}: ${j.error.message}`);
  return j.result;
}

const selCache = {};
async function sel(signature) {
  if (!selCache[signature]) {
    selCache[signature] = (await rpc("web3_sha3", ["0x" + Buffer.from(signature).toString("hex")])).slice(0, 10);
  }
  return selCache[signature];
}
const pad32 = (h) => h.replace(/^0x/, "").padStart(64, "0");
const encAddress = (a) => pad32(a.toLowerCase());
const encUint = (n) => pad32(BigInt(n).toString(16));
const encAddressArray = (arr) => encUint(arr.length) + arr.map(encAddress).join("");
const words = (data) => (data.replace(/^0x/, "").match(/.{64}/g) || []).map((w) => BigInt("0x" + w));

async function call(to, signature, args = "") {
  return rpc("eth_call", [{ to, data: (await sel(signature)) + args }, "latest"]);
}
async function send(to, signature, args = "", value = 0n) {
  const hash = await rpc("eth_sendTransaction", [
    { from: FROM, to, data: (await sel(signature)) + args, value: "0x" + value.toString(16), gas: "0x" + (6_000_000).toString(16) },
  ]);
  let receipt = null;
  for (let i = 0; i < 100 && !receipt; i++) {
    receipt = await rpc("eth_getTransactionReceipt", [hash]);
    if (!receipt) await new Promise((r) => setTimeout(r, 100));
  }
  if (!receipt || receipt.status !== "0x1") throw new Error(`${signature} failed (tx ${hash})`);
  return receipt;
}

function resolve(arg) {
  if (/^0x[0-9a-fA-F]{40}$/.test(arg)) return arg;
  const named = deployed.contracts[arg];
  if (named && /^0x[0-9a-fA-F]{40}$/.test(named)) return named;
  throw new Error(`not an address nor a name in deployed.json: ${arg}`);
}
function toUnits(amount, decimals) {
  const [i, f = ""] = String(amount).split(".");
  if (!/^\d+$/.test(i) || !/^\d*$/.test(f) || f.length > decimals) throw new Error(`bad amount: ${amount}`);
  return BigInt(i) * 10n ** BigInt(decimals) + BigInt((f + "0".repeat(decimals)).slice(0, decimals) || "0");
}
async function decimalsOf(token) {
  return Number(BigInt(await call(token, "decimals()")));
}

async function main() {
  const args = process.argv.slice(2);
  const tokenArgs = args.filter((a) => !/^[\d.]+$/.test(a));
  const amountArgs = args.filter((a) => /^[\d.]+$/.test(a));
  if (tokenArgs.length < 1 || tokenArgs.length > 2) {
    console.error("usage: node addpool.js TOKEN [tokenAmount] [bnbAmount] | node addpool.js TOKEN_A TOKEN_B [amountA] [amountB]");
    process.exit(2);
  }
  const tokenA = resolve(tokenArgs[0]);
  const tokenB = tokenArgs[1] ? resolve(tokenArgs[1]) : null;
  const deadline = BigInt(Math.floor(Date.now() / 1000) + 3600);
  const decA = await decimalsOf(tokenA);
  const amountA = toUnits(amountArgs[0] || "1000000", decA);

  await send(tokenA, "approve(address,uint256)", encAddress(router) + encUint(MAX_UINT));
  let other, amountB;
  if (!tokenB || tokenB.toLowerCase() === wbnb.toLowerCase()) {
    other = wbnb;
    amountB = toUnits(amountArgs[1] || "100", 18);
    await send(
      router,
      "addLiquidityETH(address,uint256,uint256,uint256,address,uint256)",
      encAddress(tokenA) + encUint(amountA) + encUint(0) + encUint(0) + encAddress(FROM) + encUint(deadline),
      amountB,
    );
  } else {
    other = tokenB;
    amountB = toUnits(amountArgs[1] || "1000000", await decimalsOf(tokenB));
    await send(tokenB, "approve(address,uint256)", encAddress(router) + encUint(MAX_UINT));
    await send(
      router,
      "addLiquidity(address,address,uint256,uint256,uint256,uint256,address,uint256)",
      encAddress(tokenA) + encAddress(tokenB) + encUint(amountA) + encUint(amountB) + encUint(0) + encUint(0) + encAddress(FROM) + encUint(deadline),
    );
  }

  const pair = "0x" + pad32(await call(factory, "getPair(address,address)", encAddress(tokenA) + encAddress(other))).slice(-40);
  const [r0, r1] = words(await call(pair, "getReserves()"));
  const token0 = "0x" + pad32(await call(pair, "token0()")).slice(-40);
  const lp = words(await call(pair, "balanceOf(address)", encAddress(FROM)))[0];
  // Quote: what 1 TOKEN_A buys of the other side through the router.
  const oneA = 10n ** BigInt(decA);
  const quote = words(await call(router, "getAmountsOut(uint256,address[])", encUint(oneA) + encUint(64) + encAddressArray([tokenA, other])));
  const result = {
    pair,
    token0,
    tokenA,
    tokenB: other,
    reserve0: r0.toString(),
    reserve1: r1.toString(),
    lpBalanceOfAccount0: lp.toString(),
    getAmountsOut: { amountIn: oneA.toString(), path: [tokenA, other], amounts: quote.slice(2).map(String) },
  };
  console.log(`pool ${tokenA}/${other} at ${pair}`);
  console.log(JSON.stringify(result));
}

main().catch((e) => {
  console.error("[addpool] failed:", e.message);
  process.exit(1);
});
