using System.CodeDom.Compiler;
using Foundation;

namespace Web3Tool.SubView
{
    partial class SubViewDexManageController
    {
        [Outlet]
        AppKit.NSButton ButtonDexInfo { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator ProgressIndicatorDexInfo { get; set; }

        [Outlet]
        AppKit.NSTableView TableViewDexContract { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldDexFactory { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldName { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRemark { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRouterAddress { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (ButtonDexInfo != null) {
                ButtonDexInfo.Dispose ();
                ButtonDexInfo = null;
            }

            if (ComboBoxChain != null) {
                ComboBoxChain.Dispose ();
                ComboBoxChain = null;
            }

            if (ProgressIndicatorDexInfo != null) {
                ProgressIndicatorDexInfo.Dispose ();
                ProgressIndicatorDexInfo = null;
            }

            if (TextFieldDexFactory != null) {
                TextFieldDexFactory.Dispose ();
                TextFieldDexFactory = null;
            }

            if (TextFieldName != null) {
                TextFieldName.Dispose ();
                TextFieldName = null;
            }

            if (TextFieldRemark != null) {
                TextFieldRemark.Dispose ();
                TextFieldRemark = null;
            }

            if (TextFieldRouterAddress != null) {
                TextFieldRouterAddress.Dispose ();
                TextFieldRouterAddress = null;
            }

            if (TableViewDexContract != null) {
                TableViewDexContract.Dispose ();
                TableViewDexContract = null;
            }
        }
    }
}
