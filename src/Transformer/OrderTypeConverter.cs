/*
 * Turns an integer order-type code into Chinese order-type text for bindings. Null input or an
 * unlisted code returns an empty string.
 */
using System;
using Foundation;

namespace Web3Tool.Transformer {
    [Register("OrderTypeConverter")]
    public class OrderTypeConverter : NSValueTransformer {

        public OrderTypeConverter() {
        }

        public override NSObject TransformedValue(NSObject value) {
            
            string newOrderType = string.Empty;
            if (value == null) {
                value = new NSString("");
            } else {
                // Convert.ToInt32 throws FormatException on a non-numeric string.
                var orderType = Convert.ToInt32(value.ToString());
                switch (orderType)
                {
                    // 1 to 5 are the base types: market, limit, range, unknown and
                    // buy-low-sell-high.
                    case 1:
                        newOrderType = "市价委托";
                        break;
                    case 2:
                        newOrderType = "限价委托";
                        break;
                    case 3:
                        newOrderType = "区间";
                        break;
                    case 4:
                        newOrderType = "未知";
                        break;
                    case 5:
                        newOrderType = "低买高卖";
                        break;
                    // 16 and 17 are market-order variants for a full buy and a clear-out sell. 26
                    // and 27 are the same pair for limit orders.
                    case 16:
                        newOrderType = "市价委托-全仓买入";
                        break;
                    case 17:
                        newOrderType = "市价委托-清仓卖出";
                        break;
                    case 26:
                        newOrderType = "限价委托-全量买入";
                        break;
                    case 27:
                        newOrderType = "限价委托-清仓卖出";
                        break;
                    // Unlisted codes leave newOrderType empty.
                    default:
                        
                        break;
                }
                value = new NSString(newOrderType);
            }
            return new NSString(value.ToString());
        }
    }
}
