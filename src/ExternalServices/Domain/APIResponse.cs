using System.Net;
namespace Faturacao.ExternalServices.Domain
{
public class APIResponse<T>
{
    /// <summary>
    /// Dados resultado da solicitação inicial.
    /// </summary>
    public T Dados { get; set; }

    /// <summary>
    /// Indica se a solicitação foi ou não sucedida.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Mensagem de resultado da solicitação, por exemplo:
    /// "Ok", "Sucesso", "Erro ... ao processar solicitação"	
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Detalhes do erro em caso de Success = false.
    /// </summary>
    public string Details { get; set; }
    /// <summary>
    /// Status de resposta da solicitação.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Dados and Success keep their type defaults, so a bare instance reports failure with status
    /// OK until SetValores is called.
    /// </summary>
    public APIResponse()
    {
        this.Message = "";
        this.Details = "";
        this.StatusCode = HttpStatusCode.OK;
    }


    public APIResponse(T Dados, bool Success, string Message, string Details, HttpStatusCode StatusCode)
    {
        SetValores(Dados, Success, Message, Details, StatusCode);
    }

    /// <summary>
    /// Replaces every field at once, so a reused instance keeps nothing from an earlier reply.
    /// </summary>
    public void SetValores(T Dados, bool Success, string Message, string Details, HttpStatusCode StatusCode)
    {
        this.Dados = Dados;
        this.Success = Success;
        this.Message = Message;
        this.Details = Details;
        this.StatusCode = StatusCode;
    }
}
}
