/*
 * Tests BDLib against a fresh database file in a temporary folder of its own, made by the
 * constructor and removed with that folder in Dispose. The constructor seeds T_RSS with two rows
 * that the query tests read back. The import tests write a CSV into the same folder through
 * EcrireFichier, run ImporterFichier with type 1 or 2, then query the table it made.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace QUATEVIA.API.PP.UTILS.BD.Tests
{
    /// <summary>
    /// Tests de BDLib sur une base temporaire.
    /// </summary>
    public class BDLibTests : IDisposable
    {
        /// <summary>
        /// The Guid name keeps each test's folder apart, since xUnit builds a new instance for each
        /// test.
        /// </summary>
        private readonly string sDossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly BDLib bd;

        public BDLibTests()
        {
            bd = new BDLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(sDossier, "base.db"));
            bd.doREQ_ACT("CREATE TABLE T_RSS (IDX INTEGER, NOM TEXT)");
            // Rows go in out of IDX order, so the ORDER BY IDX at 232 must return "un" first.
            bd.doREQ_ACT("INSERT INTO T_RSS VALUES (7, 'sept'), (1, 'un')");
        }

        public void Dispose()
        {
            Directory.Delete(sDossier, true);
        }

        private string EcrireFichier(string sTexte)
        {
            // The name is fixed, so a second call overwrites the first file.
            string sNomFichier = Path.Combine(sDossier, "import.csv");
            File.WriteAllText(sNomFichier, sTexte);
            return sNomFichier;
        }

        [Fact]
        public void ActionPuisValeur()
        {
            Assert.Equal(7, Convert.ToInt32(bd.doREQ_SEL("SELECT MAX(IDX) FROM T_RSS")));
        }

        [Fact]
        public void SelectionDataSetEtDataTable()
        {
            DataSet ds = bd.doREQ_SEL_DS("SELECT NOM FROM T_RSS ORDER BY IDX", "RSS");
            Assert.Equal("un", ds.Tables["RSS"].Rows[0]["NOM"]);
            Assert.Equal(2, bd.doREQ_SEL_DT("SELECT * FROM T_RSS", "RSS").Rows.Count);
        }

        [Fact]
        public void TableExiste()
        {
            // Chaque instance garde sa propre base
            BDLib bdAutre = new BDLib("Data Source=" + Path.Combine(sDossier, "autre.db"));
            Assert.False(bdAutre.TableExists("T_RSS"));
            // The lower-case name is expected to match T_RSS.
            Assert.True(bd.TableExists("t_rss"));
            Assert.False(bd.TableExists("T_INCONNUE"));
        }

        [Fact]
        public void ImportAccess()
        {
            // Type 1 is expected to name the columns F1 and F2; the quoted field keeps its comma
            // and its doubled quotes become one. F2 > 10 keeps 45 and 300, so Martin comes first.
            bd.ImporterFichier(EcrireFichier("Dupont,9\n\"Martin, \"\"Paul\"\"\",45\nDurand,300\n"), "T_IMP", 1);
            DataTable dt = bd.doREQ_SEL_DT("SELECT F1 FROM T_IMP WHERE F2 > 10 ORDER BY F2", "T_IMP");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Martin, \"Paul\"", dt.Rows[0]["F1"]);

            bd.ImporterFichier(EcrireFichier("Leroy,1\n"), "T_IMP", 1);
            // A count of 1, not 4, means the second import replaced the table.
            Assert.Equal(1, Convert.ToInt32(bd.doREQ_SEL("SELECT COUNT(*) FROM T_IMP")));
        }

        [Fact]
        public void ImportSqlServer()
        {
            // Type 2 is expected to read the first line as column names.
            bd.ImporterFichier(EcrireFichier("NOM,MONTANT\nDupont,12\n"), "T_IMP", 2);
            Assert.Equal(12, Convert.ToInt32(bd.doREQ_SEL("SELECT MONTANT FROM T_IMP WHERE NOM = 'Dupont'")));
        }

        [Fact]
        public void Erreurs()
        {
            BDLibException ex = Assert.Throws<BDLibException>(() => bd.doREQ_ACT("INSERT INTO T_INCONNUE VALUES (1)"));
            Assert.StartsWith("INSERT INTO T_INCONNUE VALUES (1)" + Environment.NewLine, ex.Message);
            bd.doREQ_ACT("DROP TABLE T_INCONNUE");

            Assert.Throws<BDLibException>(() => bd.doREQ_SEL_DT("SELECT * FROM T_INCONNUE", "X"));
            Assert.Throws<BDLibException>(() => bd.ImporterFichier(Path.Combine(sDossier, "absent.csv"), "T_IMP", 1));
            // Type 3 is neither type 1 nor type 2.
            Assert.Throws<BDLibException>(() => bd.ImporterFichier(EcrireFichier("a,1\n"), "T_IMP", 3));
        }
    }
}
