/*
 * Stores one token contract record (address, symbol, decimals, ABI text, network and type) and
 * reads and writes it in the SQLite Contract table through the connection each method receives.
 * Loaders fill the current instance from a row chosen by id, by position, or by type. Create
 * assigns an id and a creation time before inserting. Every database method opens the connection
 * only if it is not already open and closes it only in that case, so a caller holding an open
 * connection keeps it open across several calls.
 */
using System;
using System.Data;
using Foundation;
using Mono.Data.Sqlite;

namespace Web3Tool.DataModel
{
    public class ContractModel : BaseModel
    {
        private string address;
        private string symbol;
        private int unitDecimal = -1;
        private string abi;
        /// <summary>
        /// TotalSupply and Token0 start at -1. InsertContract does not write them and no loader
        /// here reads them, so they exist only in memory.
        /// </summary>
        private NSDecimalNumber totalSupply=new NSDecimalNumber(-1);
        private int networkId;
        private int type;
        private int token0 = -1;//tokenOrder=1;;-1=表示没有获取到,0=排在前 1=排在后

        public ContractModel()
        {
            
        }

        public ContractModel(string id, string name, string address, string abi, string symbol, int unitDecimal, string remark, string createTime)
        {
            this.Id = id;
            this.Name = name;
            this.Address = address;
            this.Symbol = symbol;
            this.ABI = abi;
            this.UnitDecimal = unitDecimal;
            this.Remark = remark;
            this.CreateTime = createTime;
        }

        /// <summary>
        /// Fills the instance from the row whose Id matches; if no row matches, the properties keep
        /// their defaults, such as UnitDecimal -1.
        /// </summary>
        public ContractModel(SqliteConnection conn,string id)
        {
            Load(conn,id);
        }
        public ContractModel(SqliteConnection conn, nint index)
        {
            ContractForIndex(conn,index);
        }


        [Export("Address")]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        [Export("Symbol")]
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        [Export("UnitDecimal")]
        public int UnitDecimal
        {
            get { return unitDecimal; }
            set { unitDecimal = value; }
        }
        [Export("TotalSupply")]
        public NSDecimalNumber TotalSupply
        {
            get { return totalSupply; }
            set { totalSupply = value; }
        }
        [Export("ABI")]
        public string ABI
        {
            get { return abi; }
            set { abi = value; }
        }
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public int NetworkId
        {
            get { return networkId; }
            set { networkId = value; }
        }
        public int Token0
        {
            get { return token0; }
            set { token0 = value; }
        }

