// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Web3Tool.SubView
{
	partial class SubViewContractManageController
	{
		[Outlet]
		AppKit.NSButton ButtonContractInfo { get; set; }

		[Outlet]
		AppKit.NSComboBox ComboBoxChain { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator ProgressIndicatorContract { get; set; }

		[Outlet]
		AppKit.NSTableView TableViewContract { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldABI { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldAddress { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldName { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldRemark { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldSymbol { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldTotalSupply { get; set; }

		[Outlet]
		AppKit.NSTextField TextFieldUnitDecimal { get; set; }

		[Action ("ButtonBatchDelete_Action:")]
		partial void ButtonBatchDelete_Action (AppKit.NSButton sender);

		[Action ("ButtonContractAdd_Action:")]
		partial void ButtonContractAdd_Action (AppKit.NSButton sender);

		[Action ("ButtonContractInfo_Action:")]
		partial void ButtonContractInfo_Action (AppKit.NSButton sender);

		[Action ("ButtonRpcMore_Action:")]
		partial void ButtonRpcMore_Action (AppKit.NSButton sender);

		[Action ("TableButtonCopyAddress_Action:")]
		partial void TableButtonCopyAddress_Action (AppKit.NSButton sender);

		[Action ("TableButtonDelete_Action:")]
		partial void TableButtonDelete_Action (AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (ButtonContractInfo != null) {
				ButtonContractInfo.Dispose ();
				ButtonContractInfo = null;
			}

			if (ComboBoxChain != null) {
				ComboBoxChain.Dispose ();
				ComboBoxChain = null;
			}

			if (ProgressIndicatorContract != null) {
				ProgressIndicatorContract.Dispose ();
				ProgressIndicatorContract = null;
			}

			if (TableViewContract != null) {
				TableViewContract.Dispose ();
				TableViewContract = null;
			}

			if (TextFieldABI != null) {
				TextFieldABI.Dispose ();
				TextFieldABI = null;
			}

			if (TextFieldAddress != null) {
				TextFieldAddress.Dispose ();
				TextFieldAddress = null;
			}

			if (TextFieldName != null) {
				TextFieldName.Dispose ();
				TextFieldName = null;
			}

			if (TextFieldRemark != null) {
				TextFieldRemark.Dispose ();
				TextFieldRemark = null;
			}

			if (TextFieldSymbol != null) {
				TextFieldSymbol.Dispose ();
				TextFieldSymbol = null;
			}

			if (TextFieldTotalSupply != null) {
				TextFieldTotalSupply.Dispose ();
				TextFieldTotalSupply = null;
			}

			if (TextFieldUnitDecimal != null) {
				TextFieldUnitDecimal.Dispose ();
				TextFieldUnitDecimal = null;
			}
		}
	}
}
