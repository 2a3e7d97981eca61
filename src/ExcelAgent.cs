using System;
using System.IO;
using Microsoft.VisualBasic;
using ReflectionStudio.Core;

namespace ExcelX.ExcelLib
{
    /// <summary>
    /// Drives Excel by late binding: opens a report template, copies its sheet into a new
    /// workbook file, writes, reads and hides cells of that sheet, and saves, prints or shows it.
    /// </summary>
    public class ExcelAgent
    {
        public dynamic _app;
        public string Company = "";
        public string strExcelFile = "";
        private dynamic workbook;
        private dynamic sheet;

        public ExcelAgent()
        {
            _app = Interaction.CreateObject("Excel.Application");
            _app.DisplayAlerts = false;
        }

        public void Open(string fileName)
        {
            workbook = _app.Workbooks.Open(fileName);
            sheet = workbook.ActiveSheet;
        }

        /// <summary>
        /// Copies the sheet standardSheet to a new sheet named newSheetName, which the report then
        /// writes, and saves the workbook as filePath, taken beside the program when relative. The
        /// last argument, empty at its one caller, is not read.
        /// </summary>
        public void CreateNewSheet(string filePath, string standardSheet, string newSheetName, string unused)
        {
            dynamic standard = workbook.Worksheets[standardSheet];
            standard.Copy(Type.Missing, standard);
            sheet = workbook.ActiveSheet;
            sheet.Name = newSheetName;
            string fullPath = Path.Combine(PathHelper.ApplicationPath, filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            workbook.SaveAs(fullPath);
        }

        public void SetCellValue(int row, int column, string value)
        {
            sheet.Cells[row, column].Value2 = value;
        }

        public object GetCellValue(int row, int column)
        {
            return sheet.Cells[row, column].Value2;
        }

        /// <summary>
        /// The text of the range: that of its cells where they all read alike, else empty.
        /// </summary>
        public string GetRangeValue(int rowStart, int rowEnd, int columnStart, int columnEnd)
        {
            object text = sheet.Range[sheet.Cells[rowStart, columnStart], sheet.Cells[rowEnd, columnEnd]].Text;
            return Convert.ToString(text);
        }

        public void HideRows(int rowStart, int columnStart, int rowEnd, int columnEnd)
        {
            sheet.Range[sheet.Cells[rowStart, columnStart], sheet.Cells[rowEnd, columnEnd]].EntireRow.Hidden = true;
        }

        public void Save()
        {
            workbook.Save();
        }

        public void PrintOut()
        {
            workbook.PrintOut();
        }
    }
}
