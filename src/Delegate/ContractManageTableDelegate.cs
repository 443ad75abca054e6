/*
 * Table view delegate for the contract list. It supplies reusable or newly made cell views by
 * column identifier, and for the "Remark" column it sets text on the column's shared data cell.
 * Cell tracking is left to the base behaviour.
 */
using System;
using AppKit;
using CoreAnimation;
using Foundation;
using Web3Tool.DataModel;

namespace Web3Tool.Delegate
{
    public class ContractManageTableDelegate : NSTableViewDelegate
    {

     

        NSMutableArray contractArray;
        public ContractManageTableDelegate(NSMutableArray contractArray)
        {
            this.contractArray = contractArray;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            string identifier = tableColumn.Identifier;
            // Makes a reused view if one exists; otherwise picks a view type by column name and
            // tags it with the identifier so it can be reused.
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
            if (identifier == "Remark")
            {
                // DataCell is the column's single template cell, so text written here applies to
                // the column as a whole, not only this row.
                NSCell cell = tableColumn.DataCell;
                ContractModel con = this.contractArray.GetItem<ContractModel>((nuint)row);
                cell.StringValue = "kkkkk";
            }
            return result;
        }




        /// <summary>
        /// Defers fully to the base class, so tracking behaves as if this override were absent.
        /// </summary>
        public override bool ShouldTrackCell(NSTableView tableView, NSCell cell, NSTableColumn tableColumn, nint row)
        {
          

            return base.ShouldTrackCell(tableView, cell, tableColumn, row);
        }





    }

}
