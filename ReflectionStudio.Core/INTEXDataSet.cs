using System.Data;

namespace ReflectionStudio.Core.Database
{
    /// <summary>
    /// The data set a screen merges its query results into and binds its grids to.
    /// </summary>
    public class INTEXDataSet : DataSet
    {
    }
}
