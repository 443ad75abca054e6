/*
 * Opens SQLite database files in the program directory and builds their schema the first time a
 * file is needed. GetDatabaseConnection maps a DbFileType to one of four file names and creates
 * the file if it is missing. Only for a new file does it run the statements from CreateTableSql,
 * which embeds ABI JSON read by Abi into seed rows. The connection it returns is closed, so
 * callers open it themselves or pass it to SqliteHelper, which opens it on demand.
 */
using Mono.Data.Sqlite;
using System.IO;
using Web3Tool.Enum;
using Web3Tool.FunClass;

namespace Web3Tool.Sqlite {
    public class SqliteConnLoad {

        public SqliteConnLoad() {

        }

        /// <summary>
        /// 获取数据连接
        /// </summary>
        public static SqliteConnection GetDatabaseConnection(DbFileType dbFileType = DbFileType.Account) {

            string fileName = "";
            // Some types share a file: Chain and Contract both use CoinData.db, and Dex and
            // BaseContract both use BConData.db, so one schema in that file serves both types.
            switch(dbFileType)
            {
                case DbFileType.Account:
                    fileName = "CoinFuture.db";
                    break;
                case DbFileType.Chain:
                    fileName = "CoinData.db";
                    break;
                case DbFileType.Contract:
                    fileName = "CoinData.db";
                    break;
                case DbFileType.Dex:
                    fileName = "BConData.db";
                    break;
                case DbFileType.BaseContract:
                    fileName = "BConData.db";
                    break;
                case DbFileType.MultiSend:
                    fileName = "ToolConData.db";
                    break;

            }
            string databasePath = Path.Combine(CoreFunType.exePath, fileName);
            bool isExists = File.Exists(databasePath);
            // isExists is read before the file is created, so it still records whether this call
            // made the file. Only a file made here gets its tables.
            if (!isExists) {
                SqliteConnection.CreateFile(databasePath);
            }
            SqliteConnection sqliteConnection = new SqliteConnection("Data Source=" + databasePath);
            if (!isExists) {
                // Any failure here closes the connection, deletes the half-built file and
                // rethrows, including a missing ABI JSON file read through CreateTableSql. The
                // next call then finds no file and builds the schema again from scratch.
                try {
                    string[] executeSqlArr = CreateTableSql(fileName);
                    sqliteConnection.Open();
                    foreach (string executeSql in executeSqlArr) {
                        using (SqliteCommand sqliteCommand = sqliteConnection.CreateCommand()) {
                            sqliteCommand.CommandText = executeSql;
                            sqliteCommand.CommandType = System.Data.CommandType.Text;
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                } catch {
                    // 建表失败时删除新建的文件，下次重新建表
                    sqliteConnection.Close();
                    File.Delete(databasePath);
                    throw;
                }
                // Closed after setup so callers get the same closed connection they would get for
                // a file that already existed.
                sqliteConnection.Close();

            }
            return sqliteConnection;
        }

        /// <summary>
        /// Left without its closing parenthesis so each table can add its own ending. Chain appends
        /// ")", while MoreChain appends ", ParentId TEXT)" to get the same columns plus ParentId.
        /// </summary>
        const string ChainColumns = "(Id TEXT DEFAULT '', Name TEXT DEFAULT '', Url TEXT DEFAULT '', NetworkId TEXT DEFAULT '', ChainExplorer TEXT DEFAULT '', Remark TEXT DEFAULT '', CreateTime TEXT DEFAULT '', TokenCode TEXT DEFAULT '', ApiUrl TEXT DEFAULT ''";
        const string ContractTable = "CREATE TABLE Contract (Id TEXT DEFAULT '', Name TEXT DEFAULT '', Address TEXT DEFAULT '', NetworkId TEXT DEFAULT '', UnitDecimal TEXT DEFAULT '18', Remark TEXT DEFAULT '', CreateTime TEXT DEFAULT '', ABI TEXT DEFAULT '', Type TEXT DEFAULT '', TokenCode TEXT DEFAULT '')";

        /// <summary>
        /// 新数据库文件的表和 ABI 种子数据
        /// </summary>
        static string[] CreateTableSql(string fileName) {
            // Keyed by the file name chosen in GetDatabaseConnection. A name with no case returns
            // an empty array, so the new file is left with no tables.
            switch (fileName) {
                case "CoinData.db":
                    return new string[] { "CREATE TABLE Chain " + ChainColumns + ")",
                        "CREATE TABLE MoreChain " + ChainColumns + ", ParentId TEXT)",
                        ContractTable,
                        "INSERT INTO Contract(Id,Name,NetworkId,ABI,Type,TokenCode,Remark) VALUES('erc20-abi','ERC20','0','" + Abi("ERC20") + "','1','USDT','ABI')" };
                case "CoinFuture.db":
                    return new string[] { "CREATE TABLE Account (Id TEXT DEFAULT '', Name TEXT DEFAULT '', Address TEXT DEFAULT '', NetworkId TEXT DEFAULT '', PrivateKey TEXT DEFAULT '', Remark TEXT DEFAULT '', CreateTime TEXT DEFAULT '', PrivateKeyDisplay TEXT DEFAULT '')" };
                case "BConData.db":
                    return new string[] { ContractTable,
                        "CREATE TABLE LPContract (Id TEXT DEFAULT '', Name TEXT DEFAULT '', Address TEXT DEFAULT '', NetworkId TEXT DEFAULT '', ABI TEXT DEFAULT '', Remark TEXT DEFAULT '', CreateTime TEXT DEFAULT '', ContractAddress TEXT DEFAULT '', Type TEXT DEFAULT '')",
                        "INSERT INTO LPContract(Id,Name,NetworkId,ABI,Type,Remark) VALUES('router-abi','Router ABI','0','" + Abi("UniswapV2Router02") + "','100000','ABI')",
                        "INSERT INTO LPContract(Id,Name,NetworkId,ABI,Type,Remark) VALUES('factory-abi','Factory ABI','0','" + Abi("UniswapV2Factory") + "','2','ABI')",
                        "INSERT INTO LPContract(Id,Name,NetworkId,ABI,Type,Remark) VALUES('pair-abi','Pair ABI','0','" + Abi("UniswapV2Pair") + "','1','ABI')" };
                case "ToolConData.db":
                    return new string[] { "CREATE TABLE multisendcontract (Type TEXT DEFAULT '', ABI TEXT DEFAULT '')",
                        "INSERT INTO multisendcontract(Type,ABI) VALUES('0','" + Abi("MultiSend") + "')" };
            }
            return new string[0];
        }

        /// <summary>
        /// Reads Abi/&lt;name&gt;.json under the application base directory, which is a different
        /// root from the CoreFunType.exePath used for the database files. The text is trimmed and
        /// each single quote is doubled so it fits inside a '...' SQL literal; for example, it's
        /// becomes it''s.
        /// </summary>
        static string Abi(string name) {
            return File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Abi", name + ".json")).Trim().Replace("'", "''");
        }
    }
}
