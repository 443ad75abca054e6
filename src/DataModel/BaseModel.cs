/*
 * Holds the identity and bookkeeping values shared by derived models such as ContractModel: an id,
 * a name, an ordering number, a creation time kept as text, a remark and a selection flag. Each
 * property is exported to the Objective-C runtime under its own name, so Cocoa code can get and
 * set it by that key.
 */
using Foundation;

namespace Web3Tool.DataModel
{
    public class BaseModel:NSObject
    {
        public BaseModel()
        {
        }

        private string id;
        [Export("Id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        private string name;
        [Export("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private int sequence;
        [Export("Sequence")]
        public int Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }
        /// <summary>
        /// Kept as a string, not a DateTime; ContractModel fills it as "yyyy-MM-dd HH:mm:ss" local
        /// time.
        /// </summary>
        private string createTime;
        [Export("CreateTime")]
        public string CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        private string remark;
        [Export("Remark")]
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        private bool isChoice;
        [Export("IsChoice")]
        public bool IsChoice
        {
            get { return isChoice; }
            set { isChoice = value; }
        }
    }
}
