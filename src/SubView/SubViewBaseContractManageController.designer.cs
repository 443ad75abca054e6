using System.CodeDom.Compiler;
using Foundation;

namespace Web3Tool.SubView
{
    partial class SubViewBaseContractManageController
    {
        [Outlet]
        AppKit.NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        AppKit.NSTableView TableViewBaseContract { get; set; }

        [Outlet]
        AppKit.NSTableView TableViewContract { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (ComboBoxChain != null) {
                ComboBoxChain.Dispose ();
                ComboBoxChain = null;
            }

            if (TableViewContract != null) {
                TableViewContract.Dispose ();
                TableViewContract = null;
            }

            if (TableViewBaseContract != null) {
                TableViewBaseContract.Dispose ();
                TableViewBaseContract = null;
            }
        }
    }
}
