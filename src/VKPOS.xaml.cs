/*
 * Drives a WPF sales-order screen backed by Oracle. SetUp takes the connection, service proxy and
 * credentials from the parameter dictionary, then builds the data helper, the key-row table and
 * four named edit groups. Login lists the orders for the screen's date into five grids. A query
 * loads one order's header and position tables into the shared set setUI, and owner columns in
 * each position row decide which user may unlock each group's text boxes. Group buttons switch a
 * group between locked and editable and save it through the data helper, and printing hands setUI
 * to an Excel report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Database;
using ReflectionStudio.Components.UserControls;

using Microsoft.Win32;
using ExcelX.ExcelLib;

namespace WPFExcelReport
{
    /// <summary>
    /// VKPOS.xaml 的交互逻辑
    /// </summary>
    public partial class VKPOS : DocumentBase
    {
        /// <summary>
        /// Taken from the "OracleDB" entry in SetUp and handed to the data helpers and to each
        /// report helper.
        /// </summary>
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        private Dictionary<string, object> dicParamater;

        public TextBox TxtUserID
        {
            get
            {
                return FindName("txtUserID") as TextBox;
            }
        }

        /// <summary>
        /// Copied into m_Data in SetUp and again before every query; when true, each query ends by
        /// passing the loaded positions to UpdateTXTKON with the group "ALL".
        /// </summary>
        public bool checkVK07 = true;
        public INTEXDataSet setUI;
        /// <summary>
        /// Data helper for login, order lists, order queries and text saves; it also keeps the
        /// logged-in UserID, MANDANT and SPRACHKZ.
        /// </summary>
        private VKPOSData m_Data;
        /// <summary>
        /// Helper that owns the Excel instance of the last report; kept so the next report can quit
        /// that instance first.
        /// </summary>
        private VKPOSData m_DataX;
        public DataSet setResult;
        public OracleCommand orlReadCommand = new OracleCommand();
        /// <summary>
        /// Key row of tableUI that is passed to GetData and ListVKPOS; it is replaced by a fresh
        /// row at login and on refresh.
        /// </summary>
        private DataRow dwUI;
        private VKPOSReport m_rpt;
        private DataTable tableUI;
        private String UserGroup;
        /// <summary>
        /// Holds one EDIT_TXTKON per group name; each entry pairs a user group with the text box
        /// names it may unlock and the UserID that currently owns it.
        /// </summary>
        public ArrayList XEditablelines;
        public VKPOS()
        {
            InitializeComponent();
            Name = "销售单";
            Title = "销售单";
        }

        /// <summary>
        /// Builds the four groups. EDIT_VK covers header texts KVKTTXT01–12, and the position texts
        /// PVKTTXT01–13 are split into EDIT_TE (01–05), EDIT_TEM (06–08) and EDIT_EK (09–13).
        /// XEditablelines must already exist, and SetUp creates it just before this call.
        /// </summary>
        public void SetUpEditableList()
        {
            try
            {
                EDIT_TXTKON e;
                List<string> myGroup = new List<string>();
                myGroup.Add("EDIT_VK");
                myGroup.Add("EDIT_TE");
                myGroup.Add("EDIT_TEM");
                myGroup.Add("EDIT_EK");
                foreach (string s in myGroup)
                {
                    e = new EDIT_TXTKON();
                    e.UserGroup = s;
                    switch (s) {

                        case "EDIT_VK":
                            e.EditibleLine.Add("KVKTTXT01");
                            e.EditibleLine.Add("KVKTTXT02");
                            e.EditibleLine.Add("KVKTTXT03");
                            e.EditibleLine.Add("KVKTTXT04");
                            e.EditibleLine.Add("KVKTTXT05");
                            e.EditibleLine.Add("KVKTTXT06");
                            e.EditibleLine.Add("KVKTTXT07");
                            e.EditibleLine.Add("KVKTTXT08");
                            e.EditibleLine.Add("KVKTTXT09");
                            e.EditibleLine.Add("KVKTTXT10");
                            e.EditibleLine.Add("KVKTTXT11");
                            e.EditibleLine.Add("KVKTTXT12");
                            break;

                        case "EDIT_TE":
                            e.EditibleLine.Add("PVKTTXT01");
                            e.EditibleLine.Add("PVKTTXT02");
                            e.EditibleLine.Add("PVKTTXT03");
                            e.EditibleLine.Add("PVKTTXT04");
                            e.EditibleLine.Add("PVKTTXT05");
                            break;

                        case "EDIT_TEM":
                            e.EditibleLine.Add("PVKTTXT06");
                            e.EditibleLine.Add("PVKTTXT07");
                            e.EditibleLine.Add("PVKTTXT08");
                            break;

                        case "EDIT_EK":
                            e.EditibleLine.Add("PVKTTXT09");
                            e.EditibleLine.Add("PVKTTXT10");
                            e.EditibleLine.Add("PVKTTXT11");
                            e.EditibleLine.Add("PVKTTXT12");
                            e.EditibleLine.Add("PVKTTXT13");
                            break;
                    }
                    XEditablelines.Add(e);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Sets the owner of every entry in the given group; btnQuery_Click calls it once for each
        /// position row, so with several rows the last non-empty owner wins.
        /// </summary>
        private void UpdateEditablelines(string userID, string usergroup)
        {
            try
            {
                IEnumerable<EDIT_TXTKON> groupEntries = from EDIT_TXTKON ext in XEditablelines
                                                  where ext.UserGroup == usergroup
                                                  select ext;
                foreach (EDIT_TXTKON e in groupEntries)
                {
                    e.UserID = userID;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Grants editing when an entry of the group has no owner or its owner equals userID.
        /// Otherwise it shows a notice and returns false, so the button stays in edit mode. On
        /// success, every text box named by the group that is found and read-only becomes writable.
        /// </summary>
        public Boolean StartEdit(string userID, string usergroup)
        {
            Boolean retflag = false;
            try
            {
                IEnumerable<EDIT_TXTKON> groupEntries = from EDIT_TXTKON ext in XEditablelines
                                                  where ext.UserGroup == usergroup
                                                  select ext;
                foreach (EDIT_TXTKON e in groupEntries)
                {
                    // An empty owner ends the search at once, so an unclaimed group is open to any
                    // logged-in user.
                    if (e.UserID == "")
                    {
                        retflag = true;
                        break;
                    }
                    if (e.UserID == userID)
                    {
                        retflag = true;
                    }
                }
                if (!retflag)
                {
                    MessageBox.Show("注意权限。");
                    return false;
                }

                foreach (EDIT_TXTKON e in groupEntries)
                {
                    foreach (string s in e.EditibleLine)
                    {
                        TextBox tb = FindName(s) as TextBox;
                        if (null != tb && tb.IsReadOnly)
                        {
                            tb.IsReadOnly = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            // Reached after the unlock loop and also after a logged exception, so callers see true
            // in both cases.
            return true;
        }

        /// <summary>
        /// Sets every text box named by the group back to read-only, with no owner check.
        /// btnUpload_Click calls it after saving.
        /// </summary>
        public void EndEdit(string usergroup)
        {
            try
            {
                IEnumerable<EDIT_TXTKON> groupEntries = from EDIT_TXTKON ext in XEditablelines
                                                  where ext.UserGroup == usergroup
                                                  select ext;
                foreach (EDIT_TXTKON e in groupEntries)
                {
                    foreach (string s in e.EditibleLine)
                    {
                        TextBox tb = FindName(s) as TextBox;
                        if (false == tb.IsReadOnly)
                        {
                            tb.IsReadOnly = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        public TextBox TxtMANDANT
        {
            get
            {
                return FindName("txtMANDANT") as TextBox;
            }
        }

        public TextBox TxtKRS
        {
            get
            {
                return FindName("txtKRS") as TextBox;
            }
        }

        public TextBox TxtLFD
        {
            get
            {
                return FindName("txtLFD") as TextBox;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                setUI = TryFindResource("iNTEXDataSet") as INTEXDataSet;
                // Uses tableUI, which SetUp creates. If SetUp has not run yet, the exception is
                // only logged and dwUI stays null, and btnQuery_Click creates the row when it
                // finds it null.
                dwUI = tableUI.NewRow();

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Must run before any button is used, because it creates m_Data, tableUI and
        /// XEditablelines, which the handlers read without null checks. It expects the dictionary
        /// keys "OracleDB", "proxy", "User" and "Pwd", and a missing key throws and is only logged.
        /// </summary>
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            try
            {
                base.SetUp(dicParamater);
                InitializeComponent();
                this.dicParamater = dicParamater;
                OracleDB = dicParamater["OracleDB"] as OracleConnection;
                proxy = dicParamater["proxy"] as IntexReptServBLClient;

                txtUserID.Text = dicParamater["User"] as string;
                txtPassword.Password = dicParamater["Pwd"] as string;

                orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";

                // The helper is built with the raw "User" value; login later replaces its UserID
                // with the upper-cased, 8-character form.
                m_Data = new VKPOSData(OracleDB, proxy, dicParamater["User"] as string);
                m_Data.checkVK07 = checkVK07;
                // Schema for the key rows: client, order area, order number and the list date.
                tableUI = new DataTable("UIData");
                tableUI.Columns.Add("VKKMANDANT", typeof(String));
                tableUI.Columns.Add("VKKAUFKRS", typeof(String));
                tableUI.Columns.Add("VKKAUFLFD", typeof(String));
                tableUI.Columns.Add("VKPNEUDAT", typeof(String));
                DateTime oT = DateTime.Now;
                // Builds the date as yyyyMMdd. Month 3 gives "003", whose right 2 characters are
                // "03", and day 5 likewise gives "05".
                txtDATE.Text = oT.Year.ToString() + m_Data.Right("00" + oT.Month.ToString(), 2) + m_Data.Right("00" + oT.Day.ToString(), 2);
                // A new list on each SetUp, so the groups are never added twice.
                XEditablelines = new ArrayList();
                SetUpEditableList();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Loads one order into setUI, resets and rebuilds the group owners from its position rows,
        /// and binds the header and position grids. The selection handler, the regenerate button
        /// and each save also run it.
        /// </summary>
        public void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing before the merge stops tables of the previous order from mixing with
                // the new one.
                setUI.Tables.Clear();
                setUI.AcceptChanges();
                if (dwUI == null)
                {
                    dwUI = tableUI.NewRow();
                }
                m_Data.checkVK07 = checkVK07;
                String VKKMANDANT = txtMANDANT.Text;
                String VKKAUFKRS = txtKRS.Text;
                // Pads the order number to 6 digits, so "123" becomes "000123". A longer entry
                // keeps only its last 6 characters.
                String VKKAUFLFD = m_Data.Right("000000" + txtLFD.Text, 6);

                dwUI["VKKMANDANT"] = VKKMANDANT;
                dwUI["VKKAUFKRS"] = VKKAUFKRS;
                dwUI["VKKAUFLFD"] = VKKAUFLFD;

                using (new WPFExcelReport.Events.LongOperation(this, "读取符合条件的记录"))
                {
                    setResult = m_Data.GetData(dwUI);
                }
                // Merge copies the result into the resource data set that the XAML bindings use,
                // so the same setUI object stays bound.
                setUI.Merge(setResult);
                String st;
                // The previous order's owners are dropped first, so a group with no owner here is
                // free to edit. Each owner name is padded to 8 characters to match the UserID form
                // set at login. "AB" becomes "AB      ". The text is not uppercased here, so stored
                // owners must already be in the login's case to match.
                foreach (EDIT_TXTKON ext in XEditablelines)
                {
                    ext.UserID = "";
                }
                foreach (DataRow dr in setUI.Tables["VKPOS"].Rows)
                {
                    // Each owner column belongs to one group: KVKTTXT31 to EDIT_VK and PVKTTXT31,
                    // 32 and 33 to EDIT_TE, EDIT_TEM and EDIT_EK.
                    st = dr["KVKTTXT31"].ToString().Trim();
                    if ((st) != "")
                    {
                        st = m_Data.Left(dr["KVKTTXT31"].ToString().Trim() + "        ", 8);
                        UpdateEditablelines(st, "EDIT_VK");
                    }
                    st = dr["PVKTTXT31"].ToString().Trim();
                    if ((st) != "")
                    {
                        st = m_Data.Left(dr["PVKTTXT31"].ToString().Trim() + "        ", 8);
                        UpdateEditablelines(st, "EDIT_TE");
                    }
                    st = dr["PVKTTXT32"].ToString().Trim();
                    if ((st) != "")
                    {
                        st = m_Data.Left(dr["PVKTTXT32"].ToString().Trim() + "        ", 8);
                        UpdateEditablelines(st, "EDIT_TEM");
                    }
                    st = dr["PVKTTXT33"].ToString().Trim();
                    if ((st) != "")
                    {
                        st = m_Data.Left(dr["PVKTTXT33"].ToString().Trim() + "        ", 8);
                        UpdateEditablelines(st, "EDIT_EK");
                    }
                }
                dgVKKOPF.DataContext = setUI.Tables["VKKOPF"];
                dgVKPOS.DataContext = setUI.Tables["VKPOS"];
                if (!checkVK07)
                    return;
                m_Data.UpdateTXTKON(setUI.Tables["VKPOS"], m_Data.UserID, "ALL");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        #region Events
        /// <summary>
        /// One handler serves all four group buttons. Tag names the group and Content toggles
        /// between edit and save mode. The save click writes and locks the group of the button
        /// clicked, whichever group was edited last.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button myButton = sender as Button;
                String myUserGroup = myButton.Tag as String;
                // The button's text decides the mode. "保存" means the group is open and this click
                // saves it; any other text starts editing.
                if (myButton.Content as String == "保存")
                {
                    // Set before the save so the helper knows which group it is writing, together
                    // with the group passed to UpdateTXTKON.
                    m_Data.UserGroup = myUserGroup;
                    m_Data.UpdateTXTKON(setUI.Tables["VKPOS"], m_Data.UserID, myUserGroup);
                    EndEdit(myUserGroup);
                    myButton.Content = "编辑";
                    // Reloading after the save brings back the stored owners, so the next
                    // StartEdit checks against what was just written.
                    btnQuery_Click(null, null);
                }
                else
                {
                    UserGroup = myUserGroup;
                    // The button changes to save mode only when StartEdit grants the group, so a
                    // refused user stays in edit mode.
                    if (StartEdit(m_Data.UserID, UserGroup))
                    {
                        myButton.Content = "保存";
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            GenerateReport("DirectPrint");
        }

        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            GenerateReport("OpenExcel");
        }

        /// <summary>
        /// PrintType is "DirectPrint" or "OpenExcel" from the two print buttons. The report reads
        /// setUI directly, so it prints whatever order the last query loaded.
        /// </summary>
        public void GenerateReport(String PrintType)
        {
            // Only the Excel that the last report started is closed first; the user's other Excel
            // windows stay open.
            if (m_DataX != null)
            {
                m_DataX.exAgent._app.Quit();
            }

            using (new WPFExcelReport.Events.LongOperation(this, "读取符合条件的记录"))
            {
                // Each report gets a new helper and its Excel agent, kept hidden, which the report
                // then writes into.
                m_DataX = new VKPOSData(dicParamater);
                m_DataX.exAgent._app.Visible = false;
                m_DataX.OracleDB = OracleDB;
                m_DataX.proxy = proxy;

                m_rpt = new VKPOSReport(dicParamater);

                m_rpt.dsSource = setUI;
                m_rpt.PrintType = PrintType;
                m_rpt.exAgent = m_DataX.exAgent;
                m_rpt.WriteExcelReport("EXCEL");
            }
        }

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnRegenerateLastInv_Click(object sender, RoutedEventArgs e)
        {
            btnQuery_Click(null, null);
        }


        /// <summary>
        /// Takes the order area and number from the first newly selected row, fills the key boxes
        /// and runs the query, so picking a row loads that order. A selection that only removes
        /// rows does nothing.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView dv = null;
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    dv = e.AddedItems[0] as DataRowView;
                    txtKRS.Text = dv.Row["VKPAUFKRS"].ToString();
                    txtLFD.Text = dv.Row["VKPAUFLFD"].ToString();
                    txtKRS.Focus();
                    txtLFD.Focus();
                    txtKRS.Focus();

                    btnQuery_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// The user ID is upper-cased and padded or cut to 8 characters, so "ab" becomes "AB
        /// ". This is the form that the owner columns are compared against in StartEdit.
        /// </summary>
        private void btnLogIn_Click(object sender, RoutedEventArgs e)
        {
            String mandant = txtMANDANT.Text.ToUpper();
            string userID = m_Data.Left(txtUserID.Text.ToUpper() + "        ", 8);
            var secPswd = txtPassword.SecurePassword;
            DataSet dsx = m_Data.LogIn(mandant, userID, secPswd);
            // With no table or no row, the method returns quietly: the query button is not enabled
            // and no user settings are stored.
            if (dsx.Tables.Count > 0)
            {
                if (dsx.Tables[0].Rows.Count == 0)
                {
                    return;
                }
                DataRow dr = dsx.Tables[0].Rows[0];
                txtSPRACHKZ.Text = dr["HRSPRKZ"].ToString();
                btnQuery.IsEnabled = true;
                // The login button then shows the user's first and last name, taken from the
                // returned row.
                btnLogIn.Content = dr["HRVNAME"].ToString().Trim() + dr["HRNNAME"].ToString().Trim();
                // Record Settings
                m_Data.UserID = userID;
                m_Data.MANDANT = mandant;
                m_Data.SPRACHKZ = txtSPRACHKZ.Text.Trim();
                dwUI = tableUI.NewRow();
                // The order lists are filtered by the date in txtDATE, which SetUp fills with
                // today in yyyyMMdd form.
                dwUI["VKPNEUDAT"] = txtDATE.Text.Trim();
                using (new WPFExcelReport.Events.LongOperation(this, "读取符合条件的记录"))
                {
                    dsx = m_Data.ListVKPOS(dwUI);
                }
                // Each list table is bound to the grid of the same name; a table missing from the
                // result leaves that grid with a null context.
                dgEDIT_TD.DataContext = dsx.Tables["EDIT_TD"];
                dgEDIT_VK.DataContext = dsx.Tables["EDIT_VK"];
                dgEDIT_TE.DataContext = dsx.Tables["EDIT_TE"];
                dgEDIT_TEM.DataContext = dsx.Tables["EDIT_TEM"];
                dgEDIT_EK.DataContext = dsx.Tables["EDIT_EK"];

            }
        }

        #endregion Events

        /// <summary>
        /// Enter is marked handled and moves focus to the next control, so the key goes through the
        /// input fields in tab order.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement uie = e.OriginalSource as UIElement;

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void dgVKKOPF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Re-runs the login's order-list query for the current date without logging in again; it
        /// needs a prior login, because ListVKPOS uses the settings stored then.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dwUI = tableUI.NewRow();
                dwUI["VKPNEUDAT"] = txtDATE.Text.Trim();
                using (new WPFExcelReport.Events.LongOperation(this, "读取符合条件的记录"))
                {
                    setResult = m_Data.ListVKPOS(dwUI);
                }
                dgEDIT_TD.DataContext = setResult.Tables["EDIT_TD"];
                dgEDIT_VK.DataContext = setResult.Tables["EDIT_VK"];
                dgEDIT_TE.DataContext = setResult.Tables["EDIT_TE"];
                dgEDIT_TEM.DataContext = setResult.Tables["EDIT_TEM"];
                dgEDIT_EK.DataContext = setResult.Tables["EDIT_EK"];
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

    }
}
