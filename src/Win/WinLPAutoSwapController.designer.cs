using Foundation;
using System.CodeDom.Compiler;

namespace Web3Tool.Win
{
    partial class WinLPAutoSwapController
    {
        [Outlet]
        AppKit.NSButton CheckBoxBuyIsEstimate { get; set; }

        [Outlet]
        AppKit.NSButton CheckBoxBuyMarketOrder { get; set; }

        [Outlet]
        AppKit.NSButton CheckBoxBuyMaxSlippage { get; set; }

        [Outlet]
        AppKit.NSButton CheckBoxSellIsEstimate { get; set; }

        [Outlet]
        AppKit.NSButton CheckBoxSellMarketOrder { get; set; }

        [Outlet]
        AppKit.NSButton CheckBoxSellMaxSlippage { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxAccount { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxBuyTokenB { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxContractA { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxContractB { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxDex { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboBoxSellTokenB { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator ProgressIndicatorBatchChainBalance { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator ProgressIndicatorBatchTokenAllowance { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator ProgressIndicatorBatchTokenBalance { get; set; }

        [Outlet]
        AppKit.NSTableView TableViewLPPutUp { get; set; }

        [Outlet]
        AppKit.NSTableView TableViewPutUp { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyAmountA { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyAmountALbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyAmountB { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyEstimate { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyGasPrice { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyLoopSwapCount { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuyPriceA { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldBuySlippage { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldChainBalance { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldLoopSwapCount { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldLPAddress { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldPriceRefreshTime { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellAmountA { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellAmountALbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellAmountB { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellEstimate { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellGasPrice { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellPriceA { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldSellSlippage { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenABalanceLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenAPrice { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenAPriceLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenAReserveLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenAReserves { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBalance { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBBalance { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBBalanceLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBPrice { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBPriceLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBReserveLbl { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTokenBReserves { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldTotalAccountCount { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldUnitDecimalA { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldUnitDecimalB { get; set; }

        [Action ("ButtonAllPutUpDelete_Action:")]
        partial void ButtonAllPutUpDelete_Action (AppKit.NSButton sender);

        [Action ("ButtonBatchChainBalance_Action:")]
        partial void ButtonBatchChainBalance_Action (Foundation.NSObject sender);

        [Action ("ButtonBatchTokenAAllowance_Action:")]
        partial void ButtonBatchTokenAAllowance_Action (Foundation.NSObject sender);

        [Action ("ButtonBatchTokenABalance_Action:")]
        partial void ButtonBatchTokenABalance_Action (Foundation.NSObject sender);

        [Action ("ButtonBatchTokenBAllowance_Action:")]
        partial void ButtonBatchTokenBAllowance_Action (Foundation.NSObject sender);

        [Action ("ButtonBatchTokenBBalance_Action:")]
        partial void ButtonBatchTokenBBalance_Action (Foundation.NSObject sender);

        [Action ("ButtonBuyAllCancel_Action:")]
        partial void ButtonBuyAllCancel_Action (AppKit.NSButton sender);

        [Action ("ButtonBuyGasPriceRefresh_Action:")]
        partial void ButtonBuyGasPriceRefresh_Action (AppKit.NSButton sender);

        [Action ("ButtonContractInfoRefresh_Action:")]
        partial void ButtonContractInfoRefresh_Action (AppKit.NSButton sender);

        [Action ("ButtonLoadMarketAccount_Action:")]
        partial void ButtonLoadMarketAccount_Action (AppKit.NSButton sender);

        [Action ("ButtonLPInfo_Action:")]
        partial void ButtonLPInfo_Action (AppKit.NSButton sender);

        [Action ("ButtonPutUpBuy_Action:")]
        partial void ButtonPutUpBuy_Action (AppKit.NSButton sender);

        [Action ("ButtonPutUpBuyStart_Action:")]
        partial void ButtonPutUpBuyStart_Action (AppKit.NSButton sender);

        [Action ("ButtonPutUpSell_Action:")]
        partial void ButtonPutUpSell_Action (Foundation.NSObject sender);

        [Action ("ButtonPutUpSellStart_Action:")]
        partial void ButtonPutUpSellStart_Action (Foundation.NSObject sender);

        [Action ("ButtonRpcMore_Action:")]
        partial void ButtonRpcMore_Action (AppKit.NSButton sender);

        [Action ("ButtonSellAllCancel_Action:")]
        partial void ButtonSellAllCancel_Action (Foundation.NSObject sender);

        [Action ("ButtonSellGasPriceRefresh_Action:")]
        partial void ButtonSellGasPriceRefresh_Action (Foundation.NSObject sender);

        [Action ("ButtonTokenBalanceRefresh_Action:")]
        partial void ButtonTokenBalanceRefresh_Action (AppKit.NSButton sender);

        [Action ("TableButtonCancel_Action:")]
        partial void TableButtonCancel_Action (AppKit.NSButton sender);

        [Action ("TableButtonTokenAApprove_Action:")]
        partial void TableButtonTokenAApprove_Action (AppKit.NSButton sender);

        [Action ("TableButtonTokenBApprove_Action:")]
        partial void TableButtonTokenBApprove_Action (AppKit.NSButton sender);

        [Action ("TableButtonTransHashToExplorer_Action:")]
        partial void TableButtonTransHashToExplorer_Action (AppKit.NSButton sender);

        [Action ("TableButtonViewApprove_Action:")]
        partial void TableButtonViewApprove_Action (AppKit.NSButton sender);

        void ReleaseDesignerOutlets ()
        {
            if (TextFieldTokenABalanceLbl != null) {
                TextFieldTokenABalanceLbl.Dispose ();
                TextFieldTokenABalanceLbl = null;
            }

            if (TextFieldTokenBBalanceLbl != null) {
                TextFieldTokenBBalanceLbl.Dispose ();
                TextFieldTokenBBalanceLbl = null;
            }

            if (TextFieldTokenBBalance != null) {
                TextFieldTokenBBalance.Dispose ();
                TextFieldTokenBBalance = null;
            }

            if (CheckBoxBuyIsEstimate != null) {
                CheckBoxBuyIsEstimate.Dispose ();
                CheckBoxBuyIsEstimate = null;
            }

            if (CheckBoxBuyMarketOrder != null) {
                CheckBoxBuyMarketOrder.Dispose ();
                CheckBoxBuyMarketOrder = null;
            }

            if (CheckBoxBuyMaxSlippage != null) {
                CheckBoxBuyMaxSlippage.Dispose ();
                CheckBoxBuyMaxSlippage = null;
            }

            if (CheckBoxSellIsEstimate != null) {
                CheckBoxSellIsEstimate.Dispose ();
                CheckBoxSellIsEstimate = null;
            }

            if (CheckBoxSellMarketOrder != null) {
                CheckBoxSellMarketOrder.Dispose ();
                CheckBoxSellMarketOrder = null;
            }

            if (CheckBoxSellMaxSlippage != null) {
                CheckBoxSellMaxSlippage.Dispose ();
                CheckBoxSellMaxSlippage = null;
            }

            if (ComboBoxAccount != null) {
                ComboBoxAccount.Dispose ();
                ComboBoxAccount = null;
            }

            if (ComboBoxBuyTokenB != null) {
                ComboBoxBuyTokenB.Dispose ();
                ComboBoxBuyTokenB = null;
            }

            if (ComboBoxChain != null) {
                ComboBoxChain.Dispose ();
                ComboBoxChain = null;
            }

            if (ComboBoxContractA != null) {
                ComboBoxContractA.Dispose ();
                ComboBoxContractA = null;
            }

            if (ComboBoxContractB != null) {
                ComboBoxContractB.Dispose ();
                ComboBoxContractB = null;
            }

            if (ComboBoxDex != null) {
                ComboBoxDex.Dispose ();
                ComboBoxDex = null;
            }

            if (ComboBoxSellTokenB != null) {
                ComboBoxSellTokenB.Dispose ();
                ComboBoxSellTokenB = null;
            }

            if (ProgressIndicatorBatchChainBalance != null) {
                ProgressIndicatorBatchChainBalance.Dispose ();
                ProgressIndicatorBatchChainBalance = null;
            }

            if (ProgressIndicatorBatchTokenAllowance != null) {
                ProgressIndicatorBatchTokenAllowance.Dispose ();
                ProgressIndicatorBatchTokenAllowance = null;
            }

            if (ProgressIndicatorBatchTokenBalance != null) {
                ProgressIndicatorBatchTokenBalance.Dispose ();
                ProgressIndicatorBatchTokenBalance = null;
            }

            if (TableViewLPPutUp != null) {
                TableViewLPPutUp.Dispose ();
                TableViewLPPutUp = null;
            }

            if (TableViewPutUp != null) {
                TableViewPutUp.Dispose ();
                TableViewPutUp = null;
            }

            if (TextFieldBuyAmountA != null) {
                TextFieldBuyAmountA.Dispose ();
                TextFieldBuyAmountA = null;
            }

            if (TextFieldBuyAmountALbl != null) {
                TextFieldBuyAmountALbl.Dispose ();
                TextFieldBuyAmountALbl = null;
            }

            if (TextFieldBuyAmountB != null) {
                TextFieldBuyAmountB.Dispose ();
                TextFieldBuyAmountB = null;
            }

            if (TextFieldBuyEstimate != null) {
                TextFieldBuyEstimate.Dispose ();
                TextFieldBuyEstimate = null;
            }

            if (TextFieldBuyGasPrice != null) {
                TextFieldBuyGasPrice.Dispose ();
                TextFieldBuyGasPrice = null;
            }

            if (TextFieldBuyLoopSwapCount != null) {
                TextFieldBuyLoopSwapCount.Dispose ();
                TextFieldBuyLoopSwapCount = null;
            }

            if (TextFieldBuyPriceA != null) {
                TextFieldBuyPriceA.Dispose ();
                TextFieldBuyPriceA = null;
            }

            if (TextFieldBuySlippage != null) {
                TextFieldBuySlippage.Dispose ();
                TextFieldBuySlippage = null;
            }

            if (TextFieldChainBalance != null) {
                TextFieldChainBalance.Dispose ();
                TextFieldChainBalance = null;
            }

            if (TextFieldLoopSwapCount != null) {
                TextFieldLoopSwapCount.Dispose ();
                TextFieldLoopSwapCount = null;
            }

            if (TextFieldLPAddress != null) {
                TextFieldLPAddress.Dispose ();
                TextFieldLPAddress = null;
            }

            if (TextFieldPriceRefreshTime != null) {
                TextFieldPriceRefreshTime.Dispose ();
                TextFieldPriceRefreshTime = null;
            }

            if (TextFieldSellAmountA != null) {
                TextFieldSellAmountA.Dispose ();
                TextFieldSellAmountA = null;
            }

            if (TextFieldSellAmountALbl != null) {
                TextFieldSellAmountALbl.Dispose ();
                TextFieldSellAmountALbl = null;
            }

            if (TextFieldSellAmountB != null) {
                TextFieldSellAmountB.Dispose ();
                TextFieldSellAmountB = null;
            }

            if (TextFieldSellEstimate != null) {
                TextFieldSellEstimate.Dispose ();
                TextFieldSellEstimate = null;
            }

            if (TextFieldSellGasPrice != null) {
                TextFieldSellGasPrice.Dispose ();
                TextFieldSellGasPrice = null;
            }

            if (TextFieldSellPriceA != null) {
                TextFieldSellPriceA.Dispose ();
                TextFieldSellPriceA = null;
            }

            if (TextFieldSellSlippage != null) {
                TextFieldSellSlippage.Dispose ();
                TextFieldSellSlippage = null;
            }

            if (TextFieldTokenAPrice != null) {
                TextFieldTokenAPrice.Dispose ();
                TextFieldTokenAPrice = null;
            }

            if (TextFieldTokenAPriceLbl != null) {
                TextFieldTokenAPriceLbl.Dispose ();
                TextFieldTokenAPriceLbl = null;
            }

            if (TextFieldTokenAReserveLbl != null) {
                TextFieldTokenAReserveLbl.Dispose ();
                TextFieldTokenAReserveLbl = null;
            }

            if (TextFieldTokenAReserves != null) {
                TextFieldTokenAReserves.Dispose ();
                TextFieldTokenAReserves = null;
            }

            if (TextFieldTokenBalance != null) {
                TextFieldTokenBalance.Dispose ();
                TextFieldTokenBalance = null;
            }

            if (TextFieldTokenBPrice != null) {
                TextFieldTokenBPrice.Dispose ();
                TextFieldTokenBPrice = null;
            }

            if (TextFieldTokenBPriceLbl != null) {
                TextFieldTokenBPriceLbl.Dispose ();
                TextFieldTokenBPriceLbl = null;
            }

            if (TextFieldTokenBReserveLbl != null) {
                TextFieldTokenBReserveLbl.Dispose ();
                TextFieldTokenBReserveLbl = null;
            }

            if (TextFieldTokenBReserves != null) {
                TextFieldTokenBReserves.Dispose ();
                TextFieldTokenBReserves = null;
            }

            if (TextFieldTotalAccountCount != null) {
                TextFieldTotalAccountCount.Dispose ();
                TextFieldTotalAccountCount = null;
            }

            if (TextFieldUnitDecimalA != null) {
                TextFieldUnitDecimalA.Dispose ();
                TextFieldUnitDecimalA = null;
            }

            if (TextFieldUnitDecimalB != null) {
                TextFieldUnitDecimalB.Dispose ();
                TextFieldUnitDecimalB = null;
            }
        }
    }
}
