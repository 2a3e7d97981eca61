/*
 * Builds a daily inventory workbook by opening a fixed template, creating a sheet named after
 * today's date, and filling it from two tables of the source data set. WriteExcelReport drives the
 * sequence: it opens the template, creates the sheet, calls FillInExcelData and then hands off to
 * the base report. FillInExcelData writes one table at a caller-chosen origin and the other at a
 * fixed lower block. It then calls HideNullRows, which hides rows whose two value columns read
 * "0".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using ReflectionStudio.Core;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class VKPOSReport: BaseReport
    {
        public VKPOSReport()
            : base()
        {
        }
        private string strCompany    = "ZENVAREL";
        private string strExcelFile  = "";
        private string Standard      = "VKPOS";
        /// <summary>
        /// Reads the Company and ExcelFile entries from the parameter dictionary, so both keys must
        /// be present.
        /// </summary>
        public VKPOSReport(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            strCompany     = dicParamater["Company"].ToString().Trim();
            strExcelFile   = dicParamater["ExcelFile"].ToString().Trim();
            // This overrides the ExcelFile parameter read just above, so the template is always
            // ZENVAREL\ZENVARELInventory.xls.
            strExcelFile = "ZENVAREL\\ZENVARELInventory.xls";
            // These column names set the order of the WBBEW block that FillInExcelData writes from
            // column 1 onward.
            columns.Add("WBEWBUCHDAT");
            columns.Add("WBEWBUCHUHR");
            columns.Add("FACTORY");
            columns.Add("ARTICLE");
            columns.Add("WBBDPART");
            columns.Add("WBEWMTR");
            columns.Add("PCNUM");
        }
        public void FillInExcelData(System.Collections.ArrayList columns, DataSet setSoruce, int xStart = 2, int yStart = 1)
        {
            try
            {
                int xRow                               = xStart;
                int yColumn                            = yStart;
                // Every column of WGFSUM is written, in table order, from (xStart, yStart) on.
                // With the call in WriteExcelReport, a three-column table fills columns 3 to 5,
                // starting at row 5.
                DataTable dtDetail                     = setSoruce.Tables["WGFSUM"];
                foreach (DataRow dr in dtDetail.Rows)
                {
                    yColumn                            = yStart;
                    foreach(DataColumn dc in dtDetail.Columns)
                    {
                        exAgent.SetCellValue(xRow , yColumn , dr[dc.ColumnName].ToString());
                        yColumn ++;
                    }
                    xRow       ++;
                }

                // The WBBEW block always starts at row 505, column 1, whatever xStart and yStart
                // were passed.
                xRow        = 505;
                yStart      = 1;
                dtDetail    = setSoruce.Tables["WBBEW"];
                foreach(DataRow dr in dtDetail.Rows)
                {
                    yColumn    = yStart;
                    foreach(string col in columns)
                    {
                        exAgent.SetCellValue(xRow , yColumn , dr[col].ToString());
                        yColumn ++;
                    }
                    xRow       ++;
                }
                // Runs only after both blocks are written. Any exception is logged, and the rest
                // of the filling is skipped.
                HideNullRows();
            }
            catch(Exception ex)
            {
                Tracer.Error(ex.StackTrace , ex);
            }
        }

        private void HideNullRows()
        {
            try
            {
                int hideRowStart    = 1;
                int hideRowEnd      = 1;

                object   obj        = exAgent.GetCellValue(1, 1);
                hideRowStart         = 5;
                hideRowEnd           = 500;
                int Column           = 6;
                int Column2          = 7;
                // Rows 5 to 500 inclusive are scanned, which matches where the WGFSUM block
                // starts.
                for(int i = hideRowStart; i <= hideRowEnd; i++)
                {
                    obj              = exAgent.GetRangeValue(i, i, Column, Column2).Trim();
                    // Columns 6 and 7 are read together and trimmed. A row is hidden only when
                    // that text is exactly "0".
                    if ((string)obj  == "0")
                    {
                        exAgent.HideRows(i , Column , i , Column2);
                    }
                }
            }
            catch(Exception ex)
            {
                Tracer.Error(ex.StackTrace , ex);
            }
        }


        public override void WriteExcelReport(string fileType)
        {
            string exFilePath                      = "";

            // Setting the template here means the parameterless constructor uses the same file
            // too.
            strExcelFile                           = "ZENVAREL\\ZENVARELInventory.xls";
            string fileName                        = Path.Combine(PathHelper.ApplicationPath, @"Report\" + strExcelFile);
            exAgent.Open(fileName);
            exAgent.Company                        = strCompany;
            exAgent.strExcelFile                   = strExcelFile;

            string strNewSheetName                 ;
            // Month and day are padded to two digits. For example, month 3, day 7 gives "03" and
            // "07", so the name sorts as yyyyMMdd.
            strNewSheetName                        = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
            exFilePath                             = @"Warehouse\每日成品布进仓" + strNewSheetName + ".xls";
            exAgent.CreateNewSheet(exFilePath , Standard , strNewSheetName, "");
            // The template must already be open and the sheet created before this call, because
            // the cells are written into that sheet.
            FillInExcelData(this.columns, this.dsSource, 5, 3);
            base.WriteExcelReport(fileType);
        }
    }
}
