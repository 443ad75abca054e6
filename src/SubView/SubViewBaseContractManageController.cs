/*
 * Manages two contract lists for the chain picked in a combo box. One list holds main-database
 * contracts whose type is '1', and the other holds contracts stored in the separate dex database.
 * Picking a chain calls LoadSelectedChain, which rebuilds both arrays exposed under the KVO keys
 * contractModelArray and baseContractModelArray. Row buttons carry a contract id in their
 * AlternateTitle. Adding copies a main-database contract into the dex database under a new GUID,
 * and deleting removes it from the dex database and then from the array. Conn must be supplied
 * through the SqliteConnection constructor before the view loads.
 */
using System;
using System.Data;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;

namespace Web3Tool.SubView
{
    [Register("SubViewBaseContractManageController")]
    public partial class SubViewBaseContractManageController : NSViewController
    {
        /// <summary>
        /// Main database connection, used for chains and source contracts. Only the
        /// SqliteConnection constructor sets it, so it must be supplied before the nib loads.
        /// </summary>
        SqliteConnection Conn;

        /// <summary>
        /// Connection to the dex database file, obtained in AwakeFromNib. Methods open it around
        /// each query and close it again.
        /// </summary>
        SqliteConnection DexConn;

        private ChainModel chain;

        [Export("Chain")]
        public ChainModel Chain
        {
            get { return chain; }
            // Wraps the assignment in KVO notifications so observers of the exported Chain key see
            // the new chain.
            set
            {
                WillChangeValue("Chain");
                chain = value;
                DidChangeValue("Chain");
            }
        }


        /// <summary>
        /// Holds the ABI of the first type-1 contract seen with a non-empty ABI. It is only filled
        /// while still empty and is never reset, so later chain switches keep the first value.
        /// </summary>
        ContractModel contractModel = new ContractModel();

        /// <summary>
        /// Backing store for contractModelArray. Mutate it only between WillChangeValue and
        /// DidChangeValue for that key, or observers won't refresh.
        /// </summary>
        NSMutableArray contractArray = new NSMutableArray();

        /// <summary>
        /// Backing store for baseContractModelArray, filled from the dex database, with the same
        /// notification rule as contractArray.
        /// </summary>
        NSMutableArray baseContractArray = new NSMutableArray();

        public SubViewBaseContractManageController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public SubViewBaseContractManageController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        /// <summary>
        /// The nib name ties this controller to the SubViewBaseContractManage view; this is the
        /// only constructor that assigns Conn.
        /// </summary>
        public SubViewBaseContractManageController(SqliteConnection conn) : base("SubViewBaseContractManage",NSBundle.MainBundle)
        {
            this.Conn = conn;
            Initialize();
        }

        //Shared initialization code
        void Initialize()
        {
        }

        #region --Datasource--
        public Web3Tool.DataSource.ComboBoxDataSource? DataSource
        {
            get
            {
                // The as-cast yields null if the combo box holds another kind of data source.
                // Callers dereference it with ! and rely on AwakeFromNib having installed a
                // ComboBoxDataSource.
                return ComboBoxChain.DataSource as Web3Tool.DataSource.ComboBoxDataSource;
            }
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Fetched here because LoadSelectedChain, called at the end of this method, queries
            // the dex database.
            DexConn = Sqlite.SqliteConnLoad.GetDatabaseConnection(Enum.DbFileType.Dex);

            // Fills the combo box from the Name column of the Chain table in the main database.
            // The data source also maps values and indexes back to chain ids.
            this.ComboBoxChain.DataSource = new Web3Tool.DataSource.ComboBoxDataSource
                   (Conn, "Chain", "Name");
            // Changed fires for typed text, so the id is looked up by value. If the lookup gives
            // an empty string, LoadSelectedChain leaves both lists as they were.
            this.ComboBoxChain.Changed += delegate
            {
                var uuid = this.DataSource!.IDForValue(this.ComboBoxChain.StringValue);
                LoadSelectedChain(uuid);
            };

            // SelectionChanged fires when an entry is picked, so the id comes from the selected
            // index instead.
            this.ComboBoxChain.SelectionChanged += delegate
            {
                var uuid = this.DataSource!.IDForIndex(this.ComboBoxChain.SelectedIndex);
                LoadSelectedChain(uuid);
            };

            // Shows the first chain so the view has a selection on first display.
            this.ComboBoxChain.StringValue = this.DataSource!.ValueForIndex(0);

            Chain = new ChainModel(Conn, this.DataSource!.IDForIndex(0));

            // LoadSelectedChain builds a fresh ChainModel from this id and fills both tables for
            // the startup chain.
            LoadSelectedChain(Chain.Id);
        }


