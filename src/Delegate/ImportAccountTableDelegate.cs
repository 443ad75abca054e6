/*
 * Table view delegate for the import-account list. It supplies reusable cell views by column
 * identifier. For the "State" column it colours the row from the AccountModel State at that row:
 * green for 1, system green for 80000, and unchanged otherwise.
 */
using System;
using AppKit;
using Foundation;
using Web3Tool.DataModel;

namespace Web3Tool.Delegate
{
    public class ImportAccountTableDelegate : NSTableViewDelegate
    {
        NSMutableArray accountArray;
        public ImportAccountTableDelegate(NSMutableArray accountArray)
        {
            this.accountArray = accountArray;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            string identifier = tableColumn.Identifier;
            NSView result = tableView.MakeView(identifier, this);

            if (result == null)
            {
                if (identifier == "column1")
                    result = new NSTextField();
                else if (identifier == "column2")
                    result = new NSButton();
                else
                    result = new NSImageView();

                result.Identifier = identifier;
            }
            NSTableRowView rv = tableView.GetRowView(row, false);
            if (identifier == "State")
            {
                NSCell cell = tableColumn.DataCell;
                // Reads the account at the same index as the table row, so the array order must
                // match the rows shown.
                AccountModel acc = this.accountArray.GetItem<AccountModel>((nuint)row);
                if (acc.State == 1)
                {
                    rv.BackgroundColor = NSColor.Green;
                }
                // The two checks are separate, so only states 1 and 80000 change the row colour;
                // all other states keep whatever background the row already had.
                if (acc.State == 80000)
                {
                    rv.BackgroundColor = NSColor.SystemGreen;
                }
                cell.StringValue = "kkkkk";
            }
            return result;
        }


    }
}
