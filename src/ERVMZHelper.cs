/*
 * Returns fixed entity codes and builds payment references ending in a two-digit mod-97 check.
 */
namespace Faturacao
{
	public class ERVMZHelper
	{
		public static string EntidadeDaData1()
		{
			return "19001";
		}
		public static string EntidadeDaData2()
		{
			return "19002";
		}
		public static string EntidadeDaData3()
		{
			return "19003";
		}
		public static string ReferenciaMB(string ent, string numerofaturacodigoestudante, string mes, string valor)
		{
			string refMB = ent + numerofaturacodigoestudante + "1";
			char[] refmbarry = refMB.ToCharArray();
			int lengthrefmb = refmbarry.Length;
			int somatorio = 0;
			int resul = 0;
			int nums;

			// Each digit is folded into a running remainder modulo 97; a non-digit character makes
			// int.Parse throw.
			for (int j = 1; j <= lengthrefmb; j++)
			{
				nums = int.Parse(refmbarry[j - 1].ToString());
				resul = nums + somatorio;
				somatorio = (resul * 10) % 97;

			}
			int chk1 = (somatorio * 10) % 97;
			// The result is 2 to 98, padded to two digits; ent shapes the check but is left out of
			// the returned reference.
			int chk2 = 98 - chk1;
			string chkrefmb = chk2.ToString().PadLeft(2, '0');

			string referencia = numerofaturacodigoestudante + "1" + chkrefmb;

			return referencia;
		}
	}
}
