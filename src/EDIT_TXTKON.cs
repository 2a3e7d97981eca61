/*
 * Holds a user ID, a user group and a list of strings for editable lines, all starting empty.
 */
using System.Collections.Generic;

namespace WPFExcelReport
{
   public class EDIT_TXTKON
    {
       public string UserID ;
       public string UserGroup ;
       public List<string> EditibleLine;

       public EDIT_TXTKON()
       {
           UserID = "";
           UserGroup = "";
           EditibleLine = new List<string>();
       }
    }
}
