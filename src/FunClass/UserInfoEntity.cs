/*
 * Holds one user's login, device, payment, validity, invitation and role data as private fields
 * marked for data-contract serialization, each exposed through a plain get/set property.
 * Data-contract serializers such as the DataContractJsonSerializer in JsonToObject read and write
 * the fields rather than the properties, so serialized member names are the lowercase field names.
 */
using System;
using System.Runtime.Serialization;
using System.Numerics;

namespace Web3Tool.FunClass
{
    /// <summary>
    /// 用户登录信息实体类
    /// </summary>
    [DataContract, Serializable]
    public class UserInfoEntity
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [DataMember]
        private string name;
        [DataMember]
        private string password;
        /// <summary>
        /// This initializer, like those on duration, version and isShowNotification, runs only for
        /// objects made with new; data-contract deserialization skips constructors and
        /// initializers, so a member missing from the input stays at its type default (null, 0 or
        /// false).
        /// </summary>
        [DataMember]
        private string macAddress = "00-00";
        /// <summary>
        /// DataContractJsonSerializer writes DateTime values in its /Date(milliseconds)/ form,
        /// counted from the Unix epoch as GetMillis does.
        /// </summary>
        [DataMember]
        private DateTime loginTime;

        [DataMember]
        private string diskSerial;

        [DataMember]
        private int duration = 7;

        [DataMember]
        private DateTime durEndTime; 
        [DataMember]
        private string address; 
        [DataMember]
        private decimal payCount;
        [DataMember]
        private DateTime payTime;
        [DataMember]
        private string payTrans;
        [DataMember]
        private bool isValid;
        [DataMember]
        private string version = "0.92";

        [DataMember]
        private bool isShowNotification = true;

        [DataMember]
        private int appId;

        [DataMember]
        private int functionId;

        [DataMember]
        private int feePeriod; 

        [DataMember]
        private DateTime takePartInTime;

        [DataMember]
        private DateTime deadLine;

        [DataMember]
        private bool macBindingIsValid;

        /// <summary>
        /// BigInteger lets the invitation codes exceed 64 bits.
        /// </summary>
        [DataMember]
        private BigInteger inviterCode;

        [DataMember]
        private BigInteger inviteeCode;

        [DataMember]
        private string encryptInviterMac;

        /// <summary>
        /// For new objects both role flags start false, so neither holds until it is set.
        /// </summary>
        [DataMember]
        private bool isAuthentication = false;

        [DataMember]
        private bool isOwner = false;

        /// <summary>
        /// No property adds checks, so any value, including null strings, is stored exactly as
        /// given.
        /// </summary>
        public string Name { get => name; set => name = value; }
        public string Password { get => password; set => password = value; }
        public string MacAddress { get => macAddress; set => macAddress = value; }
        public DateTime LoginTime { get => loginTime; set => loginTime = value; }

        public int Duration { get => duration; set => duration = value; }
        public string Address { get => address; set => address = value; }
        public decimal PayCount { get => payCount; set => payCount = value; }
        public DateTime PayTime { get => payTime; set => payTime = value; }
        public string PayTrans { get => payTrans; set => payTrans = value; }
        public DateTime DurEndTime { get => durEndTime; set => durEndTime = value; }
        public string DiskSerial { get => diskSerial; set => diskSerial = value; }
        public bool IsValid { get => isValid; set => isValid = value; }
        public string Version { get => version; set => version = value; }
        public bool IsShowNotification { get => isShowNotification; set => isShowNotification = value; }
        public int AppId { get => appId; set => appId = value; }
        public int FunctionId { get => functionId; set => functionId = value; }
        public int FeePeriod { get => feePeriod; set => feePeriod = value; }
        public DateTime TakePartInTime { get => takePartInTime; set => takePartInTime = value; }
        public DateTime DeadLine { get => deadLine; set => deadLine = value; }
        public BigInteger InviterCode { get => inviterCode; set => inviterCode = value; }
        public BigInteger InviteeCode { get => inviteeCode; set => inviteeCode = value; }
        public string EncryptInviterMac { get => encryptInviterMac; set => encryptInviterMac = value; }
        public bool MacBindingIsValid { get => macBindingIsValid; set => macBindingIsValid = value; }
        public bool IsOwner { get => isOwner; set => isOwner = value; }
        public bool IsAuthentication { get => isAuthentication; set => isAuthentication = value; }
    }
}