        /// <summary>
        /// Reloads both arrays for the chain with the given id; an empty id leaves the chain and
        /// both arrays unchanged. Both arrays are emptied before reading, so repeated calls don't
        /// stack rows.
        /// </summary>
        void LoadSelectedChain(string id)
        {
            if (id != "")
            {
                Chain = new ChainModel(Conn, id);

                // Clearing only when non-empty avoids sending a change notification when nothing
                // changes.
                if (this.contractArray!.Count > 0)
                {
                    WillChangeValue("contractModelArray");
                    contractArray.RemoveAllObjects();
                    DidChangeValue("contractModelArray");
                }

                if (this.baseContractArray!.Count > 0)
                {
                    WillChangeValue("baseContractModelArray");
                    baseContractArray.RemoveAllObjects();
                    DidChangeValue("baseContractModelArray");
                }

                // Opened here and closed in finally, so Conn is closed again even if reading a row
                // throws.
                Conn.Open();
                try
                {
                    using (var cmd = Conn.CreateCommand())
                    {
                        // Only rows whose type is the text '1' are listed; the network id is bound
                        // as a parameter.
                        cmd.CommandText = "SELECT * FROM [Contract] WHERE NETWORKID = @COL1 and type='1'";
                        cmd.Parameters.AddWithValue("@COL1", chain!.NetworkId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            // Sequence numbers start at 1 and follow read order, e.g. three rows
                            // get 1, 2 and 3.
                            int index = 1;
                            while (reader.Read())
                            {
                                ContractModel tContract = new ContractModel(reader["Id"].ToString()!, reader["Name"].ToString()!, reader["Address"].ToString()!, reader["ABI"].ToString()!, reader["TokenCode"].ToString()!, 1, reader["Remark"].ToString()!, reader["CreateTime"].ToString()!);

                                // A NULL UnitDecimal reads as an empty string, and Convert.ToInt32
                                // throws FormatException on it.
                                int unitDecimal = Convert.ToInt32(reader["UnitDecimal"].ToString());
                                tContract.UnitDecimal = unitDecimal;

                                // Only checked while contractModel still has no ABI; once set,
                                // later rows skip this block.
                                if (string.IsNullOrEmpty(contractModel.ABI))
                                {
                                    int type = 0;
                                    // An empty Type column counts as 0, so such rows never supply
                                    // the ABI.
                                    if (!string.IsNullOrEmpty(reader["Type"].ToString()))
                                    {
                                        type = Convert.ToInt32(reader["Type"].ToString());
                                    }
                                    if (type == 1 && !string.IsNullOrEmpty(tContract!.ABI))
                                    {
                                        contractModel.ABI = tContract!.ABI;
                                    }
                                }

                                tContract!.Sequence = index;
                                index++;
                                AddContract(tContract);
                            }
                        }
                    }
                }
                finally
                {
                    Conn.Close();
                }

                // Selects the first row of the contract table after the reload; the dex table gets
                // no selection here.
                var indexSet = NSIndexSet.FromIndex(0);
                TableViewContract.SelectRows(indexSet, false);


                // Second pass: reads the dex database's Contract table for the same network, with
                // no type filter, into baseContractArray.
                DexConn!.Open();

                try
                {
                    using (var cmd = DexConn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT * FROM [Contract] WHERE NETWORKID = @COL1";
                        cmd.Parameters.AddWithValue("@COL1", chain!.NetworkId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            int index = 1;
                            while (reader.Read())
                            {
                                ContractModel tContract = new ContractModel(reader["Id"].ToString()!, reader["Name"].ToString()!, reader["Address"].ToString()!, reader["ABI"].ToString()!, reader["TokenCode"].ToString()!, 1, reader["Remark"].ToString()!, reader["CreateTime"].ToString()!);

                                int unitDecimal = Convert.ToInt32(reader["UnitDecimal"].ToString());
                                tContract.UnitDecimal = unitDecimal;

                                if (string.IsNullOrEmpty(contractModel.ABI))
                                {
                                    int type = 0;
                                    if (!string.IsNullOrEmpty(reader["Type"].ToString()))
                                    {
                                        type = Convert.ToInt32(reader["Type"].ToString());
                                    }
                                    if (type == 1 && !string.IsNullOrEmpty(tContract!.ABI))
                                    {
                                        contractModel.ABI = tContract!.ABI;
                                    }
                                }

                                tContract!.Sequence = index;
                                index++;
                                // Each row raises its own baseContractModelArray notification
                                // through AddBaseContract.
                                AddBaseContract(tContract);
                            }
                        }
                    }
                }
                finally
                {
                    DexConn!.Close();
                }
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Gives keyboard focus to the contract table. This is done on appear because the view
            // is only in a window once shown.
            this.View.Window.MakeFirstResponder(TableViewContract);
        }

        /// <summary>
        /// Hides the base View with the concrete type. The cast throws InvalidCastException if the
        /// loaded view is another class.
        /// </summary>
        public new SubViewBaseContractManage View
        {
            get
            {
                return (SubViewBaseContractManage)base.View;
            }
        }

        #region --NSArrayStatement--
        /// <summary>
        /// Exported under the key used by the change notifications in this class. It returns the
        /// live mutable array itself.
        /// </summary>
        [Export("contractModelArray")]
        public NSArray ContractArray
        {
            get
            {
                return contractArray;
            }
        }

        [Export("baseContractModelArray")]
        public NSArray BaseContractArray
        {
            get
            {
                return baseContractArray;
            }
        }


        /// <summary>
        /// Appends one contract and notifies observers of contractModelArray; LoadSelectedChain
        /// calls it once per row.
        /// </summary>
        [Export("addContract:")]
        public void AddContract(ContractModel contract)
        {
            WillChangeValue("contractModelArray");
            contractArray.Add(contract);
            DidChangeValue("contractModelArray");
        }

        /// <summary>
        /// Dex-side counterpart of AddContract, used both by the reload and by the add button.
        /// </summary>
        [Export("addBaseContract:")]
        public void AddBaseContract(ContractModel contract)
        {
            WillChangeValue("baseContractModelArray");
            baseContractArray.Add(contract);
            DidChangeValue("baseContractModelArray");
        }
        #endregion

        #region --Method--

        /// <summary>
        /// Copies the clicked main-database contract into the dex database. The contract is loaded
        /// from Conn by the id in the button's AlternateTitle, and InsertedAddress on DexConn
        /// decides whether it is already present.
        /// </summary>
        [Action("TableButtonAddBaseContract_Action:")]
        void TableButtonAddBaseContract_Action(NSButton sender)
        {
            string uuid = sender.AlternateTitle;

            ContractModel contract = new ContractModel(Conn, uuid);

            int insertedNum = contract.InsertedAddress(DexConn);

            // A positive count means a match already exists in the dex database, so the user is
            // told and nothing is written.
            if (insertedNum > 0)
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    InformativeText = "提示",
                };
                alert.AddButton("OK");
                alert.MessageText = "该合约已经添加！";
                alert.RunModal();
                return;
            }
            // dex的值uuid自动生成
            string uuidv = System.Guid.NewGuid().ToString();