        public void Load(SqliteConnection conn, string id)
        {
            bool open = false;
            if (conn.State != ConnectionState.Open)
            {
                open = true;
                conn.Open();
            }
            using (SqliteCommand sqlite = conn.CreateCommand())
            {
                sqlite.CommandText = "SELECT * FROM [Contract] WHERE ID = @COL1";
                sqlite.Parameters.AddWithValue("@COL1", id);

                using (SqliteDataReader sr = sqlite.ExecuteReader())
                {
                    // If several rows share the id, the last one read wins. Values pass through
                    // ToString, so a NULL column becomes an empty string, which Convert.ToInt32
                    // rejects with a FormatException for UnitDecimal or NetworkId.
                    while (sr.Read())
                    {
                        this.Id = sr["Id"].ToString();
                        this.Name = sr["Name"].ToString();
                        this.Address = sr["Address"].ToString();
                        this.UnitDecimal = Convert.ToInt32(sr["UnitDecimal"].ToString());
                        this.ABI = sr["ABI"].ToString();
                        this.Remark = sr["Remark"].ToString();
                        this.CreateTime = sr["CreateTime"].ToString();
                        this.Symbol = sr["TokenCode"].ToString();
                        this.NetworkId= Convert.ToInt32(sr["NetworkId"].ToString());

                    }
                }
            }
            if (open)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Loads the row at zero-based position index, so index 0 gives the first row the query
        /// returns; an index past the last row leaves the instance unchanged. The index is
        /// formatted straight into the SQL text as a number.
        /// </summary>
        public void ContractForIndex(SqliteConnection Conn,nint index)
        {

            bool open = false;
            if (Conn.State != ConnectionState.Open)
            {
                open = true;
                Conn.Open();
            }
            using (SqliteCommand sqlite = Conn.CreateCommand())
            {
                sqlite.CommandText = String.Format("SELECT * FROM Contract LIMIT 1 OFFSET {0}", index);
                using (SqliteDataReader sr = sqlite.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        // Unlike Load, the text columns are cast directly, so a NULL in Id, Name,
                        // Address, Remark or TokenCode throws InvalidCastException instead of
                        // yielding an empty string.
                        this.Id = (string)sr["Id"];
                        this.Name = (string)sr["Name"];
                        this.Address = (string)sr["Address"];
                        this.UnitDecimal = Convert.ToInt32(sr["UnitDecimal"].ToString());
                        this.Remark = (string)sr["Remark"];
                        this.CreateTime = sr["CreateTime"].ToString();
                        this.Symbol = (string)sr["TokenCode"];
                        this.NetworkId = Convert.ToInt32(sr["NetworkId"].ToString());
                        this.ABI = sr["ABI"].ToString();

                    }
                }
            }
            if (open)
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// Searches only rows whose TokenCode is USDT and whose type matches the argument; a null
        /// type is sent as an empty string.
        /// </summary>
        public void ContractGetABI(SqliteConnection Conn,string type)
        {

            bool open = false;
            if (Conn.State != ConnectionState.Open)
            {
                open = true;
                Conn.Open();
            }
            using (SqliteCommand sqlite = Conn.CreateCommand())
            {
                sqlite.CommandText = "SELECT * FROM Contract where type=@type and TokenCode='USDT'";
                sqlite.Parameters.AddWithValue("@type", type ?? "");
                using (SqliteDataReader sr = sqlite.ExecuteReader())
                {
                    // Each row overwrites the fields before its ABI is checked, and the loop stops
                    // at the first row with a non-empty ABI. With row A (empty ABI) followed by
                    // row B (ABI present), the instance ends with B's values and ABI. If no row
                    // has an ABI, it holds the last row's fields and keeps its previous ABI.
                    while (sr.Read())
                    {
                        this.Id = (string)sr["Id"];
                        this.Name = (string)sr["Name"];
                        this.Address = (string)sr["Address"];
                        this.UnitDecimal = Convert.ToInt32(sr["UnitDecimal"].ToString());
                        this.Remark = (string)sr["Remark"];
                        this.CreateTime = sr["CreateTime"].ToString();
                        this.Symbol = (string)sr["TokenCode"];
                        this.NetworkId = Convert.ToInt32(sr["NetworkId"].ToString());
                        if (!string.IsNullOrEmpty(sr["ABI"].ToString()))
                        {
                            this.ABI = sr["ABI"].ToString();
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            if (open)
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// Returns how many stored rows share this Address and NetworkId, counting each row as it
        /// is read; 0 means the pair is not yet in the table. The count is only reported, so the
        /// caller decides whether to insert.
        /// </summary>
        public int InsertedAddress(SqliteConnection conn)
        {
            string sql = "Select * from Contract where address=@address and networkid=@networkid";
            bool open = false;
            if (conn.State != ConnectionState.Open)
            {
                open = true;
                conn.Open();
            }
            int count = 0;
            using (SqliteCommand sqlite = conn.CreateCommand())
            {
                sqlite.CommandText = sql;
                sqlite.Parameters.AddWithValue("@address", Address ?? "");
                sqlite.Parameters.AddWithValue("@networkid", NetworkId.ToString());
                using (SqliteDataReader sr = sqlite.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        count++;
                    }
                }
            }
            if (open)
            {
                conn.Close();
            }

            return count;
        }

        /// <summary>
        /// Gives the record a new GUID and the current local time, overwriting any Id already set,
        /// then inserts it and returns the affected-row count.
        /// </summary>
        public int Create(SqliteConnection conn)
        {
            this.Id = Guid.NewGuid().ToString();
            this.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return InsertContract(conn);
        }
        /// <summary>
        /// Same as the other overload, but keeps the caller's id.
        /// </summary>
        public int Create(SqliteConnection conn,string id)
        {
            this.Id = id;
            this.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return InsertContract(conn);
        }
        /// <summary>
        /// Deletes by the current Id and returns the number of rows removed, which is 0 when
        /// nothing matches; a null Id is sent as an empty string.
        /// </summary>
        public int Delete(SqliteConnection conn)
        {
            string sql = "delete from Contract where id=@id";
            bool open = false;
            if (conn.State != ConnectionState.Open)
            {
                open = true;
                conn.Open();
            }
            int result;
            using (SqliteCommand sqlite = conn.CreateCommand())
            {
                sqlite.CommandText = sql;
                sqlite.Parameters.AddWithValue("@id", this.Id ?? "");
                result = sqlite.ExecuteNonQuery();
            }
            if (open)
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Writes ten columns. Null strings become empty strings and numbers are sent as text, so
        /// an unset UnitDecimal is stored as "-1". Type is written here but no loader in this class
        /// reads it back. Returns ExecuteNonQuery's count, which is 1 for one inserted row.
        /// </summary>
        private int InsertContract(SqliteConnection conn)
        {
            string sql = @"insert into Contract(id,name,address,networkid,unitDecimal,remark,createtime,abi,type,tokenCode) values(@id,@name,@address,@networkid,@unitDecimal,@remark,@createtime,@abi,@type,@tokenCode)";
            bool open = false;
            if (conn.State != ConnectionState.Open)
            {
                open = true;
                conn.Open();
            }
            int result;
            using (SqliteCommand sqlite = conn.CreateCommand())
            {
                sqlite.CommandText = sql;
                sqlite.Parameters.AddWithValue("@id", this.Id ?? "");
                sqlite.Parameters.AddWithValue("@name", this.Name ?? "");
                sqlite.Parameters.AddWithValue("@address", this.Address ?? "");
                sqlite.Parameters.AddWithValue("@networkid", this.NetworkId.ToString());
                sqlite.Parameters.AddWithValue("@unitDecimal", this.UnitDecimal.ToString());
                sqlite.Parameters.AddWithValue("@remark", this.Remark ?? "");
                sqlite.Parameters.AddWithValue("@createtime", this.CreateTime ?? "");
                sqlite.Parameters.AddWithValue("@abi", this.ABI ?? "");
                sqlite.Parameters.AddWithValue("@type", this.Type.ToString());
                sqlite.Parameters.AddWithValue("@tokenCode", this.Symbol ?? "");
                result = sqlite.ExecuteNonQuery();
            }
            if (open)
            {
                conn.Close();
            }
            return result;
        }
    }
}
