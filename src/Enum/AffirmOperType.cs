using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 密码确认后的操作类型
    /// </summary>
    public enum AffirmOperType
    {
        /// <summary>
        /// The action run after password confirmation is chosen by this value.
        /// </summary>
        ViewPrivateKey = 0, //查看私钥
        TransferFrom = 1,   //转账
        ExcelExport = 2,    //导出Excel
    }
}
