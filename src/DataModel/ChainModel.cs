/*
 * Represents a blockchain network stored as a Chain row, with alternative RPC endpoints in
 * MoreChain rows linked back by ParentId, and also acts as an observable list of such chains for
 * Objective-C key-value observers. Load(conn, id) joins a chain with its linked endpoint,
 * LoadMoreRpc reads one endpoint, and Load(conn) fills the list by loading each chain in name
 * order. Create writes a chain, its first endpoint and a native-token Contract row of type 10000
 * in one helper call, and Update keeps that contract's name in step with Symbol. RpcChange
 * switches the active endpoint by copying its URL into the chain and moving the ParentId link.
 */
using System;
using System.Linq;
using System.Numerics;
using Mono.Data.Sqlite;
using System.Data;
using Nethereum.Util;
using Web3Tool.Sqlite;
using Foundation;
using AppKit;


namespace Web3Tool.DataModel
{
	[Register("ChainModel")]
	public class ChainModel : BaseModel
	{
		string parentId;
		int networkId;
		/// <summary>
		/// Both start as empty strings, so a chain with no loaded endpoint reports "" rather than
		/// null.
		/// </summary>
		string rpcUrl = "";
		string rpcName="";
		string chainExplorer;
        /// <summary>
        /// gasPrice starts at 0 and gasLimit at -1; neither is read from or written to the database
        /// in this class.
        /// </summary>
        decimal gasPrice = 0;
		BigInteger gasLimit = BigInteger.MinusOne;
		string symbol;
		string apiUrl;
		string apiKey;
        string status;
        /// <summary>
        /// Set only by the constructor and the Conn property; no method here reads it, because each
        /// database method takes its own connection argument.
        /// </summary>
        SqliteConnection conn = null;

        public SqliteConnection Conn
        {
            get { return conn; }
            set { conn = value; }
        }

        /// <summary>
        /// Backing list for the collection exposed as chainModelArray; it starts empty and is
        /// filled by Load(conn) or the mutators below.
        /// </summary>
        NSMutableArray chainArray = new NSMutableArray();

        public ChainModel()
		{
		}

        public ChainModel(SqliteConnection conn)
        {
            this.conn = conn;
        }

		public ChainModel(string id, string name, string rpcUrl, int networkId)
		{
			this.Id = id;
			this.Name = name;
			this.RpcUrl = rpcUrl;
			this.NetworkId = networkId;
		}

		/// <summary>
		/// Loads the chain row with this id, with the NULL and missing-row rules of Load.
		/// </summary>
		public ChainModel(SqliteConnection conn, string id)
		{
			Load(conn, id);
		}

        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

		/// <summary>
		/// Reads the Chain row with this id, left-joined to every MoreChain row whose ParentId is
		/// that id. Each joined row repeats the chain columns, so only RpcName varies and the last
		/// one read wins; with no linked endpoint RpcName becomes "". The direct string casts throw
		/// if Name, Url, ChainExplorer, TokenCode, Remark or NetworkId is NULL, and NetworkId must
		/// be numeric text, e.g. "137" parses to 137.
		/// </summary>
		public void Load(SqliteConnection conn, string id)
		{
			bool mustClose = false;
			if (conn.State != ConnectionState.Open)
			{
				mustClose = true;
				conn.Open();
			}

			// The finally block closes a connection opened here even when a cast or parse inside
			// throws.
			try
			{
				using (SqliteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "SELECT a.*,b.Name as RpcName FROM [Chain] a left join [MoreChain] b on a.Id=b.ParentId WHERE a.ID = @COL1";
					cmd.Parameters.AddWithValue("@COL1", id);

					using (SqliteDataReader rdr = cmd.ExecuteReader())
					{

						while (rdr.Read())
						{
							this.Id = (string)rdr["Id"];
							this.Name = (string)rdr["Name"];
							this.RpcName = rdr["RpcName"].ToString();
							this.NetworkId = Convert.ToInt32((string)rdr["NetworkId"]);
							this.RpcUrl = (string)rdr["Url"];
							this.ChainExplorer = (string)rdr["ChainExplorer"];
							this.Symbol = (string)rdr["TokenCode"];
	                        this.Remark = (string)rdr["Remark"];
							this.CreateTime = rdr["CreateTime"].ToString();
						}
					}
				}
			}
			finally
			{
				if (mustClose)
				{
					conn.Close();
				}
			}
		}

