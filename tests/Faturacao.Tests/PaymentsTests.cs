using System.Numerics;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Payments: Multibanco references (IFThenPay, Eupago, IZIpay, Mozambique) and MB WAY.</summary>
    public class PaymentsTests
    {
        [Fact]
        public void ReferenciaMZ_NumeroUmEDigitosDeControloDaEntidade()
        {
            string r = ERVMZHelper.ReferenciaMB("19001", "20220007", "3", "125050");

            Assert.Equal("202200071", r.Substring(0, 9));
            Assert.Equal(11, r.Length);
            Assert.Equal(1, (int)(BigInteger.Parse("19001" + r) % 97));
        }
    }
}
