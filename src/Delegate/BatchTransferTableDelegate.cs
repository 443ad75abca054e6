/*
 * Table view delegate for transfer lists. It supplies cell views, making fallback views by column
 * identifier when none can be reused. For the "State" column it colours the whole row from the
 * State of the item at that index. The public arrayType picks whether the shared array is read as
 * AccountModel (0) or LPPutUpModel (1).
 */
using System;
using AppKit;
using Foundation;
using Web3Tool.DataModel;

namespace Web3Tool.Delegate
{
    public class BatchTransferTableDelegate: NSTableViewDelegate
    {
        NSMutableArray accountArray;
        /// <summary>
        /// 0 reads rows as AccountModel and 1 as LPPutUpModel; any other value leaves state at 0,
        /// which gets the reddish colour.
        /// </summary>
        public int arrayType = 0;
        public BatchTransferTableDelegate(NSMutableArray accountArray)
        {
            this.accountArray = accountArray;
        }
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            string identifier = tableColumn.Identifier;
            // Reuses a view registered under the column identifier; the fallback creates a text
            // field, button or image view by column name.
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
            // The existing row view is fetched without creating one; its background is the colour
            // target below.
            NSTableRowView rv = tableView.GetRowView(row, false);
            if (identifier == "State")
            {
                NSCell cell = tableColumn.DataCell;

                int state = 0;
                if(this.arrayType ==0)
                {
                    // The row index indexes straight into the array, so the array must stay in
                    // step with the table's row count.
                    AccountModel acc = this.accountArray.GetItem<AccountModel>((nuint)row);
                    state = acc.State;
                }

                if (this.arrayType == 1)
                {
                    LPPutUpModel acc = this.accountArray.GetItem<LPPutUpModel>((nuint)row);
                    state = acc.State;
                }

                
                // -1111 leaves the row background untouched; every other value, known or not, sets
                // a colour.
                if (state != -1111)
                {
                    switch (state)
                    {
                        case -1:
                            rv.BackgroundColor = NSColor.FromRgb(90, 120, 100);
                            break;
                        case -2:
                            rv.BackgroundColor = NSColor.FromRgb(100, 150, 100);
                            break;
                        case 1:
                            rv.BackgroundColor = NSColor.Green;
                            break;
                        case 0:
                            rv.BackgroundColor = NSColor.FromRgb(200, 100, 100);
                            break;
                        default:
                            // Any unlisted state, as well as 0, gets the same reddish colour as
                            // the 0 case.
                            rv.BackgroundColor = NSColor.FromRgb(200, 100, 100);
                            break;
                    }

                   
                }
             
            }
            return result;
        }
    }
}
