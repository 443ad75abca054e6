/*
 * Drives a view that lets the user pick a chain from a combo box filled from the database and
 * check a contract address with a token security request. The selected chain is kept in Chain and
 * is replaced whenever the combo box text or list selection changes. The check button clears the
 * bound result array and runs the request on a background thread. It then refills the array on the
 * main thread with numbered items while a spinner shows progress.
 */
using System;
using System.Threading;
using AppKit;
using Web3Tool.FunClass;
using Foundation;
using Mono.Data.Sqlite;
using Web3Tool.DataModel;
using Web3Tool.DataSource;

namespace Web3Tool.SubView
{
    [Register("SubViewHoneyDetectionController")]
    public class SubViewHoneyDetectionController : NSViewController
    {
        /// <summary>
        /// Set only by the constructor that takes a connection; the other constructors leave it
        /// null. AwakeFromNib passes it to the combo box data source and to every ChainModel built
        /// here.
        /// </summary>
        SqliteConnection Conn;
        ChainModel chain;

        /// <summary>
        /// Backing store for the results table. It is only changed on the main thread, and each
        /// change is wrapped in key-value notifications for tokenSecurityItemArray so bound views
        /// redraw.
        /// </summary>
        NSMutableArray tokenSecurityItemArray = new NSMutableArray();

        #region Constructors

        // Called when created from unmanaged code
        public SubViewHoneyDetectionController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SubViewHoneyDetectionController(NSCoder coder) : base(coder)
        {
            Initialize();
        }



        // Call to load from the XIB/NIB file
        public SubViewHoneyDetectionController(SqliteConnection conn) : base("SubViewHoneyDetection", NSBundle.MainBundle)
        {
            Conn = conn;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }

        #endregion
        [Export("Chain")]
        public ChainModel Chain
        {
            get
            {
                return chain;
            }

            set
            {
                // The will and did notifications around the assignment let views bound to the
                // Chain key refresh when the selected chain is replaced.
                WillChangeValue("Chain");
                chain = value;
                DidChangeValue("Chain");
            }
        }

        [Export("tokenSecurityItemArray")]
        public NSArray TokenSecurityItemArray
        {
            get
            {
                return tokenSecurityItemArray;
            }
        }

        public ComboBoxDataSource DataSource
        {
            get
            {
                // Returns null until AwakeFromNib installs the data source, or if another data
                // source type is set, so the combo box handlers depend on the setup order in
                // AwakeFromNib.
                return ComboBoxChain.DataSource as ComboBoxDataSource;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //ProgressIndicatorGoPlusCheck
            ProgressIndicatorGoPlusCheck.Hidden = true;
            ProgressIndicatorGoPlusCheck.StopAnimation(this);
            //ComboBoxChain
            ComboBoxChain.DataSource = new ComboBoxDataSource(Conn, "Chain", "Name");

            // Changed fires for typed text, so the text is looked up by value; SelectionChanged
            // below covers picks from the list by index.
            ComboBoxChain.Changed += (sender, e) =>
            {
                var id = DataSource.IDForValue(ComboBoxChain.StringValue);
                LoadSelectedChain(id);
            };

            ComboBoxChain.SelectionChanged += (sender, e) =>
            {
                var id = DataSource.IDForIndex(ComboBoxChain.SelectedIndex);
                LoadSelectedChain(id);
            };

            // Starts with the first database entry shown and loaded, so Chain is set before the
            // user chooses anything and the check button has a network id to use.
            ComboBoxChain.StringValue = DataSource.ValueForIndex(0);

            Chain = new ChainModel(Conn, DataSource.IDForIndex(0));
        }

        private void LoadSelectedChain(string id)
        {
            // An empty id is skipped, which leaves the previously loaded Chain in place.
            if (id != "")
            {
                Chain = new ChainModel(Conn, id);
            }
        }

        //strongly typed view accessor
        public new SubViewHoneyDetection View
        {
            get
            {
                return (SubViewHoneyDetection)base.View;
            }
        }

        #region Outlets
        [Outlet]
        NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        NSProgressIndicator ProgressIndicatorGoPlusCheck { get; set; }

        [Outlet]
        NSTextField TextFieldContractAddress { get; set; }
        #endregion

        #region Button Method
        //GO+检查
        [Action("ButtonGoPlusCheck_Action:")]
        void ButtonGoPlusCheck_Action(NSObject sender)
        {
            ProgressIndicatorGoPlusCheck.Hidden = false;
            ProgressIndicatorGoPlusCheck.StartAnimation(this);

            // The address is read here on the main thread, before the worker starts, because the
            // worker must not touch the text field.
            string address = TextFieldContractAddress.StringValue;

            // Old results are cleared at once, so the table is empty while the request runs.
            WillChangeValue("tokenSecurityItemArray");
            tokenSecurityItemArray.RemoveAllObjects();
            DidChangeValue("tokenSecurityItemArray");

            new Thread(() =>
            {
                // The network id comes from the chain that is selected when the worker runs. The
                // blocking request call holds up this thread, not the UI.
                TokenSecurityRequest tokenSecurityRequest =
                     new TokenSecurityRequest(chain.NetworkId.ToString(), address);
                TokenSecurityEntity tokenSecurityEntity = tokenSecurityRequest.GetTokenSecurity();

                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {

                    if (tokenSecurityEntity.observableCollectionSecurityItems.Count > 0)
                    {
                        // Sequence numbers start at 1 in collection order, so three returned items
                        // get 1, 2 and 3.
                        int index = 1;
                        foreach (TokenSecurityItemEntity item in tokenSecurityEntity.observableCollectionSecurityItems)
                        {
                            item.Sequence = index;
                            WillChangeValue("tokenSecurityItemArray");
                            tokenSecurityItemArray.Add(item);
                            DidChangeValue("tokenSecurityItemArray");
                            index++;
                        }
                    }

                    ProgressIndicatorGoPlusCheck.Hidden = true;
                    ProgressIndicatorGoPlusCheck.StopAnimation(this);
                });
            }).Start();
        }
        #endregion

        #region Release object
        void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed and nulled behind a null check, so a second call does
            // nothing.
            if (ComboBoxChain != null)
            {
                ComboBoxChain.Dispose();
                ComboBoxChain = null;
            }
            if (ProgressIndicatorGoPlusCheck != null)
            {
                ProgressIndicatorGoPlusCheck.Dispose();
                ProgressIndicatorGoPlusCheck = null;
            }
            if (TextFieldContractAddress != null)
            {
                TextFieldContractAddress.Dispose();
                TextFieldContractAddress = null;
            }
        }
        #endregion
    }
}
