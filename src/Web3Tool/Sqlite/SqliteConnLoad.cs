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
            if (!isExists) {
                SqliteConnection.CreateFile(databasePath);
            }
            SqliteConnection sqliteConnection = new SqliteConnection("Data Source=" + databasePath);
            if (!isExists) {
                string[] executeSqlArr = new string[]{"CREATE TABLE People" +
                " (ID TEXT, Name TEXT, Occupation TEXT, isManager BOOLEAN, ManagerID TEXT)"

                    };
                sqliteConnection.Open();
                foreach (string executeSql in executeSqlArr) {
                    using (SqliteCommand sqliteCommand = sqliteConnection.CreateCommand()) {
                        sqliteCommand.CommandText = executeSql;
                        sqliteCommand.CommandType = System.Data.CommandType.Text;
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
                sqliteConnection.Close();

            }
            return sqliteConnection;
        }
    }
}
