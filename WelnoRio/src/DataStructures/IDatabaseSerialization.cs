using System.Linq;
using System.Data;

namespace WelnoRio.DataStructures
{
    /// <summary>
    /// Maps a type T to one table: Insert produces SQL text, Select rebuilds T from rows.
    /// </summary>
    public interface IDatabaseSerialization <T>
    {


        //for inserting data into the database, akin to 'INSERT INTO table....' Where the ID might not be known yet
        string IDColumnName { get; }

        string TableName { get; }

        /// <summary>
        /// Default -1 lets implementers be called when the ID is not known yet.
        /// </summary>
        string Insert(int nID = -1);

        //for reading data from the database in the form of a Data Table, populating a DataStructure and returning it
        T Select(System.Data.DataTable table);

    }
}
