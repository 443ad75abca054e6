using System;
using Foundation;

namespace Web3Tool.Transformer {
    /// <summary>
    /// 金额转换，比如将 NSDecimalNumber 转换成 NSString，将 NSString 转换成 NSDecimalNumber 
    /// </summary>
    [Register("DecimalToStringTransformer")]
    public class DecimalToStringTransformer : NSValueTransformer {

        /// <summary>
        /// 将值转换为另一个值 
        /// </summary>
        /// <returns>The formatted value.</returns>
        /// <param name="value">转换前结构的值</param>
        public override NSObject TransformedValue(NSObject value) {
            // Decimal numbers and every other object both become their ToString text. Null becomes
            // an empty string, so bindings never receive null.
            if (value as NSDecimalNumber != null) {
                return new NSString(value.ToString());
            }

            if (value == null) {
                value = new NSString("");
            }
            Console.WriteLine(new NSString(value.ToString()));
            return new NSString(value.ToString());
        }

        /// <summary>
        /// 反向转换，将 NSString 转换成 NSDecimalNumber
        /// </summary>
        /// <returns>The transformed value.</returns>
        /// <param name="value">转换后结构的值</param>
        public override NSObject ReverseTransformedValue(NSObject value) {
            // Any value that is not a string, or text that decimal.TryParse rejects under the
            // current culture, yields null. For example, "1.5" becomes 1.5.
            NSString str = value as NSString;
            if (str != null) {
                if (decimal.TryParse(str.ToString(), out decimal num)) {
                    return new NSDecimalNumber((NSDecimal)num);
                }

                return null;
            }
            return null;
        }
    }
}
