namespace Faturacao.Services
{
    public partial class FaturacaoService
    {
    }
}