            // Create returns an affected-row count; zero or less leaves the list untouched.
            var ret = contract.Create(DexConn, uuidv);


            if (ret > 0)
            {
                contract.Id = uuidv;
                // Numbers the new entry after the existing ones, e.g. four listed contracts give
                // it 5.
                contract.Sequence = (int)this.baseContractArray.Count + 1;
                AddBaseContract(contract);
            }
        }

        /// <summary>
        /// Deletes the clicked dex contract after confirmation. It is removed from the dex database
        /// first, and from baseContractArray only if a database row was deleted.
        /// </summary>
        [Action("TableDeleteBaseContract_Action:")]
        void TableDeleteBaseContract_Action(NSButton sender)
        {
            string uuid = sender.AlternateTitle;

            ContractModel contract = new ContractModel(DexConn, uuid);

            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                InformativeText = "您确定要删除吗？" + contract.Name,
                MessageText = "提示(tool.example)"
            };

            alert.AddButton("取消");
            alert.AddButton("确认");

            var result = alert.RunModal();
            // Alert buttons return in the order they were added, so Second is the confirm button;
            // the cancel button returns without touching data.
            if (result != (int)NSAlertButtonReturn.Second) return;

            int num;
            // Records whether DexConn was already open so this method closes it only if it opened
            // it.
            bool wasOpen = DexConn.State == ConnectionState.Open;
            if (!wasOpen)
            {
                DexConn.Open();
            }
            using (var cmd = DexConn.CreateCommand())
            {
                cmd.CommandText = "delete from Contract where id=@ID";
                cmd.Parameters.AddWithValue("@ID", uuid);
                num = cmd.ExecuteNonQuery();
            }
            if (!wasOpen)
            {
                DexConn.Close();
            }

            if (num > 0)
            {
                // Removes only the first item carrying the deleted id, then stops.
                for (nuint index = 0; index < baseContractArray.Count; index++)
                {
                    ContractModel dexData = baseContractArray.GetItem<ContractModel>(index);
                    if (uuid == dexData.Id)
                    {
                        WillChangeValue("baseContractModelArray");
                        baseContractArray.RemoveObject((int)index);
                        DidChangeValue("baseContractModelArray");
                        break;
                    }

                }
            }
        }
        #endregion
    }
}
