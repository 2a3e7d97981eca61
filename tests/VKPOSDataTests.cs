/*
 * Tests VKPOSData's log in and its listing, loading and saving of sales order lines against the
 * report service client's database file. Each data object made by NewData gets its own new
 * database built from intex.sql, so writes in one test never reach another. LoggedIn then records
 * user, mandant and language the way the screen does, while Criteria, Order, Line and Listed build
 * the query rows and read the answers.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using WPFExcelReport;
using Xunit;

public class VKPOSDataTests
{
    // The screen's data object as SetUp makes it, on a fresh copy of the sample database.
    private static VKPOSData NewData()
    {
        // A GUID name in the temp folder points at no file yet, so the client's constructor builds
        // the database from the script rather than reusing one.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        return new VKPOSData(new OracleConnection(), new IntexReptServBLClient(file), "LI");
    }

    private static SecureString Password(string text)
    {
        SecureString password = new SecureString();
        foreach (char c in text)
        {
            password.AppendChar(c);
        }
        return password;
    }

    // As btnLogIn_Click records the user after a successful log in.
    private static VKPOSData LoggedIn(string user, string password)
    {
        VKPOSData data = NewData();
        // Upper-cases the name and pads it to the 8 characters the user ID column holds: "li"
        // becomes "LI" and six spaces.
        string userID = data.Left(user.ToUpper() + "        ", 8);
        // Rows[0] throws when no row matches, so a wrong password fails the test here rather than
        // later.
        DataRow row = data.LogIn("00", userID, Password(password)).Tables[0].Rows[0];
        data.UserID = userID;
        data.MANDANT = "00";
        data.SPRACHKZ = row["HRSPRKZ"].ToString().Trim();
        return data;
    }

    /// <summary>
    /// One row of a UIData table with only field set; the other three columns stay DBNull.
    /// </summary>
    private static DataRow Criteria(string field, string value)
    {
        DataTable table = new DataTable("UIData");
        table.Columns.Add("VKKMANDANT");
        table.Columns.Add("VKKAUFKRS");
        table.Columns.Add("VKKAUFLFD");
        table.Columns.Add("VKPNEUDAT");
        DataRow row = table.NewRow();
        row[field] = value;
        return row;
    }

    private static DataRow Order(string aufkrs, string auflfd)
    {
        DataRow row = Criteria("VKKMANDANT", "00");
        row["VKKAUFKRS"] = aufkrs;
        row["VKKAUFLFD"] = auflfd;
        return row;
    }

    private static DataRow Line(DataSet lines, string aufpos)
    {
        // Single throws unless exactly one line of the order carries that position.
        return lines.Tables["VKPOS"].Select("VKPAUFPOS = '" + aufpos + "'").Single();
    }

    private static string[] Listed(DataSet lists, string group)
    {
        // Each listed line is given as order/position, for example "000101/030", and sorted so the
        // asserts don't depend on row order.
        return lists.Tables[group].Rows.Cast<DataRow>()
            .Select(r => r["VKPAUFLFD"] + "/" + r["VKPAUFPOS"]).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void LogInGivesLanguageAndNameOnlyForTheRightPassword()
    {
        VKPOSData data = NewData();
        DataTable user = data.LogIn("00", "LI      ", Password("li02")).Tables[0];
        Assert.Equal("V", user.Rows[0]["HRSPRKZ"].ToString().Trim());
        Assert.Equal("LiNa", user.Rows[0]["HRVNAME"].ToString().Trim() + user.Rows[0]["HRNNAME"].ToString().Trim());
        Assert.Empty(data.LogIn("00", "LI      ", Password("wrong")).Tables[0].Rows);

        // A database that fails the command gives no table, which btnLogIn_Click checks for.
        string empty = Path.GetTempFileName();
        // GetTempFileName leaves an empty file, so the client sees that it exists and skips the
        // script, and the query then finds no HRSTAMM table; Connect2Proxy traces that and returns
        // an empty data set.
        data = new VKPOSData(new OracleConnection(), new IntexReptServBLClient(empty), "LI");
        Assert.Equal(0, data.LogIn("00", "LI      ", Password("li02")).Tables.Count);
    }

    [Fact]
    public void ListVKPOSSortsTheDaysLinesByTheOwnersOfTheirNotes()
    {
        DataSet lists = LoggedIn("li", "li02").ListVKPOS(Criteria("VKPNEUDAT", "20261213"));
        Assert.Equal(new[] { "000101/030" }, Listed(lists, "EDIT_TD"));
        Assert.Equal(new[] { "000102/020" }, Listed(lists, "EDIT_VK"));
        Assert.Equal(new[] { "000101/010" }, Listed(lists, "EDIT_TE"));
        Assert.Equal(new[] { "000101/020" }, Listed(lists, "EDIT_TEM"));
        Assert.Equal(new[] { "000102/010" }, Listed(lists, "EDIT_EK"));
        // The owner column carries the padded 8-character user ID, not the trimmed name.
        Assert.Equal("LI      ", lists.Tables["EDIT_TE"].Rows[0]["EDIT_TE"]);
    }

    [Fact]
    public void GetVKPOSLoadsTheLinesWithTheirNotesAndCreatesAMissingHeaderOnlyWithCheckVK07()
    {
        VKPOSData data = LoggedIn("li", "li02");
        data.checkVK07 = false;
        DataSet lines = data.GetVKPOS(Order("25", "000101"));
        Assert.Equal(3, lines.Tables["VKPOS"].Rows.Count);
        Assert.Equal("上海纺织", Line(lines, "010")["KDNAME1"]);
        Assert.Equal("缩水率3%", Line(lines, "010")["PVKTTXT01"]);
        Assert.Equal("LI", Line(lines, "010")["PVKTTXT31"]);
        Assert.Equal("0", Line(lines, "030")["PTXTIPIND"].ToString());

        data.checkVK07 = true;
        lines = data.GetVKPOS(Order("25", "000101"));
        Assert.Equal("6", Line(lines, "030")["PTXTIPIND"].ToString());
        Assert.Equal("2", Line(lines, "010")["PTXTIPIND"].ToString());
    }

    [Fact]
    public void SavedTechnicalNotesReadBackAndListTheLineUnderItsUser()
    {
        VKPOSData data = LoggedIn("li", "li02");
        DataSet lines = data.GetVKPOS(Order("25", "000101"));
        DataRow line = Line(lines, "030");
        line["PVKTTXT01"] = "加急";
        // This empty note is expected to read back as a single dot, while the apostrophe and the
        // Chinese text must come back unchanged.
        line["PVKTTXT02"] = "";
        line["PVKTTXT03"] = "wash 40";
        line["PVKTTXT04"] = "it's";
        line["PVKTTXT05"] = "门幅150cm";
        data.UserGroup = "EDIT_TE";
        data.UpdateTXTKON(lines.Tables["VKPOS"], data.UserID, "EDIT_TE");

        line = Line(data.GetVKPOS(Order("25", "000101")), "030");
        Assert.Equal(new[] { "加急", ".", "wash 40", "it's", "门幅150cm" },
            Enumerable.Range(1, 5).Select(i => line["PVKTTXT0" + i].ToString()));
        Assert.Equal("LI", line["PVKTTXT31"]);
        DataTable technical = data.ListVKPOS(Criteria("VKPNEUDAT", "20261213")).Tables["EDIT_TE"];
        Assert.Equal("LI      ", technical.Select("VKPAUFLFD = '000101' AND VKPAUFPOS = '030'").Single()["EDIT_TE"]);

        // The query's claim of every note line (no group) ends for a blank user too.
        Assert.True(Task.Run(() => data.UpdateTXTKON(lines.Tables["VKPOS"], "        ", "ALL")).Wait(TimeSpan.FromSeconds(60)));
    }
}
