/*
 * Keeps strings in a SQLite file in the program's data directory: a docs table of text rows linked
 * by a parent id, and an FTS4 table for full-text search over content keyed by docid. DbBase holds
 * one connection, which the first execNonQuery or getCmd call opens. getCmd also adds LIMIT and
 * OFFSET when it is given a positive limit. Db builds its inserts, updates, searches, paged child
 * lookups and deletes on those two helpers. For a new file, makeTables creates the file and schema
 * before the other calls are used, and Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SQLite;
using System.Data;

namespace pdfMachineMerge
{
    public class Db : DbBase
    {

        public Db()
            : base()
        {
            dbFile = Program.getDataDir() + "mergedb.s3db";
        }


        public void makeTables()
        {
            // The file is created first, so the execNonQuery calls that follow open their
            // connection on it.
            SQLiteConnection.CreateFile(dbFile);
            execNonQuery("CREATE VIRTUAL TABLE fts_data USING fts4(content, tokenize=porter, order=desc);");
            execNonQuery("CREATE TABLE [docs] (\r\n[docid] INTEGER  PRIMARY KEY AUTOINCREMENT NULL,\r\n[string] TEXT  NULL,\r\n[parent] INTEGER  NULL\r\n);");
            execNonQuery("CREATE INDEX [IDX_DOCS_parent] ON [docs]([parent]  ASC);");
        }



        /// <summary>
        /// The caller chooses docid, which becomes the FTS row id, so a search returns exactly the
        /// ids passed in here; any affected-row count other than one throws.
        /// </summary>
        public void ftsInsert(long docid, string content)
        {
            // insert a new record into the FTS table
            var cmd = getCmd(string.Format("INSERT INTO fts_data(docid, content) VALUES ({0}, @content);", docid));
            cmd.Parameters.Add(new SQLiteParameter("@content", content));
            if (cmd.ExecuteNonQuery() != 1)
                throw new Exception("error inserting record " + docid.ToString());
        }



        /// <summary>
        /// Runs two queries: count gets every match regardless of paging, while the returned list
        /// holds only the requested page, or all matches when limit is 0.
        /// </summary>
        public List<long> ftsSearch(string searchText, out long count, long limit = 0, long offset = 0)
        {
            // get count of possible hits
            SQLiteCommand cmd = getCmd("SELECT count(*) from fts_data where content MATCH @str");
            cmd.Parameters.Add(new SQLiteParameter("@str", searchText));
            count = (long)cmd.ExecuteScalar();

            // With limit 10 and offset 20 this becomes "... MATCH @str LIMIT 10  OFFSET 20;".
            cmd = getCmd("SELECT docid from fts_data where content MATCH @str", limit, offset);
            cmd.Parameters.Add(new SQLiteParameter("@str", searchText));

            SQLiteDataReader result = cmd.ExecuteReader();
            List<long> res = new List<long>();

            while (result.Read())
            {
                long docid = result.GetInt64(0);
                res.Add(docid);
            }
            result.Close();
            return res;
        }



        public long strInsert(string str, long parentId)
        {
            // The INSERT yields no result set, so ExecuteScalar returns the SELECT's value, the
            // docid just assigned on this connection.
            var cmd = getCmd(@"INSERT INTO docs(string, parent) VALUES (@str, @parent);SELECT last_insert_rowid() AS RecordID;");
            cmd.Parameters.Add(new SQLiteParameter("@str", str));
            cmd.Parameters.Add(new SQLiteParameter("@parent", parentId));
            return (long)cmd.ExecuteScalar();
        }

        public void strUpdate(long id, string str, long parentId)
        {
            var cmd = getCmd(@"UPDATE docs SET string=@str, parent=@parent WHERE docid= " + id.ToString() + ";");
            cmd.Parameters.Add(new SQLiteParameter("@str", str));
            cmd.Parameters.Add(new SQLiteParameter("@parent", parentId));
            // An id with no row updates nothing and so throws.
            if (cmd.ExecuteNonQuery() != 1)
                throw new Exception("error updating record " + id.ToString());
        }

        public string strGet(long docid)
        {
            var cmd = getCmd(string.Format("SELECT string from docs where docid = {0};", docid));
            Object result = cmd.ExecuteScalar();
            // Null means no row; a row whose string is NULL gives an empty string, since DBNull's
            // ToString is empty.
            if (result == null)
                return null;
            return result.ToString();
        }


        /// <summary>
        /// count covers all children of parentid; the list holds one page of them.
        /// </summary>
        public List<StringRec> getWithSameParent(long parentid, out long count, long limit = 0, long offset = 0)
        {
            // do the count
            var cmd = getCmd("SELECT count(*) FROM docs WHERE parent = " + parentid.ToString());
            count = (long)cmd.ExecuteScalar();

            // then do the query
            return getWithSameParent(parentid, limit, offset);

        }

        public List<StringRec> getWithSameParent(long parentId, long limit = 0, long offset = 0)
        {
            List<StringRec> result = new List<StringRec>();
            // Newest rows come first because docid autoincrements.
            var cmd = getCmd(string.Format("SELECT docid, string from docs where parent = {0} ORDER BY docid DESC;", parentId), limit, offset);
            SQLiteDataReader dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                result.Add(new StringRec() { docid = dataReader.GetInt64(0), str = dataReader.GetString(1) });
            }
            dataReader.Close();
            return result;
        }

        /// <summary>
        /// This does all recs with the same parent
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="callback"></param>
        public void getWithSameParent(long parentId, Func<StringRec, int> callback)
        {
            // No paging: every child row is passed to the callback while the reader is open, and
            // the callback's return value is ignored.
            var cmd = getCmd(string.Format("SELECT docid, string from docs where parent = {0} ORDER BY docid DESC;", parentId));
            SQLiteDataReader dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                callback(new StringRec() { docid = dataReader.GetInt64(0), str = dataReader.GetString(1) });
            }
            dataReader.Close();
        }


        public void deleteRecs(long id)
        {
            // Removes the record and its direct children only; grandchildren keep their parent id.
            var cmd = getCmd(string.Format("DELETE FROM docs WHERE docid = {0} OR parent = {1} ;", id, id));
            cmd.ExecuteNonQuery();
        }


    }

    /// <summary>
    /// One docs row as returned by the child lookups: its id and its text.
    /// </summary>
    public class StringRec
    {
        public long docid;
        public string str;

        public StringRec()
        {
        }
    }

    public class DbBase : IDisposable
    {
        public SQLiteConnection Connection;

        public string dbFile { get; set; }

        public DbBase()
        {

        }

        public void Dispose()
        {
            if (Connection != null)
                Connection.Close();
            GC.SuppressFinalize(this);
        }

        public string getConnectString()
        {
            return string.Format("Data Source={0};Version=3;", dbFile);
        }

        public SQLiteConnection openConnection()
        {
            // Replaces the stored Connection, which the other helpers then reuse.
            Connection = new SQLiteConnection(getConnectString());
            Connection.Open();
            return Connection;
        }

        public void execNonQuery(string cmdS)
        {
            if (Connection == null)
                openConnection();
            var cmd = Connection.CreateCommand();
            cmd.CommandText = cmdS;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A limit of 0 or less leaves sql unchanged and ignores offset.
        /// </summary>
        public SQLiteCommand getCmd(string sql, long limit = 0, long offset = 0)
        {
            if (Connection == null)
                openConnection();

            if (limit > 0)
            {
                // The trailing semicolon is removed so that LIMIT lands inside the statement
                // rather than after its end.
                if (sql.EndsWith(";"))
                    sql = sql.Substring(0, sql.Length - 1);
                sql = sql + " LIMIT " + limit.ToString() + "  OFFSET " + offset.ToString();
                sql += ";";
            }

            var cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }


    }
}
