#!/usr/bin/env node
// Stand-in for GoPlus Security's token security API (CoreFunType.GoPlusLabV1Url, https://api.gopluslabs.io/api/v1/),
// which these machines can't reach. It answers
//   GET /api/v1/token_security/{chainId}?contract_addresses=ADDR[,ADDR...]
// in GoPlus's shape {"code":1,"message":"OK","result":{"<address lower-case>":{...string values...}}},
// every figure read at request time from the token on the local chain (stubs/chain) over JSON-RPC:
// no canned answers. An address without code gets no entry (so `result` is {} for it), and so does
// every address when {chainId} is not the local chain's id.
//
// Fields, all strings as GoPlus gives them (percentages as fractions, 1 = 100%):
//   is_contract, token_name, token_symbol, decimals, total_supply (in whole tokens),
//   owner_address, owner_balance, owner_percent           (when the token has owner())
//   creator_address, creator_balance, creator_percent     (from the transaction that created it)
//   holder_count                                          (addresses holding a balance, from its Transfer logs)
//   is_in_dex, lp_total_supply                            (when stubs/chain/deployed.json names a factory: its pairs
//                                                          holding the token; LP supply of the WBNB pair, else the first)
//
// Usage: node server.js     env: GOPLUS_PORT (default 8547), GOPLUS_HOST (default 127.0.0.1),
//                                CHAIN_RPC (default http://127.0.0.1:8545), CHAIN_DEPLOYED (default ../chain/deployed.json)
// Point the program at it with the base URL http://127.0.0.1:8547/api/v1/ .
// No dependencies: node's http module and global fetch (node >= 18).

"use strict";

const http = require("http");
const fs = require("fs");
const path = require("path");

const HOST = process.env.GOPLUS_HOST || "127.0.0.1";
const PORT = parseInt(process.env.GOPLUS_PORT || "8547", 10);
const CHAIN_RPC = process.env.CHAIN_RPC || "http://127.0.0.1:8545";
const DEPLOYED = process.env.CHAIN_DEPLOYED || path.join(__dirname, "..", "chain", "deployed.json");
const MAX_BLOCKS_SCANNED = 20000; // for the creator lookup
const MAX_HOLDERS_CHECKED = 5000;
const MAX_PAIRS_CHECKED = 1000;

const SEL = {
  name: "0x06fdde03",
  symbol: "0x95d89b41",
  decimals: "0x313ce567",
  totalSupply: "0x18160ddd",
  balanceOf: "0x70a08231",
  owner: "0x8da5cb5b",
  allPairsLength: "0x574f2ba3",
  allPairs: "0x1e3dd18b",
  token0: "0x0dfe1681",
  token1: "0xd21220a7",
};
const TRANSFER_TOPIC = "0xddf252ad1be2c89b69c2b068fc378daa952ba7f163c4a11628f55a4df523b3ef";
const ZERO = "0x0000000000000000000000000000000000000000";

let rpcId = 0;
async function rpc(method, params = []) {
  const res = await fetch(CHAIN_RPC, {
    method: "POST",
    headers: { "content-type": "application/json" },
    body: JSON.stringify({ jsonrpc: "2.0", id: ++rpcId, method, params }),
    signal: AbortSignal.timeout(10000),
  });
  const j = await res.json();
  if (j.error) {
    const e = new Error(`${method}: ${j.error.message}`);
    e.rpcError = true;
    throw e;
  }
  return j.result;
}
// eth_call that yields null when the call reverts or returns nothing (function missing).
async function tryCall(to, data) {
  try {
    const r = await rpc("eth_call", [{ to, data }, "latest"]);
    return r && r !== "0x" ? r : null;
  } catch (e) {
    if (e.rpcError) return null;
    throw e;
  }
}

