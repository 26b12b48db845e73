using System;
namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Usado nos pedidos efetuados ao componente Documentos
    /// </summary>
    /// <typeparam name="T">Tipo de dados devolvidos pelo componente Documentos
    /// </typeparam>
    public class ServerRequest<T>
    {
        /// <summary>
        /// Holds the data returned by the Documentos component when Success is true.
        /// </summary>
        public T Dados { get; set; }
        public Boolean Success { get; set; }
        public String Message { get; set; }
        public String Details { get; set; }

        public ServerRequest() { }

        /// <summary>
        /// Sets the data, the success flag, the message and the details in one call, so a reply
        /// never keeps values from an earlier one.
        /// </summary>
        public void AtualizaDados(T Dados, Boolean Sucesso, String Msg, String Detalhes)
        {
            this.Dados = Dados;
            this.Success = Sucesso;
            this.Message = Msg;
            this.Details = Detalhes;
        }
    }
}
