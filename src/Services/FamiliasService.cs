using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using System.Data;

namespace Faturacao.Services
{
    /// <summary>
    /// Writes and deletes go to the remote invoicing service first, and the local database is
    /// touched only when that call returns no error text. Reads come only from the local database.
    /// </summary>
    public class FamiliasService
    {
        private API.V1.AcessoAoServico ApiAcesso;
        private API.V2.APIFamilias apifamilias;
        private AcessoServico DadosAcesso;
        Faturacao.ExternalServices.WebServiceFaturacao.Familias.WsFamiliasService Servico;

        string _cnnIdent;
        /// <summary>
        /// Identificação da empresa
        /// </summary>
        private string CnnIdent
        {
            get { return _cnnIdent; }
            set { _cnnIdent = value; }
        }


        /// <summary>
        /// Servico Familias.
        /// </summary>
        /// <param name="cnnIdent">Identificação da empresa</param>
        public FamiliasService(string cnnIdent)
        {
            this.CnnIdent = cnnIdent;
            this.ApiAcesso = new API.V1.AcessoAoServico(this.CnnIdent);
            // The access data is read with key 1 for this company, and the remote service is built
            // from it. Both happen in the constructor, so a failure here stops the object from
            // being created.
            this.DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            this.apifamilias = new API.V2.APIFamilias(this.CnnIdent);
            this.Servico = new Faturacao.ExternalServices.WebServiceFaturacao.Familias.WsFamiliasService(DadosAcesso);
        }

        /// <summary>
        /// Retorna as familias definidas na base de dados
        /// </summary>
        /// <returns></returns>
        public List<Familias> GetFamilias()
        {
            return apifamilias.GetFamilias();
        }

        /// <summary>
        /// Insere ou Actualiza uma familia de acordo com o Id da familia.
        /// </summary>
        /// <param name="familia">Dados da Familia</param>
        /// <returns>Se corre mal uma string não vazia</returns>
        public string GravaFamilia(Familias familia)
        {
            string erro = "";
            // Any non-blank erro counts as a failure. A message made only of spaces is treated as
            // success.
            Servico.SaveFamilias(familia, out erro);
            
            //Só grava na base de dados local se o serviço remoto gravar bem.
            if(string.IsNullOrWhiteSpace(erro))
                familia = this.apifamilias.SaveFamilia(familia);

            // The saved Familia returned by the local store is assigned only to the parameter, so
            // the caller never sees it. Callers should rely only on the error text.
            return erro;
        }

        /// <summary>
        /// Retorna as Sub Familias na base de dados
        /// </summary>
        /// <returns></returns>
        public List<SubFamilias> GetSubFamilias()
        {
            return apifamilias.GetSubFamilias();
        }

        /// <summary>
        /// Retorna a lista das sub Familias de uma familia
        /// </summary>
        /// <param name="familia"></param>
        /// <returns></returns>
        public List<SubFamilias> GetSubFamilias(string familia)
        {
            return apifamilias.GetSubFamilias(familia);
        }

        /// <summary>
        /// Insere ou Actualiza uma subfamilia de acordo com o Id da familia especificadoe o codigo da subfamilia
        /// </summary>
        /// <param name="subFamilia">Dados da subfamilia</param>
        /// <returns>se correr mal será devolvido uma string com o descritivo do erro</returns>
        public string GravaSubFamilia(SubFamilias subFamilia)
        {
            string erro = "";
            Servico.SaveSubFamilias(subFamilia, out erro);
            if (string.IsNullOrWhiteSpace(erro))
                subFamilia = this.apifamilias.SaveSubFamilia(subFamilia);
            return erro;
        }

        /// <summary>
        /// An empty return means both deletions ran. Otherwise the subfamily stays in the local
        /// database.
        /// </summary>
        public string ApagarSubFamilia(SubFamilias subFamilia)
        {
            string erro = "";
            //eliminar SubFamilia primeiro do sistema de faturação
            Servico.ApagarSubFamilias(subFamilia, out erro);
            //Se correu tudo bem então eliminar da base de dados
            if (string.IsNullOrWhiteSpace(erro))
                this.apifamilias.ApagaSubFamilia(subFamilia);
            return erro;
        }

        /// <summary>
        /// Apagar uma familia e respetivas subfamilias. Atenção se existirem documentos no sistema de faturação com artigos da familias/subfamilias não irá apagar nem desta em questão
        /// </summary>
        /// <param name="familia"></param>
        /// <returns></returns>
        public string ApagarFamilia(Familias familia)
        {
            string erro = "";
            // If the remote service refuses, for example because invoiced documents use this
            // family, the local rows are kept.
            Servico.ApagarFamilias(familia, out erro);
            if (string.IsNullOrWhiteSpace(erro))
                this.apifamilias.ApagaFamilia(familia);
            return erro;
        }

        /// <summary>
        /// cria uma tabela/DataTable com as famílias. Coluna[0] = Id, Coluna[1]=Descricao
        /// </summary>
        /// <returns></returns>
        public DataTable GetDTFamilia()
        {
            DataTable tabela = new DataTable();
            tabela.Columns.Add("ID", typeof(string));
            tabela.Columns.Add("Descricao", typeof(string));
            // The AcceptChanges calls mark the rows as unchanged, so the table comes back with no
            // pending changes.
            tabela.AcceptChanges();

            // The blank first row gives selection lists a "no family" choice. It is always there,
            // even when the list is empty.
            tabela.Rows.Add("", "");
            List<Familias> familias = GetFamilias();
            foreach (Familias item in familias)
            {
                tabela.Rows.Add(item.Familia, item.Descricao);
            }
            tabela.AcceptChanges();

            return tabela;
        }

        /// <summary>
        /// cria uma tabela/DataTable com as subfamilias. Coluna[0] = Id, Coluna[1]=Descricao
        /// </summary>
        /// <param name="familia">filtrar pela familia informada. Só será armazenado as subfamilias associadas a esta familia</param>
        /// <returns></returns>
        public DataTable GetDTSubFamilias(string familia)
        {
            DataTable tabela = new DataTable();
            tabela.Columns.Add("ID", typeof(string));
            tabela.Columns.Add("Descricao", typeof(string));
            tabela.AcceptChanges();

            // A blank first row is always present, so a family with no subfamilies still yields a
            // table with one empty row.
            tabela.Rows.Add("", "");
            List<SubFamilias> familias = GetSubFamilias(familia);
            foreach (SubFamilias item in familias)
            {
                tabela.Rows.Add(item.SubFamilia, item.Descricao);
            }
            tabela.AcceptChanges();

            return tabela;
        }
    }
}