        /// <summary>
        /// Builds a new ChainModel from the MoreChain row whose own Id matches, copying its Name
        /// into both Name and RpcName. With no match it returns a model holding defaults (empty
        /// RpcUrl, NetworkId 0). ParentId is not read.
        /// </summary>
        public static ChainModel LoadMoreRpc(SqliteConnection conn, string id)
        {
            bool mustClose = false;
            ChainModel chain = new ChainModel();
            if (conn.State != ConnectionState.Open)
            {
                mustClose = true;
                conn.Open();
            }

            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM [MoreChain] WHERE ID = @COL1";
                cmd.Parameters.AddWithValue("@COL1", id);

                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        chain.Id = rdr["Id"].ToString();
                        chain.Name = rdr["Name"].ToString();
                        chain.RpcName = rdr["Name"].ToString();
                        chain.NetworkId = Convert.ToInt32((string)rdr["NetworkId"]);
                        chain.RpcUrl = rdr["Url"].ToString();
                        chain.ChainExplorer = rdr["ChainExplorer"].ToString();
                        chain.Symbol = rdr["TokenCode"].ToString();
                        chain.Remark = rdr["Remark"].ToString();
                        chain.CreateTime = rdr["CreateTime"].ToString();
                    }
                }
            }
            if (mustClose)
            {
                conn.Close();
            }
            return chain;
        }

		/// <summary>
		/// Inserts three rows in one helper call: the Chain row with a new GUID; a MoreChain row
		/// with RpcName and the same URL, whose ParentId is that GUID; and a Contract row for the
		/// native token with type 10000, 18 decimals, empty address and ABI, and Symbol as both
		/// name and token code. The URL therefore becomes both the chain's active RPC and its first
		/// linked endpoint.
		/// </summary>
		public int Create(SqliteConnection conn)
		{
            Id = Guid.NewGuid().ToString();
            CreateTime= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			string sql = "insert into chain(id,name,url,networkid,chainexplorer,remark,createtime,tokencode,apiurl) values('" + SqlText(Id) + "','" + SqlText(this.Name) + "','" + SqlText(this.RpcUrl) + "','" + NetworkId.ToString() + "','" + SqlText(this.ChainExplorer) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','" + SqlText(this.Symbol) + "','" + SqlText(ApiUrl) + "')";

            ParentId = Id;
            string id = Guid.NewGuid().ToString();

			string sql1 = "insert into MoreChain(id,parentId,name,url,networkid,chainexplorer,remark,createtime,tokencode,apiurl) values('" + SqlText(id) + "','" + SqlText(ParentId) + "','" + SqlText(this.RpcName) + "','" + SqlText(this.RpcUrl) + "','" + NetworkId.ToString() + "','" + SqlText(this.ChainExplorer) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','" + SqlText(this.Symbol) + "','" + SqlText(ApiUrl) + "')";
            string contractId = Guid.NewGuid().ToString();
            // CreateTime is taken a second time here. The Chain and MoreChain statements already
            // hold the earlier value, so the contract row can differ by a second, and the property
            // ends with this later value.
            CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			string sql2 = "insert into Contract(id,name,address,networkid,unitDecimal,remark,createtime,abi,type,tokenCode) values('" + SqlText(contractId) + "','" + SqlText(Symbol) + "','','" + NetworkId.ToString() + "','18','" + SqlText(Remark) + "','" + SqlText(CreateTime) + "','','10000','" + SqlText(Symbol) + "')";

			return SqliteHelper.ExecuteNonQuery(conn, sql, sql1, sql2);
		}


        /// <summary>
        /// Adds a MoreChain endpoint holding only name, URL, network and time, with no ParentId, so
        /// Load's join does not find it until RpcChange links it. It replaces this instance's Id
        /// with the new row's GUID.
        /// </summary>
        public int CreateRpc(SqliteConnection conn)
        {
            Id = Guid.NewGuid().ToString();
            string showTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
 
            string sql2 = "insert into MoreChain(id,name,url,networkid,createTime) values('" + SqlText(Id) + "','" + SqlText(this.RpcName) + "','" + SqlText(this.RpcUrl) + "','" + NetworkId.ToString() + "','" + SqlText(showTime) + "')";
            CreateTime = showTime;

            return SqliteHelper.ExecuteNonQuery(conn, sql2);
        }


        /// <summary>
        /// Removes the chain row by Id and every MoreChain row on the same NetworkId, whether
        /// linked or not.
        /// </summary>
        public int Delete(SqliteConnection conn)
        {
            string sql = "delete from chain where id='" + SqlText(Id) + "'";

            string sql2 = "delete from MoreChain where networkid='" + NetworkId.ToString() + "'";

            return SqliteHelper.ExecuteNonQuery(conn, sql, sql2);
        }

        /// <summary>
        /// Removes one endpoint only when both its Id and NetworkId match this instance.
        /// </summary>
        public int DeleteRpc(SqliteConnection conn)
        {
            string sql = "delete from MoreChain where networkid='" + NetworkId.ToString() + "' and id='" + SqlText(Id) + "'";

            return SqliteHelper.ExecuteNonQuery(conn, sql);
        }

        /// <summary>
        /// Updates name, URL and remark of the MoreChain row with this Id. The Chain row's Url is
        /// not touched, so editing the active endpoint's URL leaves the chain's copy unchanged
        /// until RpcChange runs again.
        /// </summary>
        public int UpdateRpc(SqliteConnection conn)
        {
            string sql2 = "update Morechain set name='" + SqlText(this.RpcName) + "',Url='" + SqlText(this.RpcUrl) + "',remark='" + SqlText(this.Remark) + "' where id='"+SqlText(Id)+"'";

            return SqliteHelper.ExecuteNonQuery(conn, sql2);
        }

		/// <summary>
		/// Saves the chain's editable columns, then renames every type 10000 Contract row on this
		/// NetworkId to the new Symbol, keeping the native-token row written by Create in step.
		/// </summary>
		public int Update(SqliteConnection conn)
		{
			string sql = "update chain set name='" + SqlText(this.Name) + "',NetworkId='" + this.NetworkId.ToString() + "',TokenCode='" + SqlText(Symbol) + "',ChainExplorer='" + SqlText(this.ChainExplorer) + "',remark='" + SqlText(this.Remark) + "' where id='" + SqlText(this.Id) + "'";

			string sql2 = "update contract set tokenCode='" + SqlText(Symbol) + "',name='" + SqlText(Symbol) + "' where Networkid='" + NetworkId.ToString() + "' and Type='10000'";


			return SqliteHelper.ExecuteNonQuery(conn, sql, sql2);
		}

		/// <summary>
		/// Makes rpcChain the active endpoint of chain: copies its URL into the Chain row, points
		/// its ParentId at the chain and, when curRpcChain is given, sets that endpoint's ParentId
		/// to '' so Load's join no longer finds it. The unlink runs last, so if curRpcChain has the
		/// same Id as rpcChain, the link just set is cleared again.
		/// </summary>
		public static int RpcChange(SqliteConnection conn, ChainModel chain,ChainModel rpcChain, ChainModel? curRpcChain)
		{
			string sql = "update chain set Url='" + SqlText(rpcChain.RpcUrl) + "' where id='" + SqlText(chain.Id) + "'";

			string sql2 = "update Morechain set parentId='" + SqlText(chain.Id) + "' where id='" + SqlText(rpcChain.Id) + "'";

            string[]? sqlArr= null;
            if (curRpcChain != null)
            {
                string sql3 = "update Morechain set parentId='' where id='" + SqlText(curRpcChain.Id) + "'";
                sqlArr = new string[] {sql,sql2,sql3 };
            }
			else
			{
                sqlArr = new string[] { sql, sql2 };
            }

            return SqliteHelper.ExecuteNonQuery(conn, sqlArr);
		}

        /// <summary>
        /// Counts Chain rows with this NetworkId; 0 means no chain for that network is stored yet.
        /// </summary>
        public int InsertedChain(SqliteConnection conn)
        {
            string sql = "Select * from Chain where networkId='" + NetworkId.ToString() + "'";

            return SqliteHelper.ExecuteDataSet(conn, sql, null).Tables[0].Rows.Count;
        }

        /// <summary>
        /// Appends one fully loaded ChainModel per Chain row, in Name order, to the existing list,
        /// so calling it twice without clearing lists each chain twice. Each nested constructor
        /// runs its own query on this connection while this reader is still open. Because the
        /// connection is open by then, those nested loads leave it open.
        /// </summary>
        public void Load(SqliteConnection conn)
        {
            bool mustClose = false;
            if (conn.State != System.Data.ConnectionState.Open)
            {
                mustClose = true;//说明打开了连接
                conn.Open();//必须有，缺少会出错
            }

            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT ID FROM [Chain] ORDER BY Name";//数据表名和字段名

                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string id = (string)rdr[0];
                        ChainModel chain = new ChainModel(conn, id);
                        chainArray.Add(chain);
                    }
                }
            }

            if (mustClose)
            {
                conn.Close();//必须有，断开数据库
            }
        }


        /// <summary>
        /// Key-value coding key for the collection. The mutators below wrap each change in
        /// WillChangeValue and DidChangeValue on this key so that observers are notified.
        /// </summary>
        [Export("chainModelArray")]
        public NSArray ChainArray
        {
            get
            {
                return chainArray;
            }
        }

        [Export("NumberOfChains")]
        public nint NumberOfChains
        {
            get
            {
                // NSMutableArray.Count is unsigned, so it is cast to nint for the exported value.
                return (nint)chainArray.Count;
            }
        }

        [Export("addObject:")]
        public void AddChain(ChainModel chain)
        {
            WillChangeValue("chainModelArray");
            chainArray.Add(chain);
            DidChangeValue("chainModelArray");
        }

        /// <summary>
        /// The selector names follow the key-value coding pattern for indexed collections on the
        /// chainModelArray key.
        /// </summary>
        [Export("insertObject:inChainModelArrayAtIndex:")]
        public void InsertChain(ChainModel chain, nint index)
        {
            WillChangeValue("chainModelArray");
            chainArray.Insert(chain, index);
            DidChangeValue("chainModelArray");
        }

        [Export("removeObjectFromChainModelArrayAtIndex:")]
        public void RemoveChainAt(nint index)
        {
            WillChangeValue("chainModelArray");
            // This overload removes the element at the given index rather than matching an object.
            chainArray.RemoveObject(index);
            DidChangeValue("chainModelArray");
        }

        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so later changes through either
        /// reference affect both.
        /// </summary>
        [Export("setChainModelArray:")]
        public void SetChainArray(NSMutableArray array)
        {
            WillChangeValue("chainModelArray");
            chainArray = array;
            DidChangeValue("chainModelArray");
        }


        [Export("NetworkId")]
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

        [Export("RpcUrl")]
        public string RpcUrl
        {
            get
            {
                return rpcUrl;
            }
            set
            {
                rpcUrl = value;
            }
        }

        [Export("ChainExplorer")]
        public string ChainExplorer
        {
            get
            {
                return chainExplorer;
            }
            set
            {
                chainExplorer = value;
            }
        }

        [Export("Symbol")]
        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                symbol = value;
            }
        }

        /// <summary>
        /// Create writes ApiUrl, but neither Load reads it back.
        /// </summary>
        public string ApiUrl
        {
            get
            {
                return apiUrl;
            }
            set
            {
                apiUrl = value;
            }
        }

        public string ApiKey
        {
            get
            {
                return apiKey;
            }
            set
            {
                apiKey = value;
            }
        }

        [Export("RpcName")]
        public string RpcName
        {
            get
            {
                return rpcName;
            }
            set
            {
                rpcName = value;
            }
        }

        public string ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                parentId = value;
            }
        }

        [Export("GasPrice")]
        public decimal GasPrice
        {
            get
            {
                return gasPrice;
            }
            set
            {
                gasPrice = value;
            }
        }

        public BigInteger GasLimit
        {
            get
            {
                return gasLimit;
            }
            set
            {
                gasLimit = value;
            }
        }

        [Export("Status")]
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
    }
}
