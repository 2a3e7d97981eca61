using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.OracleClient;
using System.IO;
using System.Windows;
using ReflectionStudio.Core;

namespace WPFExcelReport
{
    /// <summary>
    /// The start: sets up the sales order screen with the parameters of App.config and shows it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            // Only a command factory: the report service runs the commands.
            dicParamater["OracleDB"] = new OracleConnection(settings["OracleDB"]);
            dicParamater["proxy"] = new IntexReptServBLClient(Path.Combine(PathHelper.ApplicationPath, settings["IntexDB"]));
            dicParamater["User"] = settings["User"];
            dicParamater["Pwd"] = settings["Pwd"];
            dicParamater["Company"] = settings["Company"];
            dicParamater["ExcelFile"] = settings["ExcelFile"];
            VKPOS document = new VKPOS();
            document.SetUp(dicParamater);
            new Application().Run(new Window { Title = document.Title, Content = document });
        }
    }
}
