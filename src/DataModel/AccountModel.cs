/*
 * Holds one wallet account, mapping a row of the Account table to properties that Register and
 * Export expose to the Objective-C runtime, plus balance and transfer fields that exist only in
 * memory. Rows are read by Load, either directly or through the connection constructor. Create,
 * Update and Delete build SQL text with quotes doubled by SqlText and pass it to SqliteHelper.
 * Create always assigns a fresh Id and CreateTime before inserting, so calling it on a loaded
 * instance adds a second row. InsertedAddress counts rows that share the same address and network.
 */
using System;
using Mono.Data.Sqlite;
using System.Data;
using System.Linq;
using Web3Tool.Sqlite;
using Foundation;
using System.Numerics;

namespace Web3Tool.DataModel
{
	[Register("AccountModel")]
	public class AccountModel : BaseModel
    {
        string address;
		int networkId;
        string privateKey;
        string privateKeyDecode;
        decimal amount;
        BigInteger tokenId;
        /// <summary>
        /// These counters start at zero and change only through BalanceTryTimes and ZeroTryTimes;
        /// nothing in this class increments them.
        /// </summary>
        int balanceTryTimes = 0;
        int zeroTryTimes = 0; //0余额尝试次数
		/// <summary>
		/// Placeholder that stays until Load or the setter replaces it; Create writes whatever
		/// value it holds into the privatekeydisplay column.
		/// </summary>
		string privateKeyDisplay = "......";
        /// <summary>
        /// The NSDecimalNumber and decimal balance fields, State and TranCount start at negative
        /// values and are never read from or written to the table; they hold only what setters
        /// assign at run time.
        /// </summary>
        NSDecimalNumber chainBalance = new NSDecimalNumber(-1);
        NSDecimalNumber tokenBalance = new NSDecimalNumber(-1);
        NSDecimalNumber transferAmount = new NSDecimalNumber(-1);
        decimal chainAmount = -1;
        decimal tokenAmount = -1;
        int state = -1111;//账户余额状态
        long tranCount = -1;
        string transHash;
        public AccountModel()
        {
        }

        /// <summary>
        /// Fills this instance from the Account row whose ID equals id, with the missing-row and
        /// connection rules of Load.
        /// </summary>
        public AccountModel(SqliteConnection conn, string id)
        {
            Load(conn, id);

        }

   

        public AccountModel(string id, string name, string address, string privateKey, string remark,string createTime)
        {
            this.Id = id;
			this.Name = name;
            this.Address = address;
            this.PrivateKey = privateKey;
			this.Remark = remark;
            this.CreateTime = createTime;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and concatenating null into a string yields an empty
        /// literal ''.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Copies the columns of the matching row into the properties. If no row matches, every
        /// property keeps its earlier value; if several match, the last one read wins. NetworkId is
        /// not read here, so it keeps its prior value (0 on a new instance).
        /// </summary>
        public void Load(SqliteConnection conn, string id)
        {
            bool mustClose = false;
            // Opens the connection only when the caller left it closed and records that, so a
            // connection the caller opened is still open afterwards.
            if (conn.State != ConnectionState.Open)
            {
                mustClose = true;//说明打开了连接
                conn.Open();//必须有，缺少会出错
            }

            using (SqliteCommand cmd = conn.CreateCommand())
            {
                // The id is bound as a parameter here, unlike the concatenated SQL in the write
                // methods.
                cmd.CommandText = "SELECT * FROM [Account] WHERE ID = @COL1";//数据表名和字段名
                cmd.Parameters.AddWithValue("@COL1", id);//值

                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        // ToString turns a DBNull column into an empty string, so NULL columns
                        // load as "" instead of throwing.
                        this.Id = rdr["Id"].ToString();
                        this.Name = rdr["Name"].ToString();
                        this.Address = rdr["Address"].ToString();
                        this.PrivateKey = rdr["PrivateKey"].ToString();
                        this.Remark = rdr["Remark"].ToString();
                        this.CreateTime = rdr["CreateTime"].ToString();
                        this.PrivateKeyDisplay= rdr["PrivateKeyDisplay"].ToString();
                    }
                }
            }

            if (mustClose)
            {
                conn.Close();//必须有，断开数据库
            }
        }