const pad32 = (h) => h.replace(/^0x/, "").toLowerCase().padStart(64, "0");
const wordAt = (data, i) => data.replace(/^0x/, "").slice(i * 64, (i + 1) * 64);
const asUint = (data) => (data ? BigInt("0x" + (wordAt(data, 0) || "0")) : null);
const asAddress = (data) => (data ? "0x" + wordAt(data, 0).slice(24) : null);
function asString(data) {
  if (!data) return null;
  const hex = data.replace(/^0x/, "");
  try {
    if (hex.length >= 128) {
      const off = Number(BigInt("0x" + hex.slice(0, 64)));
      const len = Number(BigInt("0x" + hex.slice(off * 2, off * 2 + 64)));
      if (off * 2 + 64 + len * 2 <= hex.length) {
        return Buffer.from(hex.slice(off * 2 + 64, off * 2 + 64 + len * 2), "hex").toString("utf8");
      }
    }
  } catch (_) {
    /* fall through to bytes32 */
  }
  // Old tokens (e.g. MKR) return bytes32.
  return Buffer.from(hex.slice(0, 64), "hex").toString("utf8").replace(/\0+$/, "");
}
// base units -> whole tokens as a plain decimal string, no trailing zeros
function units(v, decimals) {
  const d = BigInt(decimals);
  const base = 10n ** d;
  const i = v / base;
  let f = (v % base).toString().padStart(Number(d), "0").replace(/0+$/, "");
  return f ? `${i}.${f}` : `${i}`;
}
// part/whole as a fraction string with 6 decimals (GoPlus: "0.050000" is 5%)
function fraction(part, whole) {
  if (!whole || whole === 0n) return "0.000000";
  const scaled = (part * 1000000n) / whole;
  return `${scaled / 1000000n}.${(scaled % 1000000n).toString().padStart(6, "0")}`;
}

const creatorCache = new Map(); // address -> creator (a contract's creator never changes)
async function findCreator(address) {
  if (creatorCache.has(address)) return creatorCache.get(address);
  const latest = Number(BigInt(await rpc("eth_blockNumber")));
  const lowest = Math.max(0, latest - MAX_BLOCKS_SCANNED);
  for (let n = latest; n >= lowest; n--) {
    const block = await rpc("eth_getBlockByNumber", ["0x" + n.toString(16), true]);
    for (const tx of (block && block.transactions) || []) {
      if (tx.to) continue;
      const receipt = await rpc("eth_getTransactionReceipt", [tx.hash]);
      if (receipt && receipt.contractAddress && receipt.contractAddress.toLowerCase() === address) {
        creatorCache.set(address, tx.from.toLowerCase());
        return tx.from.toLowerCase();
      }
    }
  }
  return null; // placed code (evm_setAccountCode) or created by another contract
}

async function holderCount(address) {
  const logs = await rpc("eth_getLogs", [{ address, fromBlock: "0x0", toBlock: "latest", topics: [TRANSFER_TOPIC] }]);
  const seen = new Set();
  for (const l of logs) if (l.topics.length >= 3) seen.add("0x" + l.topics[2].slice(26));
  seen.delete(ZERO);
  if (seen.size > MAX_HOLDERS_CHECKED) return null;
  let count = 0;
  for (const h of seen) {
    const b = asUint(await tryCall(address, SEL.balanceOf + pad32(h)));
    if (b && b > 0n) count++;
  }
  return count;
}

function readDeployed() {
  try {
    return JSON.parse(fs.readFileSync(DEPLOYED, "utf8"));
  } catch (_) {
    return null;
  }
}

