using Foundation;

namespace Web3Tool.SubView
{
    [Register("SubViewCreateAccountController")]
    partial class SubViewCreateAccountController
    {
        [Outlet]
        AppKit.NSComboBox ComboBoxChain { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldCount { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldName { get; set; }

        [Outlet]
        AppKit.NSTextField TextFieldRemark { get; set; }

        [Action("ButtonCreateAccount_Action:")]
        partial void ButtonCreateAccount_Action(AppKit.NSButton sender);

        [Action("TableButtonCopyPrivateKey_Action:")]
        partial void TableButtonCopyPrivateKey_Action(AppKit.NSButton sender);

        [Action("TableButtonDelete_Action:")]
        partial void TableButtonDelete_Action(AppKit.NSButton sender);

        [Action("TableButtonUpdate_Action:")]
        partial void TableButtonUpdate_Action(AppKit.NSButton sender);

        void ReleaseDesignerOutlets()
        {
            if (ComboBoxChain != null)
            {
                ComboBoxChain.Dispose();
                ComboBoxChain = null;
            }

            if (TextFieldCount != null)
            {
                TextFieldCount.Dispose();
                TextFieldCount = null;
            }

            if (TextFieldName != null)
            {
                TextFieldName.Dispose();
                TextFieldName = null;
            }

            if (TextFieldRemark != null)
            {
                TextFieldRemark.Dispose();
                TextFieldRemark = null;
            }
        }
    }
}
