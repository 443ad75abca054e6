/*
 * One name/value row of a token security check, registered with Objective-C so that a table can
 * bind to its Sequence, Name and Value through key-value coding. Every setter wraps its assignment
 * in WillChangeValue/DidChangeValue so that bound cells refresh.
 */
using Foundation;

namespace Web3Tool.FunClass
{
    /// <summary>
    /// GoPlus 代币安全检测的一项(蜜罐检测表格的一行): 字段名和值
    /// </summary>
    [Register("TokenSecurityItemEntity")]
    public class TokenSecurityItemEntity : NSObject
    {
        private int sequence;
        private string name;
        private string value;

        public TokenSecurityItemEntity()
        {
        }

        /// <summary>
        /// Leaves Sequence at 0; any numbering has to be set afterwards through the property.
        /// </summary>
        public TokenSecurityItemEntity(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// 序号
        /// </summary>
        [Export("Sequence")]
        public int Sequence
        {
            get { return sequence; }
            set
            {
                WillChangeValue("Sequence");
                sequence = value;
                DidChangeValue("Sequence");
            }
        }

        /// <summary>
        /// 检测字段名(GoPlus 字段, 如 is_honeypot, buy_tax)
        /// </summary>
        [Export("Name")]
        public string Name
        {
            get { return name; }
            set
            {
                WillChangeValue("Name");
                name = value;
                DidChangeValue("Name");
            }
        }

        /// <summary>
        /// 检测值(数组/对象为其 JSON 文本)
        /// </summary>
        [Export("Value")]
        public string Value
        {
            get { return value; }
            set
            {
                WillChangeValue("Value");
                // this.value is required because the setter's implicit value parameter hides the
                // field.
                this.value = value;
                DidChangeValue("Value");
            }
        }
    }
}
