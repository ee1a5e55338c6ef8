#:project ../src/BDLib.csproj
// Exemple : importe un fichier .CSV dans une base, puis en affiche les lignes.
// dotnet run example/Exemple.cs -- base.db example/clients.csv
using System;
using System.Data;
using QUATEVIA.API.PP.UTILS.BD;

BDLib bd = new BDLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + args[0]);
bd.ImporterFichier(args[1], "T_CLIENTS", 1);

Console.WriteLine("Table T_CLIENTS : " + bd.TableExists("T_CLIENTS"));
Console.WriteLine("Lignes : " + bd.doREQ_SEL("SELECT COUNT(*) FROM T_CLIENTS"));
foreach (DataRow dr in bd.doREQ_SEL_DT("SELECT * FROM T_CLIENTS", "T_CLIENTS").Rows)
{
    Console.WriteLine(string.Join(" | ", dr.ItemArray));
}
