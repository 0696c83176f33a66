/*
 * Maps a table name to the query that reads all of its rows and to the column its rows are sorted
 * by, so both database readers fetch and order each table the same way.
 */
using System.Linq;

namespace DORTAFEN.Migration
{
    public class CommonHelper
    {

        /// <summary>
        /// Takes a name from the TableName enum and returns a select-all statement, writing the
        /// bracketed sort column to sortByColumn. For example, "MaterialType" gives "select * from
        /// [materialtype]" and "[materialtypeid]". Any other name leaves both as empty strings,
        /// which the Access reader treats as a table it cannot read.
        /// </summary>
        public static string GetCommand(string tableName, out string sortByColumn)
        {
            string statement = string.Empty;
            sortByColumn = string.Empty;
            switch (tableName)
            {
                case "MachineMaster":
                    sortByColumn = "[machineid]";
                    statement = "select * from [machinemaster]";
                    break;
                case "MaterialMaster":
                    sortByColumn = "[materialid]";
                    statement = "select * from [materialmaster]";
                    break;
                case "MaterialType":
                    sortByColumn = "[materialtypeid]";
                    statement = "select * from [materialtype]";
                    break;
                case "MaterialThickness":
                    sortByColumn = "[materialthicknessid]";
                    statement = "select * from [materialthickness]";
                    break;
                case "MaterialLeadSettings":
                    sortByColumn = "[materialleadsettingsid]";
                    statement = "select * from [materialleadsettings]";
                    break;
                case "MaterialAlternativeLeadSettings":
                    sortByColumn = "[materialalternativeleadsettingsid]";
                    statement = "select * from [materialalternativeleadsettings]";
                    break;
            }

            return statement;
        }
    }



}
