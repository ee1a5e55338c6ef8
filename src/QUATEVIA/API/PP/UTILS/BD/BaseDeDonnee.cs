/*
 * Wraps an OLE DB connection string and runs SQL through it: queries that fill a DataSet or
 * DataTable, a single-value query, action statements, a table-existence check from the schema, and
 * a CSV import built on the action method. Each call opens and closes its own connection or
 * adapter, so the only shared state is the connection string, which must be set before any call.
 * Most failures are rethrown as BDLibException carrying the original message. Action statements
 * beginning with DROP have their errors ignored, and the import relies on this to recreate its
 * target table.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    /// Description r閟um閑 de BDLib.
    /// </summary>
    public class BDLib
    {
        /// <summary>
        /// Read at each call, so changing it through ConnectionString redirects every later call.
        /// </summary>
        private string sConnectionBase;

        public string ConnectionString
        {
            get { return sConnectionBase; }
            set { sConnectionBase = value; }
        }

        public BDLib(string sCnxString)
        {
            ConnectionString = sCnxString;
        }  
    

        /// <summary>
        /// The data adapter opens and closes the connection itself while filling; the resulting
        /// table is named sNomTable inside the new DataSet.
        /// </summary>
        public DataSet doREQ_SEL_DS(string sRequete, string sNomTable)
        {
            OleDbDataAdapter OLEDBDA = null;

            try
            {
                OLEDBDA = new OleDbDataAdapter(sRequete, ConnectionString);
                DataSet ds = new DataSet();
                OLEDBDA.Fill(ds, sNomTable);
                OLEDBDA.Dispose();
                return ds;
            }
            catch (Exception ex)
            {
                throw new BDLibException(ex.Message, ex.InnerException);
            }
            finally
            {
                if (OLEDBDA != null)
                {
                    OLEDBDA.Dispose();
                }
            }
        }

        /// <summary>
        /// Same fill as doREQ_SEL_DS, then only the table is returned, looked up by the same name
        /// that was given to Fill.
        /// </summary>
        public DataTable doREQ_SEL_DT(string sRequete, string sNomTable)
        {
            OleDbDataAdapter OLEDBDA = null;

            try
            {
                OLEDBDA = new OleDbDataAdapter(sRequete, ConnectionString);
                DataSet ds = new DataSet();
                OLEDBDA.Fill(ds, sNomTable);

                DataTable dt = ds.Tables[sNomTable];

                OLEDBDA.Dispose();
                return dt;
            }
            catch (Exception ex)
            {
                throw new BDLibException(ex.Message, ex.InnerException);
            }
            finally
            {
                if (OLEDBDA != null)
                {
                    OLEDBDA.Dispose();
                }
            }
        }

        /// <summary>
        /// Execution d'une requ皻e d'action
        /// </summary>
        /// <param name="sRequete">Requ皻e SQL  appliquer</param>
        public void doREQ_ACT(string sRequete)
        {
            // Created outside the try so the finally can close and dispose it even when Open
            // fails.
            OleDbConnection cnx = new OleDbConnection(ConnectionString);
            OleDbCommand cmdDB = null;
            try
            {
                cnx.Open();
                cmdDB = new OleDbCommand(sRequete, cnx);
                // A timeout of 0 means the command waits with no time limit.
                cmdDB.CommandTimeout = 0;
                cmdDB.ExecuteNonQuery();
                cmdDB.Dispose();
            }
            catch (Exception ex)
            {
                // Errors from statements starting with DROP are swallowed, so dropping a missing
                // table is not an error. The test is case-sensitive, so a lower-case "drop" still
                // throws.
                if (!sRequete.StartsWith("DROP"))
                {
                    // The failing SQL is put before the message so the caller can see which
                    // statement failed.
                    throw new BDLibException(sRequete + Environment.NewLine + ex.Message, ex.InnerException);
                }
            }
            finally
            {
                if (cmdDB != null)
                {
                    cmdDB.Dispose();
                }
                if (cnx != null)
                {
                    cnx.Close();
                    cnx.Dispose();
                }
            }

        }

        /// <summary>
        /// SELECT permettant un GROUP BY, retourne le 1er champ.
        /// </summary>
        /// <param name="sRequete">Requ皻e SQL : au format SELECT MAX(IDXPMSI) FROM T_RSSHA___</param>
        public virtual object doREQ_SEL(string sRequete)
        {
            OleDbConnection cnx = new OleDbConnection(ConnectionString);
            OleDbCommand cmdDB = null;

            try
            {
                cnx.Open();
                using (cmdDB = new OleDbCommand(sRequete, cnx))
                {
                    try
                    { 
                        cmdDB.CommandTimeout = 0;
                        // ExecuteScalar gives the first column of the first row, e.g. the single
                        // value of SELECT MAX(...), or null when no row comes back.
                        return (cmdDB.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        // This wrapper is caught again by the outer catch and rewrapped with the
                        // same message.
                        throw new BDLibException(ex.Message, ex.InnerException);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BDLibException(ex.Message, ex.InnerException);
            }
            finally
            {
                if (cmdDB != null)
                {
                    cmdDB.Dispose();
                }
                if (cnx != null)
                {
                    cnx.Close();
                    cnx.Dispose();
                }
            }
        }

        public bool TableExists(string TableName)
        {
            OleDbConnection cnx = new OleDbConnection(ConnectionString);

            try
            {
                cnx.Open();
                // The restrictions are catalog, schema, table name and table type. Limiting the
                // type to TABLE leaves views and system tables out, so a row here means a user
                // table with that name.
                DataTable tables = cnx.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, TableName, "TABLE" });

                return (tables.Rows.Count > 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (cnx != null)
                {
                    cnx.Close();
                    cnx.Dispose();
                }
            }
        }

        /// <summary>
        /// Importe le contenu d'un fichier .CSV dans une table d'une base de donn閑s
        /// </summary>
        public void ImporterFichier(string sNomFichier, string sNomTable, int iTypBD)
        {

            string sReqImport = "";
            try
            {
                FileInfo FileInf = new FileInfo(sNomFichier);

                // iTypBD picks the SQL dialect; any other value leaves sReqImport empty.
                switch (iTypBD)
                {
                    case 1: //Access
                        // With the Jet text driver the folder is the database and the file is the
                        // table, e.g. C:\data\in.csv gives Database=C:\data and [in.csv]. HDR=no
                        // reads the first line as data, not column names.
                        sReqImport = "SELECT * INTO " + sNomTable + " FROM [Text;Database=" + FileInf.DirectoryName + ";HDR=no;FMT=Delimited]." + "[" + FileInf.Name + "]";
                        break;

                    case 2:
                        // OPENROWSET through the Jet provider. Quotes in the folder and file name
                        // are doubled because both sit inside SQL string literals, and a null
                        // DirectoryName becomes empty.
                        sReqImport = "SELECT * INTO " + sNomTable + " FROM OPENROWSET" +
                            "('Microsoft.Jet.OLEDB.4.0'," + "'Text;Database=" +
                            (FileInf.DirectoryName ?? "").Replace("'", "''") + ";',"+
                            "'SELECT * FROM " + FileInf.Name.Replace("'", "''") + "')";

                        break;
                }

                // The drop runs first so SELECT INTO can create the table anew; when the table is
                // absent, doREQ_ACT ignores the DROP error.
                doREQ_ACT("DROP TABLE " + sNomTable);
                doREQ_ACT(sReqImport);
            }
            catch (Exception ex)
            {
                throw new BDLibException(ex.Message, ex.InnerException);
            }

        }
    }

    /// <summary>
    /// Raised by BDLib methods to wrap database failures.
    /// </summary>
    public class BDLibException : Exception
    {

        public BDLibException()
        {
        }

        public BDLibException(string message)
            : base(message)
        {
        }

        public BDLibException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

}
