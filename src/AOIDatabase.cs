/*
 * Abstract base for the storage back ends that record CellItem and XYTItem rows, holding the
 * connection settings, table names, storage directory, active file name and table date that Access
 * and AccessMySql share; subclasses supply CreateFile and the two Insert overloads, and
 * DateWatcher drives them through this type.
 */
using System.Collections.Generic;

namespace Database
{
    public abstract class AOIDatabase
    {


        public string connMysqlStr = "PORT=3306;Data Source=localhost;PASSWORD=YOUR_PASSWORD;USER ID=root;";

        public const string connPtsqlStr = "PORT=5432;HOST=localhost;PASSWORD=YOUR_PASSWORD;USER ID=postgres;";
        public const string DbName = "aoidb";
        public const string Provider = "Provider = Microsoft.ACE.OLEDB.12.0;";
        public const string TableCell = "Cell";
        public const string TableXYT = "XYT";
        public const string TablePWD = "UserPwd";


        private List<string> _tableInsertCmdTexts;
        public object _object;

        public string Dir = "database";
        public bool IsEnabled { get; set; }
        public string ActiveFile { get; set; }
        /// <summary>
        /// AccessMySql.CreateFile overwrites this, and it becomes the suffix of the per-day table
        /// names.
        /// </summary>
        public string TableDate = "20210101";

        public AOIDatabase()
        {
        }

        public abstract void Insert(CellItem item);
        public abstract void Insert(XYTItem item);

        public abstract void CreateFile(string fileName);


    }
}
