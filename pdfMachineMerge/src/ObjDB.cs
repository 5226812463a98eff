/*
 * Stores and reads string values by string id in a SQLite file, config.s3db, in the program's data
 * directory. The constructor builds the file and its keyval table only when the file is absent,
 * and storeOb and getOb depend on that table.
 */
using LumenWorks.Framework.IO.Csv;
using Microsoft.CSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;

namespace pdfMachineMerge
{
    public class ObjDB : DbBase
    {

       


        public ObjDB()
        {
            dbFile = Program.getDataDir() + "config.s3db";
            // An existing file is used as it is, and the table is created only together with a new
            // file.
            if(!File.Exists(dbFile))
            {
                makeTables();
            }
        }

        public void makeTables()
        {
            SQLiteConnection.CreateFile(dbFile);
            execNonQuery("CREATE TABLE [keyval] ([id] STRING PRIMARY KEY, [value] TEXT STRING);");
        }

        public void storeOb(string id, string value)
        {
            // A second store with the same id replaces the earlier value, so each id holds one
            // value.
            SQLiteCommand cmd = getCmd("INSERT OR REPLACE INTO keyval(id, value) VALUES (@id, @value);");
            cmd.Parameters.Add(new SQLiteParameter("@id", id));
            cmd.Parameters.Add(new SQLiteParameter("@value", value));
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("error inserting keyval record " + id);
            }
        }

        public string getOb(string id)
        {
            SQLiteCommand cmd = getCmd("SELECT value from keyval where id = @id;");
            cmd.Parameters.Add(new SQLiteParameter("@id", id));
            // When no row matches the id, ExecuteScalar gives null, so a missing id returns null.
            return (string)cmd.ExecuteScalar();

        }

    }

}
