using Foundation;

namespace Web3Tool.SubView
{
    [Register("SubViewChainController")]
    partial class SubViewChainController
    {
        [Outlet]
        AppKit.NSTableView TableViewChain { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldChainExplorer { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldNetworkId { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldNetworkName { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRemark { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRpcName { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRpcUrl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSymbol { get; set; }

        [Action("ButtonAddChain_Action:")]
        partial void ButtonAddChain_Action(AppKit.NSButton sender);

        [Action("ButtonMore_Action:")]
        partial void ButtonMore_Action(AppKit.NSButton sender);

        [Action("ButtonPing_Action:")]
        partial void ButtonPing_Action(AppKit.NSButton sender);

        [Action("TableButtonDelete_Action:")]
        partial void TableButtonDelete_Action(AppKit.NSButton sender);

        [Action("TableButtonUpdate_Action:")]
        partial void TableButtonUpdate_Action(AppKit.NSButton sender);

        void ReleaseDesignerOutlets()
        {
            if (TableViewChain != null)
            {
                TableViewChain.Dispose();
                TableViewChain = null;
            }

            if (TextFieldChainExplorer != null)
            {
                TextFieldChainExplorer.Dispose();
                TextFieldChainExplorer = null;
            }

            if (TextFieldNetworkId != null)
            {
                TextFieldNetworkId.Dispose();
                TextFieldNetworkId = null;
            }

            if (TextFieldNetworkName != null)
            {
                TextFieldNetworkName.Dispose();
                TextFieldNetworkName = null;
            }

            if (TextFieldRemark != null)
            {
                TextFieldRemark.Dispose();
                TextFieldRemark = null;
            }

            if (TextFieldRpcName != null)
            {
                TextFieldRpcName.Dispose();
                TextFieldRpcName = null;
            }

            if (TextFieldRpcUrl != null)
            {
                TextFieldRpcUrl.Dispose();
                TextFieldRpcUrl = null;
            }

            if (TextFieldSymbol != null)
            {
                TextFieldSymbol.Dispose();
                TextFieldSymbol = null;
            }
        }
    }
}
