// Stand-in for the MilaLia.Core library (not served): its connection strings by BdItem, kept in the store that
// the InovarMais.Core stand-in shares (SqliteStandIn.cs), so both libraries see a string set through either.
using MilaLia.Core.Shared;
using Stubs.Data;

namespace MilaLia.Core.Shared
{
    /// <summary>The databases of the suite.</summary>
    public enum BdItem
    {
        BD_SIGF_PROD
    }
}

namespace MilaLia.Core
{
    public static class SQL
    {
        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            ConnectionStrings.Set(bd.ToString(), connectionString);
        }

        public static string GetConnectionString(BdItem bd)
        {
            return ConnectionStrings.Get(bd.ToString());
        }
    }
}
