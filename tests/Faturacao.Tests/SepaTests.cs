/*
 * Checks that a SEPA file's message id is its creation time as yyyyMMddHHmmss, a hyphen, then its
 * id.
 */
using System;
using Xunit;

namespace Faturacao.Tests
{
    public class SepaTests
    {
        [Fact]
        public void FicheiroSEPA_MsgId_IsCreationTimeAndId()
        {
            var f = new FicheiroSEPA(12, "remessa.xml", new DateTime(2024, 3, 5, 14, 7, 9), "/tmp/remessa.xml");
            Assert.Equal("20240305140709-12", f.MsgId);
        }
    }
}
