using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Net;
using System.Security;
using ExcelX.ExcelLib;

namespace WPFExcelReport
{
    /// <summary>
    /// The data classes' base: the user's settings, and the commands that go through the report
    /// service client, which runs them on the database.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public ExcelAgent exAgent;
        public string UserID = "        ";
        public string MANDANT = "";
        public string SPRACHKZ = "";
        public string UserGroup = "";
        public string ABPOS = "";

        public BaseFunction()
        {
        }

        public BaseFunction(OracleConnection _myConnection, IntexReptServBLClient _proxy, string userID = "        ")
        {
            OracleDB = _myConnection;
            proxy = _proxy;
            UserID = userID;
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            exAgent = new ExcelAgent();
        }

        /// <summary>
        /// Hands the command's text and its parameters to the report service and returns the data
        /// set it answers; an error is traced and gives an empty data set.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand cmd)
        {
            try
            {
                string[] names = new string[cmd.Parameters.Count];
                object[] values = new object[cmd.Parameters.Count];
                for (int i = 0; i < cmd.Parameters.Count; i++)
                {
                    names[i] = cmd.Parameters[i].ParameterName;
                    values[i] = cmd.Parameters[i].Value;
                }
                return proxy.GetData(cmd.CommandText, names, values);
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                return new DataSet();
            }
        }

        public string Left(string str, int length)
        {
            return str.Length <= length ? str : str.Substring(0, length);
        }

        public string Right(string str, int length)
        {
            return str.Length <= length ? str : str.Substring(str.Length - length);
        }

        /// <summary>
        /// Stores text as the database holds it: the ISO-8859-1 characters of its GB2312 bytes.
        /// </summary>
        public string ConvertGB2312To8859P1(string strContent)
        {
            byte[] tempbyte = System.Text.Encoding.GetEncoding("gb2312").GetBytes(strContent);
            return System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(tempbyte);
        }

        /// <summary>
        /// The user's language and name where mandant, the 8-character user ID and the password
        /// match; no row otherwise.
        /// </summary>
        public DataSet LogIn(string mandant, string userID, SecureString password)
        {
            OracleCommand cmd = OracleDB.CreateCommand();
            cmd.CommandText = "SELECT HRSPRKZ, HRVNAME, HRNNAME FROM HRSTAMM"
                + " WHERE HRMANDANT=:HRMANDANT AND HRBENID=:HRBENID AND HRPWD=:HRPWD";
            cmd.Parameters.Add("HRMANDANT", OracleType.NVarChar).Value = mandant;
            cmd.Parameters.Add("HRBENID", OracleType.Char).Value = userID;
            cmd.Parameters.Add("HRPWD", OracleType.NVarChar).Value = new NetworkCredential("", password).Password;
            return Connect2Proxy(cmd);
        }
    }
}