		/// <summary>
		/// Overwrites Id with a new GUID and CreateTime with local time in yyyy-MM-dd HH:mm:ss
		/// form, then inserts one Account row. It returns whatever SqliteHelper.ExecuteNonQuery
		/// reports.
		/// </summary>
		public int Create(SqliteConnection conn)
		{
			Id = Guid.NewGuid().ToString();
			CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // NetworkId is written as quoted text, matching the quoted comparison in
            // InsertedAddress.
            string sql = "insert into Account(id,name,address,networkid,privatekey,remark,createtime,privatekeydisplay) values('" + SqlText(Id) + "','" + SqlText(this.Name) + "','" + SqlText(this.Address) + "','" + NetworkId.ToString() + "','" + SqlText(this.PrivateKey) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','" + SqlText(PrivateKeyDisplay) + "')";


			return SqliteHelper.ExecuteNonQuery(conn, sql);
		}

        /// <summary>
        /// Writes back only Name and Remark for the row with this Id; in-memory changes to address,
        /// key or network are not saved.
        /// </summary>
        public int Update(SqliteConnection conn)
        {
            string sql = "update account set name='" + SqlText(this.Name) + "',remark='" + SqlText(this.Remark) + "' where id='" + SqlText(this.Id) + "'";


            return SqliteHelper.ExecuteNonQuery(conn, sql);
        }

        public int Delete(SqliteConnection conn)
        {
            string sql = "delete from account where id='" + SqlText(Id) + "'";

            return SqliteHelper.ExecuteNonQuery(conn, sql);
        }

  
        /// <summary>
        /// Returns how many Account rows hold this Address on this NetworkId, read from the first
        /// table of the returned data set; 0 means the pair is not stored yet.
        /// </summary>
        public int InsertedAddress(SqliteConnection conn)
        {

            string sql = "Select * from account where address='" + SqlText(Address) + "' and networkid='" + NetworkId.ToString()+ "'";

            return SqliteHelper.ExecuteDataSet(conn, sql, null).Tables[0].Rows.Count;
        }

        /// <summary>
        /// Export makes the property visible to the Objective-C runtime under this key for
        /// key-value coding; properties without Export, such as PrivateKeyDecode and NetworkId, are
        /// reachable only from C#.
        /// </summary>
        [Export("Address")]
        public string Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}

        [Export("PrivateKey")]
        public string PrivateKey
		{
			get
			{
				return privateKey;
			}
			set
			{
				privateKey = value;
			}
		}

        [Export("ChainBalance")]
        public NSDecimalNumber ChainBalance
        {
            get
            {
                return chainBalance;
            }
            set
            {
                chainBalance = value;
            }
        }

        [Export("TokenBalance")]
        public NSDecimalNumber TokenBalance
        {
            get
            {
                return tokenBalance;
            }
            set
            {
                tokenBalance = value;
            }
        }

        [Export("PrivateKeyDisplay")]
        public string PrivateKeyDisplay
        {
            get
            {
                return privateKeyDisplay;
            }
            set
            {
                privateKeyDisplay = value;
            }
        }

        [Export("TransferAmount")]
        public NSDecimalNumber TransferAmount
        {
            get
            {
                return transferAmount;
            }
            set
            {
                transferAmount = value;
            }
        }

        /// <summary>
        /// Not exported and not stored in the table; it holds only what a caller assigns.
        /// </summary>
        public string PrivateKeyDecode
        {
            get
            {
                return privateKeyDecode;
            }
            set
            {
                privateKeyDecode = value;
            }
        }

        [Export("State")]
        public int State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public BigInteger TokenId
        {
            get
            {
                return tokenId;
            }
            set
            {
                tokenId = value;
            }
        }

        public int NetworkId
        {
            get
            {
                return networkId;
            }
            set
            {
                networkId = value;
            }
        }

        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }

        public int BalanceTryTimes
        {
            get
            {
                return balanceTryTimes;
            }
            set
            {
                balanceTryTimes = value;
            }
        }

        public int ZeroTryTimes
        {
            get
            {
                return zeroTryTimes;
            }
            set
            {
                zeroTryTimes = value;
            }
        }

        public decimal ChainAmount
        {
            get
            {
                return chainAmount;
            }
            set
            {
                chainAmount = value;
            }
        }

        public decimal TokenAmount
        {
            get
            {
                return tokenAmount;
            }
            set
            {
                tokenAmount = value;
            }
        }

        public long TranCount
        {
            get
            {
                return tranCount;
            }
            set
            {
                tranCount = value;
            }
        }

        [Export("TransHash")]
        public string TransHash
        {
            get
            {
                return transHash;
            }
            set
            {
                transHash = value;
            }
        }
    }
}
