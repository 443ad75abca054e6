using System;
namespace Web3Tool.Enum
{
    /// <summary>
    /// 数据库文件类型(SqliteConnLoad 按类型选择 db 文件)
    /// </summary>
    public enum DbFileType
    {
        Account = 0,        //CoinFuture.db
        /// <summary>
        /// Several types share one file: Chain and Contract use CoinData.db, Dex and BaseContract
        /// use BConData.db.
        /// </summary>
        Chain = 1,          //CoinData.db
        Contract = 2,       //CoinData.db
        Dex = 3,            //BConData.db
        BaseContract = 4,   //BConData.db
        MultiSend = 5,      //ToolConData.db
    }
}
