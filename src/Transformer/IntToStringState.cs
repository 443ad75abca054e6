using System;
using Foundation;

namespace Web3Tool.Transformer
{
    [Register("IntToStringState")]
    public class IntToStringState : NSValueTransformer
    {
        public IntToStringState()
        {
        }

        public override NSObject TransformedValue(NSObject value)
        {
            if (value == null)
            {
                value = new NSString("");
            }
            else
            {
                var lider = Convert.ToInt32(value.ToString());
                var newlider = "";

                switch (lider)
                {
                    case 0:
                        newlider = "交易失败(链上返回)!";
                        break;
                    case -1:
                        newlider = "待执行!";
                        break;
                    case 1:
                        newlider = "执行成功!";
                        value = new NSString(newlider);
                        break;
                    case 2:
                        newlider = "链上排队打包中...";
                        break;
                    case 3:
                        newlider = "无效地址";
                        break;
                    case 4:
                        newlider = "未知";
                        break;

                    case 5:
                        newlider = "异常失败";
                        break;
                    case 6:
                        newlider = "等待获得最新币价";
                        break;
                  
                    case 7:
                        newlider = "已停止挂单,请确认池子深度!";
                        break;
                    case 9:
                        newlider = "已取消";
                        break;

                    case -2:
                        newlider = "执行中";
                        break;
                    case -5:
                        newlider = "异常失败";
                        break;
                    case -14:
                        newlider = "TokenA授权失败";
                        break;
                    case -15:
                        newlider = "TokenB授权失败";
                        break;
                    case -16:
                        newlider = "私钥错误";
                        break;

                    case -17:
                        newlider = "获取交易笔数失败";
                        break;
                    case -20:
                        newlider = "超出循环次数";
                        break;
                    case -30:
                        newlider = "账户余额小于最小限制";
                        break;
                    case -31:
                        newlider = "账户余额为0";
                        break;
                    case -32:
                        newlider = "账户余额不足";
                        break;
                    case -33:
                        newlider = "账户相同";
                        break;
                    case -34:
                        newlider = "持币账号";
                        break;
                    case -35:
                        newlider = "0交易地址";
                        break;
                    case -36:
                        newlider = "获取账户余额异常";
                        break;
                    case -100:
                        newlider = "Gas费不足";
                        break;
                    case -101:
                        newlider = "预留Gas费不足";
                        break;
                    case -102:
                        newlider = "预留GasLimit失败";
                        break;
                    case -112:
                        newlider = "无效地址-长度无效";
                        break;
                    case -113:
                        newlider = "无效地址-缺0x";
                        break;
                    case -103:
                        newlider = "GasPrice设置过低";
                        break;
                    case -104:
                        newlider = "GasLimit超过了快打包的值";
                        break;
                    case -150:
                        newlider = "相同Gas费";
                        break;
                    case -404:
                        newlider = "链上操作失败，请确认网络正常!";
                        break;
                    case -20000:
                        newlider = "链上操作超时，请确认网络正常!";
                        break;
                    case -700:
                        newlider = "TokenId拥有者和发送者不一致!";
                        break;
                    case -701:
                        newlider = "获取TokenId拥有者失败!";
                        break;
                    case 80000:
                        newlider = "已经存在!";
                        value = new NSString(newlider);
                        break;
                    case 80001:
                        newlider = "私钥和地址不匹配!";
                        value = new NSString(newlider);
                        break;
                    case 80002:
                        newlider = "无效地址!";
                        value = new NSString(newlider);
                        break;
                    case 80010:
                        newlider = "导入成功";
                        value = new NSString(newlider);
                        break;
                    case 90000:
                        newlider = "密钥为空!";
                        break;
                    case 100000:
                        newlider = "获取授权";
                        break;
                    case 100001:
                        newlider = "授权";
                        break;
                    case 100002:
                        newlider = "Token批量转账";
                        break;
                    case 100003:
                        newlider = "平台币批量转账";
                        break;
                    case 100004:
                        newlider = "NFT721批量转账";
                        break;
                    case 100005:
                        newlider = "平台币余额查询";
                        break;
                    case 100006:
                        newlider = "Token余额查询";
                        break;
                    case 100007:
                        newlider = "估算gas费Eth";
                        break;
                    case 100008:
                        newlider = "估算gas费Erc";
                        break;
                    case 100009:
                        newlider = "估算Token转账gas";
                        break;
                    case 100010:
                        newlider = "估算Token转账gas";
                        break;
                    case 100011:
                        newlider = "Token转账";
                        break;
                    case 100012:
                        newlider = "Token转账";
                        break;
                    case 100013:
                        newlider = "获取账户nonce";
                        break;
                    case 100014:
                        newlider = "获取SwapGasLimite";
                        break;
                    case 100015:
                        newlider = "Swap交易";
                        break;
                    default:
                        
                        break;
                }
                value = new NSString(newlider);
                Console.WriteLine(new NSString(value.ToString()));
            }
            return new NSString(value.ToString());
        }
    }
}
