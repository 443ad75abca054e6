using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 挂单交易状态, 数值与 IntToStringState 的状态文字一致
    /// </summary>
    public enum TransState
    {
        /// <summary>
        /// Negative values are pending states and failure reasons. Positive values are outcomes.
        /// </summary>
        Ready = -1,                 //待执行
        Run = -2,                   //执行中
        Success = 1,                //执行成功(链上回执 status=1)
        ErrorExit = 5,              //异常失败
        UserExit = 9,               //已取消
        QueryBalanceLoss = -31,     //账户余额为0
        InsufficientBalance = -32,  //账户余额不足
        ApproveLoss = -14,          //授权失败
    }
}
