using System;

namespace Faturacao.Example
{
    /// <summary>The host's part: calls the library and prints what came back.</summary>
    public static class Program
    {
        public static void Main()
        {
            var sepa = new FicheiroSEPA(1, "remessa.xml", DateTime.Now, "");
            Console.WriteLine("SEPA message id: " + sepa.MsgId);
        }
    }
}
