/*
 * Loads a sales order header (VKKOPF) and its positions (VKPOS) through the base class's
 * Connect2Proxy, re-decodes Chinese text columns, and attaches free-text lines from TXTIND/TXTKON
 * to each position row. GetData is the entry point: it calls GetVKKOPF, then GetVKPOS for each
 * header row, then GetVKTXT for the header text, which it copies onto every position row. GetVKTXT
 * can call InsertTXTIND to create a missing text index, and InsertTXTIND calls GetVKTXT back with
 * creation switched off. UpdateTXTKON writes edited lines back through InsertTXTKON, and ListVKPOS
 * sorts positions into tables by which stamp lines are filled. The checkVK07 field decides whether
 * the read paths may create text indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using ReflectionStudio.Core.Events ;
using System.Windows.Controls;
using System.Data.OracleClient ;
namespace WPFExcelReport
{
    public class   VKPOSData:BaseFunction 
    {
       
        /// <summary>
        /// Passed as flagCreate to GetVKTXT by GetVKPOS and GetData, so while it is true, reading
        /// an order that has no TXTIND row inserts one in the database and updates the order's
        /// BESTTEXT flag.
        /// </summary>
        public bool  checkVK07   = true;
        public VKPOSData  ()
        :base ()
        {
        }
        /// <summary>
        /// The connection, proxy and user id all go to BaseFunction; UserID is later written into
        /// new TXTIND rows.
        /// </summary>
        public VKPOSData(OracleConnection   _myConnection, IntexReptServBLClient   _proxy,  string  userID= "        ")
          : base (  _myConnection,   _proxy,    userID)
        { 

      
        }
        public VKPOSData(Dictionary<string, object> DicGlobalPara)
          : base(DicGlobalPara)
        {
        }
     
        //读取服务器的数据
        public DataSet GetVKKOPF(DataRow dwVKKOPF)
        {
            // Returned as is when the proxy yields no table or the query throws, because the
            // exception is only logged; callers then get a DataSet with no "VKKOPF" table.
            DataSet dsResult = new DataSet ();
            DataSet dsDestination = new DataSet();
          
            DataTable dtDestination = null;

            try
            {
               
                OracleCommand cmd = OracleDB .CreateCommand();
                // Selects one order header by mandant, AUFKRS and AUFLFD, restricted to VKKSA of
                // two spaces. The left join to KDSTAMM keeps a header that has no customer master
                // row, and KDKUNDNA is then null.
                cmd.CommandText = "SELECT  VKKMANDANT , VKKAUFKRS,VKKAUFLFD,  VKKKUNDNR,KDKUNDNA, VKKVB,VKKORDER,VKKSACHBE,VKKBESTNR ,VKKVERSART,VKKSPED"
                  +" FROM VKKOPF K LEFT JOIN KDSTAMM ON VKKKUNDNR=KDKUNDNR AND VKKMANDANT=KDMANDANT " 
                  + " WHERE VKKMANDANT=:VKKMANDANT AND VKKAUFKRS=:VKKAUFKRS AND VKKAUFLFD=:VKKAUFLFD AND VKKSA = '  ' "
                  + "ORDER BY 1,2,3,4";

                // The key values come from the passed row's VKK columns; a DBNull there becomes an
                // empty string through ToString.
                cmd.Parameters.Add("VKKMANDANT", OracleType.NVarChar).Value = dwVKKOPF["VKKMANDANT"].ToString();
                cmd.Parameters.Add("VKKAUFKRS", OracleType.NVarChar).Value = dwVKKOPF["VKKAUFKRS"].ToString();
                cmd.Parameters.Add("VKKAUFLFD", OracleType.NVarChar).Value = dwVKKOPF["VKKAUFLFD"].ToString();
                //服务器远程数据库
                dsDestination  = this.Connect2Proxy(cmd);
                if (dsDestination.Tables.Count > 0)
                {
                    dtDestination = dsDestination.Tables[0];
                    //修改本地表名称
                    dtDestination.TableName = "VKKOPF";
                    byte[] tempbyte;
                    string strContent;
                    string fieldName = "";
                    bool flagCustomer = false;
                    //内码转换：非unicode保存的汉字，通过 GetBytes（ISO-8859-1）--GetString（GB2312）转换
                    foreach (DataRow myItem in dtDestination.Rows)
                    {
                        // Set for any row at all, so the message below appears only when the query
                        // returned no header rows.
                        flagCustomer = true;
                        //服务器的代码转换成本地化代码
                         fieldName = "KDKUNDNA";
                        //由原来的Unicode转变成GB2312的内码
                         tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        // Each character of the trimmed string becomes one byte under ISO-8859-1,
                        // and those bytes are decoded as GB2312, so two stored Latin-1 characters
                        // turn into one double-byte Chinese character. Trailing pad spaces are
                        // removed first by Trim.
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;

                    }
                    if (!flagCustomer)
                    {
                        // A modal box, shown only for an empty result; the empty table is still
                        // merged and returned.
                        MessageBox.Show("请输入正确的销售单号码");
                    }
                    //远程数据库表合并到本表
                    dsResult.Merge(dsDestination);
                }
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
            return dsResult;
        }

        /// <summary>
        /// Expects a VKKOPF row, such as one from GetVKKOPF, and returns a "VKPOS" table with one
        /// row per active position. Each row carries its decoded text fields, the text index in
        /// PTXTIPIND and the position text lines in PVKTTXT01 to PVKTTXT35.
        /// </summary>
        public DataSet GetVKPOS(DataRow dwVKKOPF)
        {
            DataSet dsResult = new DataSet();
            DataSet   dsDestination = new DataSet();

            DataTable dtDestination = null;

            try
            {

                OracleCommand cmd = OracleDB.CreateCommand();
                // Joins positions to their header and customer, and to two SDDAT lookups keyed by
                // substrings of SDKEY: characters 1–2 must equal the mandant, 3–5 the AUFMART or
                // VERPART code, and character 24 must be 'V'. VKPMENGE1 is scaled by 0.01 and
                // rounded, so 12345 becomes 123. KTXTIPIND, PTXTIPIND and the seventy empty
                // KVKTTXT/PVKTTXT columns are placeholders that later code fills by column name.
                cmd.CommandText = "SELECT VKPMANDANT,KDNAME1,VKKBESTNR,VKKBESTDAT ,VKPAUFKRS ,VKPAUFLFD,VKPAUFPOS,VKPSA,VKPEZEIT,"
                    + "VKPAENDBEN,VKPAUFMART,VKPVERPART,VKPAENDDAT,VKPNEUBEN,VKPNEUDAT,VKPPOSTYP,VKPARTST,VKPKOLL,VKPART,"
                    + "VKPFARBE,VKPKDFARBNR,SUBSTR(M.SDDATEN,2,10) AS VKPVERPART,SUBSTR(P.SDDATEN,2,10) AS VKPVERPART,VKPKDARTNR,VKPKDBEZ,ROUND(VKPMENGE1*0.01,0) AS VKPMENGE1,"
                    + "VKPMEEH,VKPMEEHFKT,VKPMENGE1T1,VKPMENGE1T2,VKPLIEFTERM,0 AS KTXTIPIND ,0 AS PTXTIPIND"
                    +",'' as KVKTTXT01,'' as KVKTTXT02,'' as KVKTTXT03,'' as KVKTTXT04,'' as KVKTTXT05,'' as KVKTTXT06,'' as KVKTTXT07,'' as KVKTTXT08,'' as KVKTTXT09,'' as KVKTTXT10"
                    +",'' as KVKTTXT11,'' as KVKTTXT12,'' as KVKTTXT13,'' as KVKTTXT14,'' as KVKTTXT15,'' as KVKTTXT16,'' as KVKTTXT17,'' as KVKTTXT18,'' as KVKTTXT19,'' as KVKTTXT20"
                    + ",'' as KVKTTXT21,'' as KVKTTXT22,'' as KVKTTXT23,'' as KVKTTXT24,'' as KVKTTXT25,'' as KVKTTXT26,'' as KVKTTXT27,'' as KVKTTXT28,'' as KVKTTXT29,'' as KVKTTXT30"
                    + ",'' as KVKTTXT31,'' as KVKTTXT32,'' as KVKTTXT33,'' as KVKTTXT34,'' as KVKTTXT35,"
                     + "'' as PVKTTXT01,'' as PVKTTXT02,'' as PVKTTXT03,'' as PVKTTXT04,'' as PVKTTXT05,'' as PVKTTXT06,'' as PVKTTXT07,'' as PVKTTXT08,'' as PVKTTXT09,'' as PVKTTXT10"
                    + ",'' as PVKTTXT11,'' as PVKTTXT12,'' as PVKTTXT13,'' as PVKTTXT14,'' as PVKTTXT15,'' as PVKTTXT16,'' as PVKTTXT17,'' as PVKTTXT18,'' as PVKTTXT19,'' as PVKTTXT20"
                    + ",'' as PVKTTXT21,'' as PVKTTXT22,'' as PVKTTXT23,'' as PVKTTXT24,'' as PVKTTXT25,'' as PVKTTXT26,'' as PVKTTXT27,'' as PVKTTXT28,'' as PVKTTXT29,'' as PVKTTXT30"
                    + ",'' as PVKTTXT31,'' as PVKTTXT32,'' as PVKTTXT33,'' as PVKTTXT34,'' as PVKTTXT35"
                    + " FROM VKPOS P JOIN VKKOPF ON "
                    + " VKPMANDANT = VKKMANDANT AND VKPAUFKRS = VKKAUFKRS AND VKPAUFLFD = VKKAUFLFD LEFT JOIN KDSTAMM "
                    + " ON VKKKUNDNR=KDKUNDNR AND VKKMANDANT=KDMANDANT LEFT JOIN SDDAT M ON VKPMANDANT = SUBSTR(M.SDKEY,1,2) "
                    + " AND VKPAUFMART = SUBSTR(M.SDKEY,3,3) AND M.SDSA = '0114' AND SUBSTR(M.SDKEY,24,1) = 'V'"
                    + " LEFT JOIN SDDAT P ON VKPMANDANT = SUBSTR(P.SDKEY,1,2) "
                    + " AND VKPVERPART = SUBSTR(P.SDKEY,3,3) AND P.SDSA = '0209' AND SUBSTR(P.SDKEY,24,1) = 'V' "
                    + "  WHERE VKPMANDANT=:VKPMANDANT AND VKPSA='  ' AND VKKSA = '  ' AND VKPAUFKRS=:VKPAUFKRS AND VKPAUFLFD=:VKPAUFLFD"
                    ;

                // Parameter names are the VKP ones used in the WHERE clause, but the values are
                // read from the header row's VKK columns.
                cmd.Parameters.Add("VKPMANDANT", OracleType.NVarChar).Value = dwVKKOPF["VKKMANDANT"].ToString();
                cmd.Parameters.Add("VKPAUFKRS", OracleType.NVarChar).Value = dwVKKOPF["VKKAUFKRS"].ToString();
                cmd.Parameters.Add("VKPAUFLFD", OracleType.NVarChar).Value = dwVKKOPF["VKKAUFLFD"].ToString();
                //服务器远程数据库
                dsDestination = this.Connect2Proxy(cmd);
                if (dsDestination.Tables.Count > 0)
                {
                    dtDestination = dsDestination.Tables[0];
                    //修改本地表名称
                    dtDestination.TableName = "VKPOS";
                    byte[] tempbyte;
                    string strContent;
                    string fieldName = "";
                    DataSet dsTXT ;
                    //内码转换：非unicode保存的汉字，通过 GetBytes（ISO-8859-1）--GetString（GB2312）转换
                    foreach (DataRow myItem in dtDestination.Rows)
                    {
                 
                        //由原来的Unicode转变成GB2312的内码
                        fieldName = "VKPFARBE";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        fieldName = "KDNAME1";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        fieldName = "VKPKDFARBNR";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        fieldName = "VKPKDARTNR";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        fieldName = "VKPKDBEZ";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;

                        // The text request uses this position's AUFKRS, AUFLFD and AUFPOS. When
                        // checkVK07 is true and no index exists, InsertTXTIND creates one and
                        // writes PTXTIPIND straight into myItem.
                        dsTXT=  GetVKTXT(myItem, "BEST",checkVK07  );
                        foreach (DataRow rowItem in dsTXT.Tables["TXTIND"].Rows)
                        {
                            // If several index rows match, the last one's TXTIPIND wins.
                            myItem["PTXTIPIND"] = rowItem["TXTIPIND"];
                        }
                        foreach (DataRow rowItem in dsTXT.Tables["TXTKON"].Rows)
                        {
                            int i = Convert.ToInt32( rowItem["TXTKPOS"].ToString().Trim())/10;
                            string sidx =Right (  "0" +i.ToString() , 2);
                            string sname =Left( "PVKTTXT"+sidx,9);
                            myItem[sname] = rowItem["TXTKTEXT"];
                            // Set again from the text row, because TXTKON rows also carry the
                            // index they were joined under.
                            myItem["PTXTIPIND"] = rowItem["TXTIPIND"];
                        }

                     }
                    //远程数据库表合并到本表
                    dsResult.Merge(dsDestination);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one inside a single row's text lookup, discards all
                // rows, because dsResult is merged only after the loop finishes.
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
            return dsResult;
        }


       /// <summary>
        /// 根据VKPOS 的 表头获取备注
       /// </summary>
       /// <param name="dwVKPOS"></param>
       /// <param name="type"></param>
        /// <param name="flagCreate"></param>
       /// <returns></returns>
        public DataSet GetVKTXT(DataRow dwVKPOS, string type = "BEST",bool flagCreate  = true)
        {
            // The returned set holds a "TXTIND" table and, when the second query runs, a "TXTKON"
            // table; GetVKPOS and GetData read these by name.
            DataSet dsResult = new DataSet ();
            DataSet dsDestination = new DataSet();

            DataTable dtDestination = null;
            string aukrs = dwVKPOS["VKPAUFKRS"].ToString().Trim();
            string aulfd = dwVKPOS["VKPAUFLFD"].ToString().Trim();
            string aupos = dwVKPOS["VKPAUFPOS"].ToString().Trim();
            // The text id is trimmed AUFKRS + AUFLFD + AUFPOS followed by the type and a run of
            // spaces. For example, "AB", "123456" and "010" with "BEST" give "AB123456010BEST"
            // plus padding, which is bound as Char so it can match the fixed-width TXTISIND
            // column.
            string vkaid = aukrs + aulfd + aupos;
            string textid = vkaid + type + "                                             ";
            
            try
            {
               
                OracleCommand cmd = OracleDB.CreateCommand();
                // Finds the text index row of kind 'VKT' for this mandant and text id.
                cmd.CommandText = "SELECT * FROM TXTIND "
                    + " WHERE TXTIMANDANT=:TXTIMANDANT AND TXTITXTART='VKT' AND TXTISIND = :TXTISIND "
                  +"ORDER BY 1,2,3,4";


                cmd.Parameters.Add("TXTIMANDANT", OracleType.NVarChar).Value = dwVKPOS["VKPMANDANT"].ToString();
                cmd.Parameters.Add("TXTISIND", OracleType.Char).Value = textid;
                //服务器远程数据库
                dsDestination = this.Connect2Proxy(cmd);
                // With no table from the proxy, the method returns an empty set, without the
                // TXTIND and TXTKON tables.
                if (dsDestination.Tables.Count == 0)
                { return dsResult; }
                dtDestination = dsDestination.Tables[0];
                dtDestination.TableName = "TXTIND";
                //远程数据库表合并到本表
                if ((dtDestination.Rows.Count == 0))
                {
                    // With no index row and creation allowed, InsertTXTIND creates the row and
                    // returns its own GetVKTXT result, made with flagCreate false so it cannot
                    // loop. With creation off, control falls through and the second query returns
                    // an empty TXTKON.
                    if (flagCreate)
                    {
                        dsDestination = InsertTXTIND(dwVKPOS);
                        dsResult.Merge(dsDestination);
                        return dsResult;
                    }
                }
                dsResult.Merge(dsDestination);
                cmd = OracleDB.CreateCommand();
                // Joins the index to its lines through TXTIPIND = TXTKPIND. The sort by TXTKPOS,
                // the fourth column, delivers the lines in order.
                cmd.CommandText = "SELECT TXTISIND,TXTIPIND,TXTKPIND,TXTKPOS,TXTKTEXT FROM TXTIND T JOIN TXTKON "
                      + "ON TXTIMANDANT=TXTKMANDANT AND  TXTIPIND=TXTKPIND "
                      + "WHERE TXTIMANDANT=:TXTIMANDANT AND TXTITXTART='VKT' AND TXTISIND = :TXTISIND "
                      + "ORDER BY 1,2,3,4";
                // A fresh command is used, so the same two parameters are added again.
                cmd.Parameters.Add("TXTIMANDANT", OracleType.NVarChar).Value = dwVKPOS["VKPMANDANT"].ToString();
                cmd.Parameters.Add("TXTISIND", OracleType.Char).Value = textid;
                dsDestination = this.Connect2Proxy(cmd);
                dtDestination = dsDestination.Tables[0];
                dtDestination.TableName = "TXTKON";
                {
                    byte[] tempbyte;
                    string strContent;
                    string fieldName = "";
                    //内码转换：非unicode保存的汉字，通过 GetBytes（ISO-8859-1）--GetString（GB2312）转换
                    foreach (DataRow myItem in dtDestination.Rows)
                    {

                        //由原来的Unicode转变成GB2312的内码
                        fieldName = "TXTKTEXT";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        // A blank line becomes ".", the same placeholder InsertTXTKON stores for
                        // blank lines, so empty lines still show as present.
                        if (strContent == "")   { strContent = "."; }
                        myItem[fieldName] = strContent;
                    }
                    //远程数据库表合并到本表
                    dsResult.Merge(dsDestination);
                }
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
            return dsResult;
        } 
       /// <summary>
       /// 根据VKPOS 中的 KTXTIPIND 和 PTXTIPIND 创建 TXTIND
       /// </summary>
        /// <param name="dwVKPOS"></param>
        /// <param name="type"></param>
       /// <returns></returns>
               public DataSet InsertTXTIND(DataRow dwVKPOS , string type = "BEST")
        {
            // Stays empty if anything below throws; for example, MAX over an empty TXTIND returns
            // null, Convert.ToInt32("") fails, and no row is inserted.
            DataSet ds = new DataSet();
            DataSet dsDestination;
            int iNumber = 1;
             string aukrs = dwVKPOS["VKPAUFKRS"].ToString().Trim();
            string aulfd = dwVKPOS["VKPAUFLFD"].ToString().Trim();
            string aupos = dwVKPOS["VKPAUFPOS"].ToString().Trim();
            string vkaid = aukrs + aulfd + aupos;
            // Built exactly like the id in GetVKTXT, so that the re-read at the end finds the new
            // row.
            string textid = vkaid + type + "                                             ";
            // Year followed by two-digit month and day; month 3, for example, becomes "03".
            string createTime  = DateTime.Now.Year.ToString () + Right("00"+DateTime.Now.Month.ToString (),2) +Right("00"+DateTime.Now.Day.ToString (),2) ;
            OracleCommand cmd = OracleDB.CreateCommand();
            try
            {
                // The new index number is the maximum over the whole table, across all mandants,
                // plus one; a maximum of 120 gives 121. It stays 1 only when the proxy returns no
                // table.
                cmd.CommandText = "SELECT MAX(TXTIPIND)  as TXTIPIND FROM TXTIND";
                dsDestination = this.Connect2Proxy (cmd);
                if (dsDestination.Tables.Count > 0)
                {
                    iNumber = System.Convert.ToInt32(dsDestination.Tables[0].Rows[0]["TXTIPIND"].ToString()) + 1;
                }
                // Inserts one TXTIND row from DUAL with the base class's MANDANT, SPRACHKZ and
                // UserID, the new number, the creation date and fixed filler values. The text id
                // and order id are bound as parameters.
                cmd.CommandText = "INSERT INTO TXTIND SELECT '" + MANDANT + "', 'VKT', :TXTISIND, '" + SPRACHKZ
                                                  +" ',"+iNumber .ToString()
                                 +", :VKAID, ' ', '    ', ' ', ' ', '        ', 0,'"+UserID +"', "+createTime
                                 +", 0, 0, ' ',' ', '         ' FROM DUAL";
                // The command object is reused for the next statements, so the earlier parameters
                // are removed before each new set is added.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("TXTISIND", OracleType.Char).Value = textid;
                cmd.Parameters.Add("VKAID", OracleType.Char).Value = vkaid;
                dsDestination  = this.Connect2Proxy (cmd);
                       
                
                // AUFPOS "000" is the header-level text that GetData requests. That case stores
                // the index in KTXTIPIND and flags VKKOPF; any other position stores it in
                // PTXTIPIND and flags VKPOS. Both write into the caller's row, which GetData and
                // GetVKPOS read afterwards.
                if (aupos == "000")
                {
                    dwVKPOS["KTXTIPIND"] = iNumber;
                    cmd.CommandText = "UPDATE VKKOPF SET VKKBESTTEXT='F' WHERE VKKMANDANT=:VKKMANDANT AND VKKAUFKRS=:VKKAUFKRS AND  VKKAUFLFD=:VKKAUFLFD";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("VKKMANDANT", OracleType.Char).Value = dwVKPOS["VKPMANDANT"].ToString();
                    cmd.Parameters.Add("VKKAUFKRS", OracleType.Char).Value = aukrs;
                    cmd.Parameters.Add("VKKAUFLFD", OracleType.Char).Value = aulfd;
                    this.Connect2Proxy(cmd);
                }
                else
                {
                    dwVKPOS["PTXTIPIND"] =  iNumber;
                    cmd.CommandText = "UPDATE VKPOS SET VKPBESTTEXT='F' WHERE VKPMANDANT=:VKPMANDANT AND VKPAUFKRS=:VKPAUFKRS AND  VKPAUFLFD=:VKPAUFLFD AND VKPAUFPOS=:VKPAUFPOS";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("VKPMANDANT", OracleType.Char).Value = dwVKPOS["VKPMANDANT"].ToString();
                    cmd.Parameters.Add("VKPAUFKRS", OracleType.Char).Value = aukrs;
                    cmd.Parameters.Add("VKPAUFLFD", OracleType.Char).Value = aulfd;
                    cmd.Parameters.Add("VKPAUFPOS", OracleType.Char).Value = aupos;
                   this.Connect2Proxy(cmd);
                }
               // Reads back with flagCreate false, returning the new index and an empty TXTKON
               // without triggering another insert.
               ds = GetVKTXT(dwVKPOS,type,false );
                
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
            return ds;
        }


        /// <summary>
        /// Writes lines linestart to lineend, taken from columns named type plus a two-digit
        /// number, and then the line lineuser containing the user text. The row's KTXTIPIND or
        /// PTXTIPIND must already hold the index, as set by GetData, GetVKPOS or InsertTXTIND.
        /// </summary>
        public   void InsertTXTKON(DataRow  dwVKPOS, int linestart , int lineend, int lineuser, string user, string type = "KVKTTXT")
        {
            DataSet ds;
            string strContent,iTxtind ;
            OracleCommand cmd = OracleDB.CreateCommand();
            try
            {
                if (type == "KVKTTXT" )
                {  iTxtind = dwVKPOS["KTXTIPIND"].ToString();}
                else
                {   iTxtind = dwVKPOS["PTXTIPIND"].ToString(); }
                for (int i = linestart; i < lineend + 2; i++)
                {
                    strContent = "";
                    string sName = "";
                    if (i == lineend + 1) 
                        {
                        i = lineuser; 
                        strContent = user;
                        }
                    else
                    {
                        sName = Right("0" +  i.ToString() ,2);
                        sName =  Left(type + sName, 9);
                        strContent = dwVKPOS[sName].ToString();
                    }

                    // Blank content is stored as ".", which GetVKTXT also produces for empty
                    // lines.
                    if (strContent.Trim().Length == 0) { strContent = "."; }
                    // lineuser 0, used by UpdateTXTKON's default case, stops here, so no user line
                    // is written.
                    if (i == 0) { break; }
                    // Converted with the base class helper before storing; the read paths decode
                    // stored text with ISO-8859-1 bytes to GB2312.
                    strContent = ConvertGB2312To8859P1(strContent);
                    // Pads or cuts the text to exactly 80 characters.
                    strContent = Left(strContent+ "                                                                                " ,80);
                    cmd.CommandText = "SELECT COUNT(*)  AS NUMEXIST FROM TXTKON  WHERE TXTKMANDANT='" + MANDANT + "' AND TXTKPIND=" + iTxtind + " AND TXTKPOS="+(i * 10).ToString();
                    ds = this.Connect2Proxy(cmd);
                    if (ds.Tables.Count > 0)
                    {
                        int numrows = System.Convert.ToInt32(ds.Tables[0].Rows[0]["NUMEXIST"].ToString());
                        if (numrows > 0)
                        {
                            // Single quotes in the text are doubled so they survive the quoted SQL
                            // literal.
                            cmd.CommandText = "UPDATE TXTKON SET TXTKTEXT='" + strContent.Replace("'", "''") + "' WHERE TXTKMANDANT='" + MANDANT + "' AND TXTKPIND=" + iTxtind + " AND TXTKPOS=" + (i * 10).ToString();
                            ds = this.Connect2Proxy(cmd);
                        }
                        else
                        {

                            // Inserts a new line row from DUAL with the same mandant, index,
                            // position and quoted text that the count query checked.
                            cmd.CommandText = "INSERT INTO TXTKON  SELECT 20, '  ', '" + MANDANT + "', " + iTxtind + ", " + (i * 10).ToString() + ", 0, '" + strContent.Replace("'", "''") + "'  FROM DUAL";
                            ds = this.Connect2Proxy(cmd);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

        }
        /// <summary>
        /// 根据权限更新TXTKON
        /// </summary>
        /// <param name="tbVKPOS"></param>
        /// <param name="userID"></param>
        /// <param name="userGroup"></param>
        public   void UpdateTXTKON(DataTable  tbVKPOS, string userID, string userGroup )
        {
            // The group decides which text lines a user may write and on which line their id is
            // stamped: 31, 32 or 33. ListVKPOS reads those lines back as EDIT_VK, EDIT_TE,
            // EDIT_TEM and EDIT_EK.
            try
            {
                       int lineStart = 1;
                        int lineEnd = 1;
                        int lineUser = 31;
                        foreach (DataRow rowVKPOS in tbVKPOS.Rows)
                        {
                            switch (userGroup)
                            {
                                case "EDIT_VK":
                                    lineStart = 1;
                                    lineEnd = 12;
                                    lineUser = 31;

                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "KVKTTXT");
                                    return;
                                case "EDIT_TE":
                                    lineStart = 1;
                                    lineEnd = 5;
                                    lineUser = 31;
                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "PVKTTXT");
                                    break;
                                case "EDIT_TEM":
                                    lineStart = 6;
                                    lineEnd = 8;
                                    lineUser = 32;
                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "PVKTTXT");
                                    break;
                                case "EDIT_EK":
                                    lineStart = 9;
                                    lineEnd = 13;
                                    lineUser = 33;
                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "PVKTTXT");
                                    break;
                                default:
                                    lineStart = 1;
                                    lineEnd = 30; lineUser = 0;
                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "KVKTTXT");
                                    this.InsertTXTKON(rowVKPOS, lineStart, lineEnd, lineUser, userID, "PVKTTXT");
                                 
                                    break;
                            }
                        }
               
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// 创建日期为dwVKKOPF["VKPNEUDAT"] 的VKPOS的明细列表
        /// </summary>
        /// <param name="dwVKKOPF"></param>
        /// <returns></returns>
        public DataSet ListVKPOS(DataRow dwVKKOPF)
        {
            // Holds the five grouped tables EDIT_VK, EDIT_TE, EDIT_TEM, EDIT_EK and EDIT_TD, plus
            // the full LISTVKPOS table merged at the end.
            DataSet dsData = new DataSet();
            DataSet dsDestination = new DataSet();
            DataSet dsTXT = new DataSet() ;
            DataTable dtDestination = null;
           OracleCommand cmd;
            // Compared as a string in SQL, with quotes doubled because the value is placed into
            // the statement text.
            string vkpneudat = dwVKKOPF["VKPNEUDAT"].ToString().Trim();
            try
            {
                cmd = OracleDB .CreateCommand();
                cmd.CommandText = "SELECT VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPPOSTYP,VKPKDBEZ,VKPKDARTNR,VKPKDFARBNR,ROUND(VKPMENGE1*0.01,0) AS VKPMENGE1,VKPMEEH,VKPLIEFTERM ,'' AS EDIT_VK,'' AS EDIT_TE,''AS EDIT_TEM,'' AS EDIT_EK" 
                + " FROM VKPOS WHERE VKPSA='  ' AND VKPNEUDAT>='" + vkpneudat.Replace("'", "''") + "'";
                dsDestination = this.Connect2Proxy(cmd);
                if (dsDestination.Tables.Count > 0)
                {
                    dtDestination = dsDestination.Tables[0];
                    //修改本地表名称
                    dtDestination.TableName = "LISTVKPOS";
                    // Each clone has LISTVKPOS's columns and no rows, so rows can later be copied
                    // in through ItemArray.
                    DataTable dt = dtDestination.Clone();
                    dt.TableName = "EDIT_VK" ; dsData.Merge(dt);
                    dt = dtDestination.Clone();
                    dt.TableName = "EDIT_TE"; dsData.Merge(dt);
                    dt = dtDestination.Clone();
                    dt.TableName = "EDIT_TEM"; dsData.Merge(dt);
                    dt = dtDestination.Clone();
                    dt.TableName = "EDIT_EK"; dsData.Merge(dt);
                    dt.TableName = "EDIT_TD"; dsData.Merge(dt);
                    byte[] tempbyte;
                    string strContent;
                    string fieldName = "";
                    string fieldValue = "";
                    string vkaid = "";
                    string textid = "";
                    int connum = 0;
                    foreach (DataRow myItem in dtDestination.Rows)
                    {
                        fieldName = "VKPKDFARBNR";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                     
                        fieldName = "VKPKDARTNR";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        fieldName = "VKPKDBEZ";
                        tempbyte = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(myItem[fieldName].ToString().Trim());
                        strContent = System.Text.Encoding.GetEncoding("gb2312").GetString(tempbyte);
                        myItem[fieldName] = strContent;
                        connum = 0;
                        // AUFPOS "000" addresses the header-level text, as in GetData.
                        vkaid = myItem["VKPAUFKRS"].ToString().Trim()
                              + myItem["VKPAUFLFD"].ToString().Trim()
                              +  "000";
                        textid = vkaid + "BEST" + "                                             ";
                        cmd.CommandText = "SELECT TXTKTEXT FROM TXTIND T "
                             + "LEFT JOIN TXTKON N ON T.TXTIMANDANT=N.TXTKMANDANT  "
                             + "AND TXTIPIND=TXTKPIND AND TXTKPOS='310'"
                             + "WHERE TXTIMANDANT='00' AND TXTITXTART='VKT' AND TXTISIND = :TXTISIND";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("TXTISIND", OracleType.Char).Value = textid;
                        dsTXT = this.Connect2Proxy(cmd);
                        if (dsTXT.Tables.Count > 0 && dsTXT.Tables[0].Rows.Count > 0)
                        {
                            // Only the first eight characters of the stamp are kept, padded with
                            // spaces when shorter.
                            fieldValue = Left( dsTXT.Tables[0].Rows[0][0].ToString().Trim() + "        ", 8);
                            if (fieldValue.Trim() != "")
                            {
                                myItem["EDIT_VK"] = fieldValue;
                                connum = 1;
                            }
                        }
                        vkaid = myItem["VKPAUFKRS"].ToString().Trim()
                              + myItem["VKPAUFLFD"].ToString().Trim()
                              + myItem["VKPAUFPOS"].ToString().Trim();
                        textid = vkaid + "BEST" + "                                             ";
                        cmd.CommandText = "SELECT TXTKPOS, TXTKTEXT FROM TXTIND T "
                             + "LEFT JOIN TXTKON N ON T.TXTIMANDANT=N.TXTKMANDANT  "
                             + "AND TXTIPIND=TXTKPIND AND TXTKPOS in ('310','320','330')"
                             + "WHERE TXTIMANDANT='00' AND TXTITXTART='VKT' AND TXTISIND = :TXTISIND";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("TXTISIND", OracleType.Char).Value = textid;
                        dsTXT = this.Connect2Proxy(cmd);
                        if (dsTXT.Tables.Count > 0)
                        {
                           
                            foreach (DataRow rowItem in dsTXT.Tables[0].Rows)
                            {
                                fieldValue = Left( rowItem[1].ToString().Trim() + "        ", 8);
                                string ikon = rowItem[0].ToString().Trim();
                                if (fieldValue.Trim() != "")
                                {
                                    switch (ikon)
                                    {
                                        case "310":
                                            connum = Math.Max(connum, 2);
                                            myItem["EDIT_TE"] = fieldValue; break;
                                        case "320":
                                            myItem["EDIT_TEM"] = fieldValue; connum = Math.Max(connum, 3); break;
                                        case "330":
                                            connum = Math.Max(connum, 4); myItem["EDIT_EK"] = fieldValue; break;

                                    }
                                }
                            }

                        }

                        // A row goes to exactly one bucket: no stamp goes to EDIT_TD, and
                        // otherwise the highest stamp decides. A row with only the header stamp
                        // goes to EDIT_VK.
                        if (connum == 0)
                        {
                            dsData.Tables["EDIT_TD"].Rows.Add(myItem.ItemArray);
                        }
                        else if (connum == 4)
                        {
                            dsData.Tables["EDIT_EK"].Rows.Add(myItem.ItemArray);
                        }
                        else if (connum == 3)
                        {
                            dsData.Tables["EDIT_TEM"].Rows.Add(myItem.ItemArray);
                        }
                        else if (connum == 2)
                        {
                            dsData.Tables["EDIT_TE"].Rows.Add(myItem.ItemArray);
                        }
                        else if (connum == 1)
                        {
                            dsData.Tables["EDIT_VK"].Rows.Add(myItem.ItemArray);
                        }
                    }
                    //远程数据库表合并到本表
                    dsData.Merge(dsDestination);
                }
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }

            return dsData;
        }

        /// <summary>
        /// 根据DataDow dwUI读取所有的 VKKOPF，VKPOS 和 TXT
        /// </summary>
        /// <param name="dwUI"></param>
        /// <returns></returns>
        public DataSet GetData(DataRow dwUI)
        {
            // Expects dwUI to carry VKKMANDANT, VKKAUFKRS and VKKAUFLFD. The result contains
            // VKKOPF, and VKPOS when positions exist, with header text copied into every position
            // row.
            DataSet dsResult = new DataSet();
            DataSet dsSub = new DataSet();
            DataSet dsDestination = new DataSet();

            try
            {
                // Start and End status events are both raised on the normal paths; an exception
                // skips the End event.
                EventDispatcher.Instance.RaiseStatus ( "查询开始", StatusEventType.Start );

                //获取 VKKOPF数据  合并到本地数据集
                dsSub = GetVKKOPF(dwUI); dsResult.Merge(dsSub);
                //获取 VKPOS 数据  合并到本地数据集
                DataRow dwVKKOPF = dwUI;
                // The header query is keyed by all three order fields, and dwVKKOPF ends as the
                // last header row read, which supplies the key for the header text.
                foreach (DataRow myItem in dsSub.Tables["VKKOPF"].Rows)
                {
                    dwVKKOPF = myItem;
                    //获取 VKPOS
                    dsResult.Merge(GetVKPOS(myItem));
                }
                //获取备注 
                if (dsResult.Tables["VKPOS"] == null)
                {
                    // Without positions there are no rows to carry header text, so the text lookup
                    // is skipped.
                    EventDispatcher.Instance.RaiseStatus("查询完成", StatusEventType.End);
                    return dsResult;
                }
                // The row is built on a clone and never added; it only carries the order key with
                // AUFPOS "000". It has the KTXTIPIND column, which InsertTXTIND fills when it
                // creates the header index.
                DataRow newRow = dsResult.Tables["VKPOS"].Clone().NewRow();
                newRow["VKPMANDANT"] = dwVKKOPF["VKKMANDANT"];
                newRow["VKPAUFKRS"] = dwVKKOPF["VKKAUFKRS"];
                newRow["VKPAUFLFD"] = dwVKKOPF["VKKAUFLFD"];
                newRow["VKPAUFPOS"] = "000";
                dsDestination = GetVKTXT(newRow,"BEST",checkVK07 );

                    foreach (DataRow rowVKPOS in dsResult.Tables["VKPOS"].Rows)
                    {
                        // Gives every position the header index, either set on newRow by
                        // InsertTXTIND or left at the column default.
                        rowVKPOS["KTXTIPIND"] = newRow["KTXTIPIND"];
                    }

                    foreach (DataRow rowTXTKON in dsDestination.Tables["TXTKON"].Rows)
                    {
                        // Header line positions map to columns the same way as position text. For
                        // example, TXTKPOS 120 gives KVKTTXT12, written identically into every
                        // VKPOS row.
                        int i = Convert.ToInt32(rowTXTKON["TXTKPOS"].ToString().Trim()) / 10;
                        string sidx = Right("0" + i.ToString(), 2);
                        string txtsidx = Left("KVKTTXT" + sidx, 9);
                        foreach (DataRow rowItem in dsResult.Tables["VKPOS"].Rows)
                        {
                            rowItem[txtsidx] = rowTXTKON["TXTKTEXT"];
                            // Overrides the value copied above with the index the text rows were
                            // joined under.
                            rowItem["KTXTIPIND"] = rowTXTKON["TXTIPIND"];
                        }
                    }
                    EventDispatcher.Instance.RaiseStatus  ("查询完成" , StatusEventType.End  );

            }
            catch (Exception ex)
            {
                // ABPOS from the base class is prefixed to the logged stack trace; the partly
                // filled dsResult is still returned.
                ReflectionStudio.Core.Events.Tracer.Error(ABPOS + ex.StackTrace, ex);
            }

            return dsResult;
        }


    }
}
