// Stand-in de System.Data.OleDb hors de Windows, où les fournisseurs OLE DB (Jet, SQL Server) ne tournent pas.
// Seuls les membres qu'appelle BDLib : le travail passe à un fichier SQLite (Microsoft.Data.Sqlite), celui que
// nomme le "Data Source" de la chaîne de connexion. Les deux requêtes d'import de BDLib.ImporterFichier
// y sont jouées comme le ferait le pilote texte de Jet.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
    }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection cnxSqlite;

        public OleDbConnection(string sCnxString)
        {
            DbConnectionStringBuilder oChaine = new DbConnectionStringBuilder();
            oChaine.ConnectionString = sCnxString;
            cnxSqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)oChaine["Data Source"] }.ToString());
        }

        public void Open()
        {
            cnxSqlite.Open();
        }

        public void Close()
        {
            cnxSqlite.Close();
        }

        public void Dispose()
        {
            cnxSqlite.Dispose();
        }

        /// <summary>
        /// Tables du nom et du type demandés (restrictions : catalogue, schéma, nom, type), nom comparé sans la casse comme Jet.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            using (SqliteCommand cmdDB = new SqliteCommand("SELECT name AS TABLE_NAME, upper(type) AS TABLE_TYPE FROM sqlite_master WHERE name = @nom COLLATE NOCASE AND upper(type) = @type", cnxSqlite))
            {
                cmdDB.Parameters.AddWithValue("@nom", restrictions[2]);
                cmdDB.Parameters.AddWithValue("@type", restrictions[3]);
                DataTable dt = new DataTable("TABLES");
                dt.Load(cmdDB.ExecuteReader());
                return dt;
            }
        }
    }

    public class OleDbCommand : IDisposable
    {
        // SELECT * INTO des deux types de ImporterFichier : 1 (Access, pilote texte) et 2 (SQL Server, OPENROWSET)
        private static readonly Regex rxImport = new Regex(@"^SELECT \* INTO (?<table>\S+) FROM (?:\[Text;Database=(?<dossier>[^;]*);(?<options>.*)\]\.\[(?<fichier>.*)\]|(?<ors>OPENROWSET)\('[^']*','Text;Database=(?<dossier>[^;]*);(?<options>.*)','SELECT \* FROM (?<fichier>.*)'\))$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex rxChamp = new Regex("(?:^|,)(?:\"(?<guillemets>(?:[^\"]|\"\")*)\"|(?<brut>[^,]*))");

        private SqliteCommand cmdSqlite;

        public OleDbCommand(string sRequete, OleDbConnection cnx)
        {
            // Une requête vide lève une erreur, comme chez le fournisseur réel (SQLite ne ferait rien)
            if (string.IsNullOrWhiteSpace(sRequete))
            {
                throw new InvalidOperationException("Requête vide");
            }
            cmdSqlite = new SqliteCommand(sRequete, cnx.cnxSqlite);
        }

        public int CommandTimeout
        {
            get { return cmdSqlite.CommandTimeout; }
            set { cmdSqlite.CommandTimeout = value; }
        }

        public object ExecuteScalar()
        {
            return cmdSqlite.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            Match mImport = rxImport.Match(cmdSqlite.CommandText);
            if (!mImport.Success)
            {
                return cmdSqlite.ExecuteNonQuery();
            }

            // Le fichier est une table du dossier, comme pour le pilote texte : pas de chemin
            string sFichier = mImport.Groups["dossier"].Value + Path.DirectorySeparatorChar + mImport.Groups["fichier"].Value;
            if (mImport.Groups["ors"].Success)
            {
                sFichier = sFichier.Replace("''", "'");
            }
            List<string> lLignes = new List<string>(File.ReadAllLines(sFichier));
            lLignes.RemoveAll(string.IsNullOrWhiteSpace);

            // Colonnes nommées par la 1ère ligne (HDR=yes par défaut), sinon F1, F2, ...
            List<string> lColonnes = LireChamps(lLignes[0]);
            List<string> lParametres = new List<string>();
            bool bEntete = !Regex.IsMatch(mImport.Groups["options"].Value, "HDR=no", RegexOptions.IgnoreCase);
            for (int i = 0; i < lColonnes.Count; i++)
            {
                string sColonne = bEntete ? lColonnes[i] : "F" + (i + 1);
                lColonnes[i] = "\"" + sColonne.Replace("\"", "\"\"") + "\" NUMERIC";
                lParametres.Add("@p" + i);
            }
            if (bEntete)
            {
                lLignes.RemoveAt(0);
            }

            string sNomTable = mImport.Groups["table"].Value;
            using (SqliteTransaction tr = cmdSqlite.Connection.BeginTransaction())
            using (SqliteCommand cmdDB = new SqliteCommand("CREATE TABLE " + sNomTable + " (" + string.Join(", ", lColonnes) + ")", cmdSqlite.Connection, tr))
            {
                cmdDB.ExecuteNonQuery();
                cmdDB.CommandText = "INSERT INTO " + sNomTable + " VALUES (" + string.Join(", ", lParametres) + ")";
                foreach (string sLigne in lLignes)
                {
                    cmdDB.Parameters.Clear();
                    List<string> lChamps = LireChamps(sLigne);
                    for (int i = 0; i < lChamps.Count; i++)
                    {
                        cmdDB.Parameters.AddWithValue("@p" + i, lChamps[i] == "" ? (object)DBNull.Value : lChamps[i]);
                    }
                    cmdDB.ExecuteNonQuery();
                }
                tr.Commit();
            }
            return lLignes.Count;
        }

        /// <summary>
        /// Champs d'une ligne délimitée par des virgules : un champ entre guillemets peut tenir des virgules, "" y vaut un guillemet.
        /// </summary>
        private static List<string> LireChamps(string sLigne)
        {
            List<string> lChamps = new List<string>();
            foreach (Match mChamp in rxChamp.Matches(sLigne))
            {
                lChamps.Add(mChamp.Groups["guillemets"].Success ? mChamp.Groups["guillemets"].Value.Replace("\"\"", "\"") : mChamp.Groups["brut"].Value);
            }
            return lChamps;
        }

        public void Dispose()
        {
            cmdSqlite.Dispose();
        }
    }

    public class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(string sRequete, string sCnxString)
        {
            SelectCommand = new SqliteCommand(sRequete, new OleDbConnection(sCnxString).cnxSqlite);
        }
    }
}
