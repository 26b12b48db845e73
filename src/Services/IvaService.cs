/*
 * Builds IVA rate and exemption-reason lists, and DataTables with ID and Descricao columns for
 * dropdowns. Rates come from the billing documents web service through GetListaTaxaIva, which
 * GetDTTaxasIva calls itself, while the other methods take a list of CodigosIVA that is already
 * loaded. Exemption reasons come only from rates typed "ISE" with a zero rate and a reason code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;



namespace Faturacao.Services
{
    public class IvaService
    {
        

        public IvaService()
        {
            
        }




        /// <summary>
        /// Devolve a lista de codigos de isencao
        /// </summary>
        /// <returns></returns>
        public List<MotivosIsencaoIVA> GetListaMotivosIsencaoIva(List<CodigosIVA> LstTaxasIva)
        {
            List<MotivosIsencaoIVA> lstMotivosIsencao = new List<MotivosIsencaoIVA>();
            //Tirar as taxas com isenção do serviço
            List<CodigosIVA> LstTxIsencoes = LstTaxasIva.FindAll(x => x.TipoTaxa == "ISE" && x.Taxa == 0 && !string.IsNullOrEmpty(x.CodigoMotivoIsencao));
            
            MotivosIsencaoIVA mot;
            foreach (CodigosIVA tx in LstTxIsencoes) {
                // The ID is the reason code, and the text shows the code, then "»", then the
                // reason.
                mot = new MotivosIsencaoIVA(tx.CodigoMotivoIsencao, tx.CodigoMotivoIsencao + " » " + tx.MotivoIsencao);
                lstMotivosIsencao.Add(mot);
            }
            
            return lstMotivosIsencao;
        }


        /// <summary>
        /// Devolve uma datatable com o codigo e a descrição para ser lida no dropdown (motivos de isenção)
        /// </summary>
        /// <param name="LstTaxasIva"></param>
        /// <returns></returns>
        public DataTable GetDTMotivosIsencaoIva(List<CodigosIVA> LstTaxasIva)
        {
            DataTable lstMotivosIVA = new DataTable();
            lstMotivosIVA.Columns.Add("ID", typeof(string));
            lstMotivosIVA.Columns.Add("Descricao", typeof(string));
            lstMotivosIVA.AcceptChanges();
            // The leading blank row gives the dropdown an empty choice before the reasons;
            // AcceptChanges then marks all rows as unchanged.
            lstMotivosIVA.Rows.Add("", "");
            foreach (MotivosIsencaoIVA motivo in GetListaMotivosIsencaoIva(LstTaxasIva))
                lstMotivosIVA.Rows.Add(motivo.ID, motivo.Descricao);
            lstMotivosIVA.AcceptChanges();
            return lstMotivosIVA;
        }


        /// <summary>
        /// Devolve uma datatable com as taxas de iva para a dropdown
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public DataTable GetDTTaxasIva(string CnnIdent)
        {
            DataTable dtTaxasIva = new DataTable();
            dtTaxasIva.Columns.Add("ID", typeof(int));
            dtTaxasIva.Columns.Add("Descricao", typeof(string));
            dtTaxasIva.AcceptChanges();

            List<CodigosIVA> Taxas = this.GetListaTaxaIva(CnnIdent);
            List<double> tx = new List<double>();
            double TxMult;
            foreach (CodigosIVA Taxa in Taxas)
                if (!tx.Contains(Taxa.Taxa))
                {
                    TxMult = Taxa.Taxa;
                    // Fractional rates become whole percentages for the int ID, e.g. 0.23 gives
                    // 23; a rate of 0, or of 1 and above, is used as it is, and the description
                    // keeps the raw value.
                    if (TxMult > 0 && TxMult < 1)
                        TxMult = Math.Round(TxMult * 100, 0, MidpointRounding.AwayFromZero);

                    dtTaxasIva.Rows.Add(TxMult, Taxa.Taxa + " - " + Taxa.TipoTaxa);
                    tx.Add(Taxa.Taxa);
                }

            dtTaxasIva.AcceptChanges();
            return dtTaxasIva;
        }



        public DataTable GetDTCodigoTaxasIva(List<CodigosIVA> ListaCodigos)
        {
            DataTable dtTaxasIva = new DataTable();
            dtTaxasIva.Columns.Add("ID", typeof(string));
            dtTaxasIva.Columns.Add("Descricao", typeof(string));
            dtTaxasIva.AcceptChanges();


            
            string descri = "";
            string coddescri = "";
            foreach (CodigosIVA cod in  ListaCodigos) {
                descri = "";
                // Exempt or zero-rate codes get the exemption code and reason appended; every code
                // gets its own row, keyed by CodIva.
                if (cod.TipoTaxa == "ISE" || cod.Taxa == 0) // caso ISE
                    descri = ". Cód. isenção: (" + cod.CodigoMotivoIsencao + ") - " + cod.MotivoIsencao;

                coddescri = cod.CodIva + " - " + cod.Taxa + "% " + cod.Descricao + " " + descri;
                
                dtTaxasIva.Rows.Add(cod.CodIva, coddescri);
            }
            dtTaxasIva.AcceptChanges();
            return dtTaxasIva;
        }


        public List<CodigosIVA> GetListaTaxaIva(string CnnIdent)
        {
            AcessoAoServico ServicoDoc = new AcessoAoServico(CnnIdent);
            // Service access is looked up by the FaturacaoGeral user type, and the codes are read
            // from the documents web service, with the error text passed by reference.
            AcessoServico Srv = ServicoDoc.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            WsFaturacaoDocumentosV2 Documentos = new WsFaturacaoDocumentosV2(Srv);
            
            string Erro = "";
            return Documentos.GetCodigosIVA(ref Erro);
        }



    }
}
