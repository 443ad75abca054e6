/*
 * Models a DEX contract stored in the LPContract table. The table holds the main contract row
 * together with an LP row and a factory row, told apart by a type column and linked by
 * contractAddress. Create writes all three rows, the constructor that takes a connection recovers
 * the factory address from the type 2 row, and Delete removes the main row and both linked rows.
 * GetAbi finds an ABI by type, preferring the given network and falling back to any network.
 */
using System;
using System.Linq;
using Mono.Data.Sqlite;
using System.Data;
using Nethereum.Util;
using Web3Tool.Sqlite;
using Foundation;
using AppKit;

namespace Web3Tool.DataModel
{
	[Register("DexContractModel")]
	public class DexContractModel : BaseModel
	{
		string address;
		int networkId;
		string abi;
		string factory;
		string type;

		public DexContractModel()
		{

		}

		/// <summary>
		/// Sets the fields from the arguments. It then reads into Factory the address of the type 2
		/// row on this network whose contractAddress equals Address; the last matching row wins,
		/// and Factory is "" when none matches. The connection is not opened here, so it must
		/// already be open or ExecuteReader throws.
		/// </summary>
		public DexContractModel(SqliteConnection conn,string id, string name, string address,string abi, int networkId, string remark,string createTime)
		{
			//这里没有调用db的load方法，
			string facAddress = "";
			this.Id = id;
			this.Name = name;
			this.Address = address;
			this.ABI = abi;
			this.NetworkId = networkId;
			this.Remark = remark;
			this.CreateTime= createTime;;
			string sql = "Select * from LPContract where type='2' and networkid='"+NetworkId.ToString()+"' and contractAddress='"+SqlText(Address)+"'";
			using (SqliteCommand cmd = conn.CreateCommand())
			{

				cmd.CommandText = sql;


				using (SqliteDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{

						facAddress = rdr["address"].ToString();
					}
				}
			}
            Factory = facAddress;
        }

        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Copies the LPContract row with this id. Factory and Type are not set, and NetworkId must
        /// be numeric text or Convert.ToInt32 throws.
        /// </summary>
        public void Load(SqliteConnection conn, string id)
        {
            bool mustClose = false;
            if (conn.State != ConnectionState.Open)
            {
                mustClose = true;//说明打开了连接
                conn.Open();//必须有，缺少会出错
            }

            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM [LPContract] WHERE ID = @COL1";//数据表名和字段名
                cmd.Parameters.AddWithValue("@COL1", id);//值

                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        this.Id = rdr["Id"].ToString();
                        this.Name = rdr["Name"].ToString();
                        this.Address = rdr["Address"].ToString();
                        this.ABI = rdr["ABI"].ToString();
                        this.NetworkId = Convert.ToInt32(rdr["NetworkId"].ToString());
                        this.Remark = rdr["Remark"].ToString();
                        this.CreateTime = rdr["CreateTime"].ToString();
                    }
                }
            }

            if (mustClose)
            {
                conn.Close();//必须有，断开数据库
            }
        }

        /// <summary>
        /// Inserts three LPContract rows that share one CreateTime: the main row with type 100000
        /// and its ABI, a row named Name_LP with lpABI and type 1, and a row named Name_Factory
        /// with factoryABI and type 2. Both linked rows store Factory as their address and this
        /// Address as contractAddress, which is how the constructor and Delete find them again. For
        /// example, the Name "Swap" yields the rows Swap, Swap_LP and Swap_Factory. Set Factory
        /// first, or the linked rows get an empty address.
        /// </summary>
        public int Create(SqliteConnection conn,string lpABI,string factoryABI)
        {
            Id = Guid.NewGuid().ToString();
            CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            string sql = "insert into LPContract(id,name,address,networkid,abi,remark,createtime,type) values('" + SqlText(this.Id) + "','" + SqlText(this.Name) + "','" + SqlText(Address) + "','" + NetworkId.ToString() + "','" + SqlText(ABI) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','100000')";


            string id = Guid.NewGuid().ToString();
            //添加 Factory
            string sql2 = "insert into LPContract(id,name,address,networkid,abi,remark,createtime,contractAddress,type) values('" + SqlText(id) + "','" + SqlText(Name) + "_LP','" + SqlText(Factory) + "','" + NetworkId.ToString() + "','" + SqlText(lpABI) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','" + SqlText(Address) + "','1')";

            string kid = Guid.NewGuid().ToString();
            string sql3 = "insert into LPContract(id,name,address,networkid,abi,remark,createtime,contractAddress,type) values('" + SqlText(kid) + "','" + SqlText(Name) + "_Factory','" + SqlText(Factory) + "','" + NetworkId.ToString() + "','" + SqlText(factoryABI) + "','" + SqlText(this.Remark) + "','" + SqlText(this.CreateTime) + "','" + SqlText(Address) + "','2')";

            return SqliteHelper.ExecuteNonQuery(conn, sql, sql2, sql3);
        }

        /// <summary>
        /// Counts LPContract rows of any type with this address on this network. The LP and factory
        /// rows hold the factory address, so a factory address also gives a nonzero count.
        /// </summary>
        public int InsertedAddress(SqliteConnection conn)
        {

            string sql = "Select * from LPContract where address='" + SqlText(Address) + "' and networkid='" + NetworkId.ToString() + "'";

            return SqliteHelper.ExecuteDataSet(conn, sql, null).Tables[0].Rows.Count;
        }

        /// <summary>
        /// Deletes the main row by Id and the type 1 and type 2 rows whose contractAddress is this
        /// Address, each limited to this NetworkId.
        /// </summary>
        public int Delete(SqliteConnection conn)
        {
            string sql = "delete from LPContract where networkid='" + NetworkId.ToString() + "' and id='" + SqlText(Id) + "'";
            string sql1 = "delete from LPContract where networkid='" + NetworkId.ToString() + "' and contractAddress='" + SqlText(Address) + "' and type='1'";
            string sql2 = "delete from LPContract where networkid='" + NetworkId.ToString() + "' and contractAddress='" + SqlText(Address) + "' and type='2'";

            return SqliteHelper.ExecuteNonQuery(conn, sql, sql1,sql2);
        }


        /// <summary>
        /// Returns the ABI of the first row of the given type on networkId. If there is none, it
        /// returns the first row of that type on any network, and "" if neither query finds a row.
        /// Without ORDER BY, SQLite decides which row comes first. For example, asking for type 2
        /// on a network with no factory rows returns a factory ABI stored for another network.
        /// </summary>
        public string GetAbi(SqliteConnection conn, int networkId,int type)
        {
            string abi = "";

            string sql = "Select * from LPContract where type='" + type + "' and networkid='" + networkId + "'";

            DataSet ds = SqliteHelper.ExecuteDataSet(conn, sql, null);
            if (ds.Tables[0].Rows.Count > 0)
            {
                abi = ds.Tables[0].Rows[0]["ABI"].ToString();
            }
            else
            {
                sql = "Select * from LPContract where type='" + type + "'";
                ds = SqliteHelper.ExecuteDataSet(conn, sql, null);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    abi = ds.Tables[0].Rows[0]["ABI"].ToString();
                }

            }
            return abi;
        }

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


        [Export("Factory")]
        public string Factory
        {
            get
            {
                return factory;
            }
            set
            {
                factory = value;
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

        public string ABI
        {
            get
            {
                return abi;
            }
            set
            {
                abi = value;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }
}
