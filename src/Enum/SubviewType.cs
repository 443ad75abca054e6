/*
 * Names subview kinds, each fixed to an explicit integer value.
 */
using System;
namespace Web3Tool.Enum
{
    public enum SubviewType
    {
        /// <summary>
        /// Zero is the enum default, so an unset value reads as None.
        /// </summary>
        None = 0,
        Chain = 1,
        CreateAccount = 2,
        ImportAccount = 3,
        ManageAccount = 4,
        ContractManage = 5,
		HoneyDetection = 6,
		DexManage = 7,
		BaseContractManage = 8,
        TableORM = 9,
    }
}