async function tokenSecurity(address) {
  const code = await rpc("eth_getCode", [address, "latest"]);
  if (!code || code === "0x") return null;
  const r = { is_contract: "1" };

  const [nameRaw, symbolRaw, decRaw, supplyRaw, ownerRaw] = await Promise.all([
    tryCall(address, SEL.name),
    tryCall(address, SEL.symbol),
    tryCall(address, SEL.decimals),
    tryCall(address, SEL.totalSupply),
    tryCall(address, SEL.owner),
  ]);
  const decimals = decRaw !== null ? Number(asUint(decRaw)) : null;
  const supply = asUint(supplyRaw);
  if (nameRaw !== null) r.token_name = asString(nameRaw);
  if (symbolRaw !== null) r.token_symbol = asString(symbolRaw);
  if (decimals !== null) r.decimals = String(decimals);
  if (supply !== null) r.total_supply = decimals !== null ? units(supply, decimals) : supply.toString();

  const balanceOf = async (who) => asUint(await tryCall(address, SEL.balanceOf + pad32(who)));
  const holderFigures = async (prefix, who) => {
    r[`${prefix}_address`] = who;
    const b = await balanceOf(who);
    if (b !== null) {
      r[`${prefix}_balance`] = decimals !== null ? units(b, decimals) : b.toString();
      if (supply !== null) r[`${prefix}_percent`] = fraction(b, supply);
    }
  };

  if (ownerRaw !== null) await holderFigures("owner", asAddress(ownerRaw));
  const creator = await findCreator(address);
  if (creator) await holderFigures("creator", creator);

  if (supplyRaw !== null) {
    const n = await holderCount(address);
    if (n !== null) r.holder_count = String(n);
  }

  const deployed = readDeployed();
  const factory = deployed && deployed.contracts && deployed.contracts.factory;
  const wbnb = deployed && deployed.contracts && (deployed.contracts.wbnb || "").toLowerCase();
  if (factory && (await rpc("eth_getCode", [factory, "latest"])) !== "0x") {
    // Every pair of the factory that holds this token; the one with WBNB first, as the main pool.
    const pairs = [];
    const n = Number(asUint(await tryCall(factory, SEL.allPairsLength)) || 0n);
    for (let i = 0; i < Math.min(n, MAX_PAIRS_CHECKED); i++) {
      const pair = asAddress(await tryCall(factory, SEL.allPairs + pad32(i.toString(16))));
      if (!pair) continue;
      const t0 = asAddress(await tryCall(pair, SEL.token0));
      const t1 = asAddress(await tryCall(pair, SEL.token1));
      if (t0 === address || t1 === address) pairs.push({ pair, other: t0 === address ? t1 : t0 });
    }
    pairs.sort((a, b) => (b.other === wbnb) - (a.other === wbnb));
    r.is_in_dex = pairs.length ? "1" : "0";
    if (pairs.length) {
      const lpSupply = asUint(await tryCall(pairs[0].pair, SEL.totalSupply));
      if (lpSupply !== null) r.lp_total_supply = units(lpSupply, 18);
    }
  }
  return r;
}

function reply(res, status, body) {
  const text = JSON.stringify(body);
  res.writeHead(status, { "content-type": "application/json; charset=utf-8", "content-length": Buffer.byteLength(text) });
  res.end(text);
}

const server = http.createServer(async (req, res) => {
  const url = new URL(req.url, `http://${req.headers.host || HOST}`);
  const m = url.pathname.match(/^\/api\/v1\/token_security\/([^/]+)\/?$/);
  if (req.method !== "GET") return reply(res, 405, { code: 0, message: "method not allowed", result: null });
  if (url.pathname === "/" || url.pathname === "/health") return reply(res, 200, { code: 1, message: "OK", result: { chain_rpc: CHAIN_RPC } });
  if (!m) return reply(res, 404, { code: 0, message: "not found", result: null });

  const chainId = m[1];
  const addresses = (url.searchParams.get("contract_addresses") || "")
    .split(",")
    .map((a) => a.trim().toLowerCase())
    .filter(Boolean);
  if (!addresses.length) return reply(res, 200, { code: 0, message: "contract_addresses is required", result: null });
  try {
    const result = {};
    const localChainId = BigInt(await rpc("eth_chainId")).toString();
    if (chainId === localChainId) {
      for (const a of addresses) {
        if (!/^0x[0-9a-f]{40}$/.test(a)) continue;
        const r = await tokenSecurity(a);
        if (r) result[a] = r;
      }
    }
    console.log(`[goplus] ${chainId} ${addresses.join(",")} -> ${Object.keys(result).length} entr${Object.keys(result).length === 1 ? "y" : "ies"}`);
    reply(res, 200, { code: 1, message: "OK", result });
  } catch (e) {
    console.error(`[goplus] chain error: ${e.message}`);
    reply(res, 502, { code: 0, message: `chain unreachable at ${CHAIN_RPC}: ${e.message}`, result: null });
  }
});

server.listen(PORT, HOST, () => console.log(`[goplus] stand-in listening on http://${HOST}:${PORT}/api/v1/ (chain ${CHAIN_RPC})`));
for (const sig of ["SIGINT", "SIGTERM"]) process.on(sig, () => server.close(() => process.exit(0)));
