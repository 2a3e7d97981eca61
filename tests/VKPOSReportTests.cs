/*
 * Checks that the report, joined as the screen joins it, saves a copy of the template sheet named
 * by today's date, writes both source tables into it, hides its zero rows and shows Excel. The
 * test fills dsSource itself, hands the report the data object's ExcelAgent, and reads the saved
 * .xls back with NPOI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WPFExcelReport;
using Xunit;

public class VKPOSReportTests
{
    /// <summary>
    /// Each string array is one row, its values in the order of columns; every column holds
    /// strings.
    /// </summary>
    private static DataTable Table(string name, string[] columns, params string[][] rows)
    {
        DataTable table = new DataTable(name);
        foreach (string column in columns)
        {
            table.Columns.Add(column);
        }
        foreach (string[] row in rows)
        {
            table.Rows.Add(row);
        }
        return table;
    }

    private static string Text(ISheet sheet, int row, int column)
    {
        // Counts row and column from 1, as ExcelAgent does; a row never written gives a null
        // reference here.
        return new DataFormatter().FormatCellValue(sheet.GetRow(row - 1).GetCell(column - 1));
    }

    [Fact]
    public void PreviewSavesTheDaysSheetFilledWithTheZeroRowsHidden()
    {
        // The start's parameters, and the report joined as VKPOS.GenerateReport joins it.
        Dictionary<string, object> dicParamater = new Dictionary<string, object>
        {
            { "OracleDB", new OracleConnection() },
            { "proxy", new IntexReptServBLClient(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")) },
            { "User", "" }, { "Pwd", "" }, { "Company", "ZENVAREL" }, { "ExcelFile", "ZENVAREL\\ZENVARELInventory.xls" }
        };
        VKPOSData dataX = new VKPOSData(dicParamater);
        // Cleared first so the last assert proves that WriteExcelReport's OpenExcel branch set it.
        dataX.exAgent._app.Visible = false;
        VKPOSReport report = new VKPOSReport(dicParamater);
        DataSet source = new DataSet();
        source.Tables.Add(Table("WGFSUM", new[] { "ARTICLE", "COLOR", "PIECES", "METRES", "ROLLS" },
            new[] { "P4001", "藏青", "12", "1200", "12" },
            new[] { "P4002", "大红", "4", "0", "0" },
            new[] { "P4003", "大红", "0", "0", "3" }));
        source.Tables.Add(Table("WBBEW", new[] { "PCNUM", "WBEWBUCHDAT", "WBEWBUCHUHR", "FACTORY", "ARTICLE", "WBBDPART", "WBEWMTR", "NOTE" },
            new[] { "2", "20261213", "0930", "F1", "P4001", "A", "600", "not listed" }));
        report.dsSource = source;
        report.PrintType = "OpenExcel";
        report.exAgent = dataX.exAgent;
        report.WriteExcelReport("EXCEL");

        string day = DateTime.Now.ToString("yyyyMMdd");
        string saved = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Warehouse", "每日成品布进仓" + day + ".xls");
        ISheet sheet;
        using (FileStream stream = File.OpenRead(saved))
        {
            sheet = new HSSFWorkbook(stream).GetSheet(day);
        }
        Assert.Equal(new[] { "P4001", "藏青", "12", "1200", "12" }, Enumerable.Range(3, 5).Select(c => Text(sheet, 5, c)));
        Assert.Equal("P4003", Text(sheet, 7, 3));
        // The one WBBEW row is expected at row 505 with PCNUM moved to column 7 and column 8 left
        // empty, so NOTE is not written.
        Assert.Equal(new[] { "20261213", "0930", "F1", "P4001", "A", "600", "2", "" }, Enumerable.Range(1, 8).Select(c => Text(sheet, 505, c)));
        // Rows 5 to 7 hold P4001, P4002 and P4003; only P4002, with 0 metres and 0 rolls, is
        // expected hidden.
        Assert.Equal(new[] { false, true, false }, Enumerable.Range(5, 3).Select(r => sheet.GetRow(r - 1).ZeroHeight));
        Assert.True(report.exAgent._app.Visible);
    }
}
