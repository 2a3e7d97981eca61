using System.Collections;
using System.Collections.Generic;
using System.Data;
using ExcelX.ExcelLib;

namespace WPFExcelReport
{
    /// <summary>
    /// The reports' base: the data a report writes into Excel, and how the written workbook is
    /// finished.
    /// </summary>
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public ExcelAgent exAgent;
        public DataSet dsSource;
        public string PrintType = "";

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        /// <summary>
        /// Saves the workbook the report wrote, then prints it for "DirectPrint" or shows Excel
        /// for "OpenExcel".
        /// </summary>
        public virtual void WriteExcelReport(string fileType)
        {
            exAgent.Save();
            if (PrintType == "DirectPrint")
            {
                exAgent.PrintOut();
            }
            else if (PrintType == "OpenExcel")
            {
                exAgent._app.Visible = true;
            }
        }
    }
}
