/*
 * Reads the first sheet of an .xlsx workbook, whose path is fixed at construction, and writes the
 * text of each existing cell to the console, row by row.
 */
using System;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace Web3Tool.FunClass
{
    public class MSExcelHelper
    {
        string fileName = "";

        public MSExcelHelper(string fileName)
        {
            this.fileName = fileName;
        }
         public bool openExcel()
        {
            var workbook = new XSSFWorkbook(fileName, true);

            // 获取第一个工作表
            ISheet sheet = workbook.GetSheetAt(0);

            // 遍历工作表的行和列
            for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                // LastRowNum is the last row's index, hence the <= above; rows never written come
                // back null and are skipped.
                IRow row = sheet.GetRow(rowIndex);

                if (row != null)
                {
                    // LastCellNum is one past the last cell index, so < stops on the last cell.
                    for (int colIndex = 0; colIndex < row.LastCellNum; colIndex++)
                    {
                        ICell cell = row.GetCell(colIndex);
                        if (cell != null)
                        {
                            // 输出每个单元格的值
                            Console.WriteLine(cell.ToString());
                        }
                    }
                }
            }
            workbook.Close();
            // Returns true whenever it finishes; a missing or unreadable file throws from the
            // workbook constructor instead of returning false.
            return true;
        }
    }
}
