/*
 * Turns an integer status code into Chinese status text for display through Cocoa bindings.
 * TransformedValue parses the incoming object's string form as an int, picks the text for that
 * code and returns it as a new NSString. Null input and codes with no case both give an empty
 * string.
 */
using System;
using Foundation;

namespace Web3Tool.Transformer
{
    /// <summary>
    /// Registered under this name so the Objective-C runtime, and bindings that refer to the
    /// transformer by name, can find the class.
    /// </summary>
    [Register("IntToStringState")]
    public class IntToStringState : NSValueTransformer
    {
        public IntToStringState()
        {
        }

        public override NSObject TransformedValue(NSObject value)
        {
            // Null skips parsing entirely and ends as an empty string.
            if (value == null)
            {
                value = new NSString("");
            }
            else
            {
                // Convert.ToInt32 parses the string form, so a non-numeric value throws
                // FormatException and a number outside the int range throws OverflowException.
                var state = Convert.ToInt32(value.ToString());
                var stateText = "";

                // The codes fall into groups. 1, 2, -1 and -2 are progress states (succeeded,
                // queued for packing on chain, waiting and running), and most other negative codes
                // give a failure reason. 80000 to 80010 report key import results, and 100000 and
                // up name the kind of chain operation.
                switch (state)
                {
                    case 0:
                        stateText = "交易失败(链上返回)!";
                        break;
                    case -1:
                        stateText = "待执行!";
                        break;
                    case 1:
                        stateText = "执行成功!";
                        value = new NSString(stateText);
                        break;
                    case 2:
                        stateText = "链上排队打包中...";
                        break;
                    case 3:
                        stateText = "无效地址";
                        break;
                    case 4:
                        stateText = "未知";
                        break;

                    // 5 and -5 map to the same failure text.
                    case 5:
                        stateText = "异常失败";
                        break;
                    case 6:
                        stateText = "等待获得最新币价";
                        break;
                  
                    case 7:
                        stateText = "已停止挂单,请确认池子深度!";
                        break;
                    case 9:
                        stateText = "已取消";
                        break;

                    case -2:
                        stateText = "执行中";
                        break;
                    case -5:
                        stateText = "异常失败";
                        break;
                    // -14 and -15 report a failed approval for TokenA and TokenB respectively.
                    case -14:
                        stateText = "TokenA授权失败";
                        break;
                    case -15:
                        stateText = "TokenB授权失败";
                        break;
                    case -16:
                        stateText = "私钥错误";
                        break;

                    case -17:
                        stateText = "获取交易笔数失败";
                        break;
                    case -20:
                        stateText = "超出循环次数";
                        break;
                    case -30:
                        stateText = "账户余额小于最小限制";
                        break;
                    case -31:
                        stateText = "账户余额为0";
                        break;
                    case -32:
                        stateText = "账户余额不足";
                        break;
                    case -33:
                        stateText = "账户相同";
                        break;
                    case -34:
                        stateText = "持币账号";
                        break;
                    case -35:
                        stateText = "0交易地址";
                        break;
                    case -36:
                        stateText = "获取账户余额异常";
                        break;
                    // The -100 group covers gas problems: gas fee too low, reserved gas fee too
                    // low, reserving the gas limit failed, gas price too low and gas limit too
                    // high. -150 covers an identical gas fee.
                    case -100:
                        stateText = "Gas费不足";
                        break;
                    case -101:
                        stateText = "预留Gas费不足";
                        break;
                    case -102:
                        stateText = "预留GasLimit失败";
                        break;
                    // -112 and -113 narrow the invalid-address case to a wrong length and a
                    // missing 0x prefix.
                    case -112:
                        stateText = "无效地址-长度无效";
                        break;
                    case -113:
                        stateText = "无效地址-缺0x";
                        break;
                    case -103:
                        stateText = "GasPrice设置过低";
                        break;
                    case -104:
                        stateText = "GasLimit超过了快打包的值";
                        break;
                    case -150:
                        stateText = "相同Gas费";
                        break;
                    // -404 and -20000 both ask the user to check the network, one for a failed
                    // chain call and one for a timed-out chain call.
                    case -404:
                        stateText = "链上操作失败，请确认网络正常!";
                        break;
                    case -20000:
                        stateText = "链上操作超时，请确认网络正常!";
                        break;
                    case -700:
                        stateText = "TokenId拥有者和发送者不一致!";
                        break;
                    case -701:
                        stateText = "获取TokenId拥有者失败!";
                        break;
                    case 80000:
                        stateText = "已经存在!";
                        value = new NSString(stateText);
                        break;
                    case 80001:
                        stateText = "私钥和地址不匹配!";
                        value = new NSString(stateText);
                        break;
                    case 80002:
                        stateText = "无效地址!";
                        value = new NSString(stateText);
                        break;
                    case 80010:
                        stateText = "导入成功";
                        value = new NSString(stateText);
                        break;
                    // 90000 reports an empty key.
                    case 90000:
                        stateText = "密钥为空!";
                        break;
                    case 100000:
                        stateText = "获取授权";
                        break;
                    case 100001:
                        stateText = "授权";
                        break;
                    case 100002:
                        stateText = "Token批量转账";
                        break;
                    case 100003:
                        stateText = "平台币批量转账";
                        break;
                    case 100004:
                        stateText = "NFT721批量转账";
                        break;
                    case 100005:
                        stateText = "平台币余额查询";
                        break;
                    case 100006:
                        stateText = "Token余额查询";
                        break;
                    case 100007:
                        stateText = "估算gas费Eth";
                        break;
                    case 100008:
                        stateText = "估算gas费Erc";
                        break;
                    // 100009 and 100010 share one text, as do 100011 and 100012, so the display
                    // cannot tell those codes apart.
                    case 100009:
                        stateText = "估算Token转账gas";
                        break;
                    case 100010:
                        stateText = "估算Token转账gas";
                        break;
                    case 100011:
                        stateText = "Token转账";
                        break;
                    case 100012:
                        stateText = "Token转账";
                        break;
                    case 100013:
                        stateText = "获取账户nonce";
                        break;
                    case 100014:
                        stateText = "获取SwapGasLimite";
                        break;
                    case 100015:
                        stateText = "Swap交易";
                        break;
                    // Unlisted codes leave stateText empty, so the result is an empty string
                    // rather than the number.
                    default:
                        
                        break;
                }
                // Every numeric path ends here. This text replaces whatever value held before, and
                // each mapped text is also written to the console.
                value = new NSString(stateText);
                Console.WriteLine(new NSString(value.ToString()));
            }
            // Wrapped in a fresh NSString so null input and mapped codes return through one path.
            return new NSString(value.ToString());
        }
    }
}
