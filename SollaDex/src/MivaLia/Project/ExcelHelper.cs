using System.Data;
using System.IO;
using NPOI.SS.UserModel;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// Reads a sheet of an .xls/.xlsx file as text: row 0 names the columns, the rows after it are the data.
    /// </summary>
    public class ExcelHelper
    {
        private readonly string fileName;

        public ExcelHelper(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Null when the file has no sheet of that index.
        /// </summary>
        public DataTable ExcelToDataTable(int sheetIndex)
        {
            IWorkbook workbook;
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                workbook = WorkbookFactory.Create(fs);
            if (sheetIndex >= workbook.NumberOfSheets)
                return null;
            ISheet sheet = workbook.GetSheetAt(sheetIndex);
            var table = new DataTable();
            int width = 0;
            for (int r = 0; r <= sheet.LastRowNum; r++)
                width = System.Math.Max(width, sheet.GetRow(r)?.LastCellNum ?? 0);
            IRow header = sheet.GetRow(0);
            for (int c = 0; c < width; c++)
            {
                string name = header?.GetCell(c)?.ToString();
                table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? "Column" + c : name);
            }
            for (int r = 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                    continue;
                DataRow dataRow = table.NewRow();
                for (int c = 0; c < width; c++)
                    dataRow[c] = row.GetCell(c)?.ToString() ?? "";
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
