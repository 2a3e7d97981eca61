// Stand-in for Excel, which cannot be had here: Microsoft.VisualBasic's CreateObject("Excel.Application")
// gives this class where no Excel is installed. It does on .xls files, with NPOI, the work that
// ExcelAgent asks of Excel. Printing, showing and quitting touch no device: the saved file stays as it is.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelStub
{
    [ProgId("Excel.Application")]
    public class ExcelApplication
    {
        public bool Visible;
        public bool DisplayAlerts = true;
        public Workbooks Workbooks = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string fileName)
        {
            return new Workbook(fileName);
        }
    }

    public class Workbook
    {
        private readonly HSSFWorkbook book;
        private string fileName;

        public Workbook(string fileName)
        {
            this.fileName = fileName;
            using (FileStream stream = File.OpenRead(fileName))
            {
                book = new HSSFWorkbook(stream);
            }
        }

        public Worksheet ActiveSheet
        {
            get { return new Worksheet(book, book.GetSheetAt(book.ActiveSheetIndex)); }
        }

        public Worksheets Worksheets
        {
            get { return new Worksheets(book); }
        }

        public void SaveAs(string fileName)
        {
            this.fileName = fileName;
            Save();
        }

        public void Save()
        {
            using (FileStream stream = File.Create(fileName))
            {
                book.Write(stream);
            }
        }

        public void PrintOut()
        {
        }
    }

    public class Worksheets
    {
        private readonly HSSFWorkbook book;

        public Worksheets(HSSFWorkbook book)
        {
            this.book = book;
        }

        public Worksheet this[string name]
        {
            // A name with no sheet gives a Worksheet around null in this stub, which fails only at
            // its first use, unlike Excel, which throws at this lookup.
            get { return new Worksheet(book, book.GetSheet(name)); }
        }
    }

    public class Worksheet
    {
        private readonly HSSFWorkbook book;
        private readonly ISheet sheet;

        public Worksheet(HSSFWorkbook book, ISheet sheet)
        {
            this.book = book;
            this.sheet = sheet;
        }

        public string Name
        {
            set { book.SetSheetName(book.GetSheetIndex(sheet), value); }
        }

        /// <summary>
        /// Copies the sheet to stand after the sheet after, and makes the copy the active sheet.
        /// </summary>
        public void Copy(object before, Worksheet after)
        {
            // The before argument is ignored in this stub and the copy always goes right after
            // after, unlike Excel, which puts it before before when that is given.
            ISheet copy = book.CloneSheet(book.GetSheetIndex(sheet));
            int index = book.GetSheetIndex(after.sheet) + 1;
            book.SetSheetOrder(copy.SheetName, index);
            book.SetActiveSheet(index);
        }

        public Cells Cells
        {
            get { return new Cells(sheet); }
        }

        public Ranges Range
        {
            get { return new Ranges(); }
        }
    }

    public class Cells
    {
        private readonly ISheet sheet;

        public Cells(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[int row, int column]
        {
            get { return new Range(sheet, row, column, row, column); }
        }
    }

    public class Ranges
    {
        public Range this[Range first, Range last]
        {
            get { return new Range(first.Sheet, first.FirstRow, first.FirstColumn, last.LastRow, last.LastColumn); }
        }
    }

    /// <summary>
    /// Cells from FirstRow, FirstColumn to LastRow, LastColumn, counted from 1 as in Excel.
    /// </summary>
    public class Range
    {
        public readonly ISheet Sheet;
        public readonly int FirstRow, FirstColumn, LastRow, LastColumn;

        public Range(ISheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            Sheet = sheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public object Value2
        {
            get
            {
                ICell cell = Cell(FirstRow, FirstColumn, false);
                if (cell == null || cell.CellType == CellType.Blank)
                {
                    return null;
                }
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue;
                }
                return new DataFormatter().FormatCellValue(cell);
            }
            // Every value is stored as text in this stub, so "12" stays a text cell, unlike Excel,
            // which turns a number-like string set to Value2 into a number.
            set { Cell(FirstRow, FirstColumn, true).SetCellValue(Convert.ToString(value)); }
        }

        /// <summary>
        /// The text of the cells where they all read alike, else null.
        /// </summary>
        public object Text
        {
            get
            {
                DataFormatter formatter = new DataFormatter();
                string text = null;
                for (int row = FirstRow; row <= LastRow; row++)
                {
                    for (int column = FirstColumn; column <= LastColumn; column++)
                    {
                        string cellText = formatter.FormatCellValue(Cell(row, column, false));
                        if (text != null && text != cellText)
                        {
                            return null;
                        }
                        text = cellText;
                    }
                }
                return text;
            }
        }

        public Range EntireRow
        {
            get { return new Range(Sheet, FirstRow, 1, LastRow, 256); }
        }

        public bool Hidden
        {
            set
            {
                for (int row = FirstRow; row <= LastRow; row++)
                {
                    (Sheet.GetRow(row - 1) ?? Sheet.CreateRow(row - 1)).ZeroHeight = value;
                }
            }
        }

        private ICell Cell(int row, int column, bool create)
        {
            IRow sheetRow = Sheet.GetRow(row - 1);
            if (sheetRow == null && create)
            {
                sheetRow = Sheet.CreateRow(row - 1);
            }
            ICell cell = sheetRow == null ? null : sheetRow.GetCell(column - 1);
            if (cell == null && create)
            {
                cell = sheetRow.CreateCell(column - 1);
            }
            return cell;
        }
    }
}
