using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using System;
using Faturacao.DBASE.Models;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Agenda
{
    /// <summary>
    /// Maps to the dbo.FATURACAO_LinhaAgenda table. Each row is one scheduled billing line of a
    /// plan, with its price, discount and quantity, and the invoice, credit note and debit note
    /// linked to it.
    /// </summary>
    [Alias("FATURACAO_LinhaAgenda")]
    [Schema("dbo")]
    public class LinhaAgenda: BaseModel
    {
        /// <summary>
        /// ID
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public Int32 ID { get; set; }
        /// <summary>
        /// CreatedBy
        /// </summary>
        public String CreatedBy { get; set; }
        /// <summary>
        /// CreatedOn
        /// </summary>
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// ModifiedBy
        /// </summary>
        public String ModifiedBy { get; set; }
        /// <summary>
        /// ModifiedOn
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        /// <summary>
        /// DeletedBy
        /// </summary>
        public String DeletedBy { get; set; }
        /// <summary>
        /// DeletedOn
        /// </summary>
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// Deleted
        /// </summary>
        public Boolean Deleted { get; set; }
        /// <summary>
        /// AgendaID
        /// </summary>
        public Int32 AgendaID { get; set; }
        /// <summary>
        /// IdPlano
        /// </summary>
        public Int32 IdPlano { get; set; }
        /// <summary>
        /// IdProduto
        /// </summary>
        public Int32 IdProduto { get; set; }
        /// <summary>
        /// NomeProd
        /// </summary>
        public String NomeProd { get; set; }
        /// <summary>
        /// Descricao
        /// </summary>
        public String Descricao { get; set; }
        /// <summary>
        /// Referencia
        /// </summary>
        public String Referencia { get; set; }
        /// <summary>
        /// Iva
        /// </summary>
        public Int32 Iva { get; set; }
        /// <summary>
        /// DataFaturacaoEsperada
        /// </summary>
        public DateTime DataFaturacaoEsperada { get; set; }
        /// <summary>
        /// Valor
        /// </summary>
        public Double Valor { get; set; }
        /// <summary>
        /// IdResponsavel
        /// </summary>
        public Int32 IdResponsavel { get; set; }
        /// <summary>
        /// DataAplicavel
        /// </summary>
        public DateTime DataAplicavel { get; set; }
        /// <summary>
        /// Desconto
        /// </summary>
        public Double Desconto { get; set; }
        /// <summary>
        /// LinhaGuid
        /// </summary>
        public String LinhaGuid { get; set; }
        /// <summary>
        /// PrSD
        /// </summary>
        public Double PrSD { get; set; }
        /// <summary>
        /// Quantidade
        /// </summary>
        public Double Quantidade { get; set; }
        /// <summary>
        /// NC
        /// </summary>
        public Boolean NC { get; set; }
        /// <summary>
        /// ValorNC
        /// </summary>
        public Double ValorNC { get; set; }
        /// <summary>
        /// IdDocNC
        /// </summary>
        public String IdDocNC { get; set; }
        /// <summary>
        /// DataPrevNC
        /// </summary>
        public DateTime DataPrevNC { get; set; }
        /// <summary>
        /// ND
        /// </summary>
        public Boolean ND { get; set; }
        /// <summary>
        /// IdDocND
        /// </summary>
        public String IdDocND { get; set; }
        /// <summary>
        /// Observacao
        /// </summary>
        public String Observacao { get; set; }
        /// <summary>
        /// TxDescontoNC
        /// </summary>
        public Double TxDescontoNC { get; set; }
        /// <summary>
        /// PlanoRemovido
        /// </summary>
        public Boolean PlanoRemovido { get; set; }
        /// <summary>
        /// DescricaoDocumento
        /// </summary>
        public String DescricaoDocumento { get; set; }
        /// <summary>
        /// IDdoc
        /// </summary>
        public String IDdoc { get; set; }
        /// <summary>
        /// IdDocProForma
        /// </summary>
        public String IdDocProForma { get; set; }
        /// <summary>
        /// IdLinha
        /// </summary>
        public string IdLinha { get; set; }
        /// <summary>
        /// DescrNC
        /// </summary>
        public string DescrNC { get; set; }
        /// <summary>
        /// DescrND
        /// </summary>
        public string DescrND { get; set; }
        /// <summary>
        /// PrecoUnitario
        /// </summary>
        [Default(typeof(Double), "0")]
        public double PrecoUnitario { get; set; }
        /// <summary>
        /// QuantVariavel
        /// </summary>
        [Default(typeof(Boolean), "0")]
        public bool QuantVariavel { get; set; }
        /// <summary>
        /// IdAgenda: the agenda of the line (AgendaID), not a column of its own
        /// </summary>
        [Ignore]
        public Int32 IdAgenda { get { return AgendaID; } }

        /// <summary>
        /// Every new line gets its own IdLinha GUID, so it is distinct even before it has a
        /// database ID.
        /// </summary>
        public LinhaAgenda()
        {
            IdLinha = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Copies every field as given. The only use shown is Clone, which passes ID 0 and a new
        /// IdLinha.
        /// </summary>
        public LinhaAgenda(Int32 ID, Int32 AgendaID, Int32 IdPlano, Int32 IdProduto, string NomeProd, string Descricao, string Referencia, Int32 Iva, DateTime DataFaturacaoEsperada, Double Valor, Int32 IdResponsavel, DateTime DataAplicavel, Double Desconto, string LinhaGuid, Double PrSD, Double Quantidade, Boolean NC, Double ValorNC, string IdDocNC, DateTime DataPrevNC, Boolean ND, string IdDocND, string Observacao,Double TxDescontoNC, Boolean PlanoRemovido, string DescricaoDocumento, string IDdoc, string IdDocProForma, string IdLinha,
            string DescrNC, string DescrND, double PrecoUnitario,
            bool QuantVariavel)
        {
            this.ID = ID;

            this.AgendaID = AgendaID;
            this.IdPlano = IdPlano;
            this.IdProduto = IdProduto;
            this.NomeProd = NomeProd;
            this.Descricao = Descricao;
            this.Referencia = Referencia;
            this.Iva = Iva;
            this.DataFaturacaoEsperada = DataFaturacaoEsperada;
            this.Valor = Valor;
            this.IdResponsavel = IdResponsavel;
            this.DataAplicavel = DataAplicavel;
            this.Desconto = Desconto;
            this.LinhaGuid = LinhaGuid;
            this.PrSD = PrSD;
            this.Quantidade = Quantidade;
            this.NC = NC;
            this.ValorNC = ValorNC;
            this.IdDocNC = IdDocNC;
            this.DataPrevNC = DataPrevNC;
            this.ND = ND;
            this.IdDocND = IdDocND;
            this.Observacao = Observacao;
            this.TxDescontoNC = TxDescontoNC;
            this.PlanoRemovido = PlanoRemovido;
            this.DescricaoDocumento = DescricaoDocumento;
            this.IDdoc = IDdoc;
            this.IdDocProForma = IdDocProForma;
            this.IdLinha = IdLinha;
            this.DescrNC = DescrNC;
            this.DescrND = DescrND;
            this.PrecoUnitario = PrecoUnitario;
            this.QuantVariavel = QuantVariavel;
        }

        /// <summary>
        /// Cria um clone deste objeto.
        /// O clone criado não tem associado um ID, ou seja não é possível fazer update aos dados deste objeto
        /// </summary>
        /// <param name="LimparDadosDocumentos">Indica se deve limpar os dados relativos aos documentos da linha agenda</param>
        /// <returns></returns>
        public LinhaAgenda Clone(Boolean LimparDadosDocumentos)
        {
            // The copy gets ID 0, so it is saved as a new row. It also gets PlanoRemovido false,
            // an empty IdDocProForma and a new IdLinha GUID. All other fields, including NC, ND
            // and their document IDs, are copied as they are, unless LimparDadosDocumentos clears them.
            LinhaAgenda t=new LinhaAgenda(
                0,
                this.AgendaID, this.IdPlano,this.IdProduto,this.NomeProd,
                this.Descricao,this.Referencia, this.Iva,
                this.DataFaturacaoEsperada, this.Valor, this.IdResponsavel,
                this.DataAplicavel,
                this.Desconto,
                this.LinhaGuid,
                this.PrSD, this.Quantidade,
                this.NC, this.ValorNC,
                this.IdDocNC,this.DataPrevNC,
                this.ND,this.IdDocND, this.Observacao, this.TxDescontoNC,false, this.DescricaoDocumento,this.IDdoc, "", 
                Guid.NewGuid().ToString(),
                this.DescrNC, this.DescrND, this.PrecoUnitario, this.QuantVariavel);
            if (LimparDadosDocumentos)
            {

                t.IDdoc = "";
                t.IdDocNC = "";
                t.IdDocND = "";
                t.IdDocProForma = "";
                t.DescricaoDocumento = "";
                t.DescrNC = "";
                t.DescrND = "";
                t.NC = false;
                t.ND = false;
                t.LinhaGuid = "";
            }
            return t;
        }

        /// <summary>
        /// Converte o objeto de LinhaAgenda para LinhaDocumento que é usado como linha de documentos na faturação. Não deve ser usado na criação de documentos da agenda.
        /// Usar apenas a partir do UC Retirar Docs Agenda
        /// </summary>
        /// <param name="ReferenciaProd">Referencia do produto que estará associado ao documento</param>
        /// <param name="check_quantidadeVariavel">Se true quantidade variavel no click do botão "Execute", quantidade fixa null false</param>
        /// <returns></returns>
        public LinhasDocumento ConvertLinhaDocumento(String ReferenciaProd, bool check_quantidadeVariavel)
        {
            // Quantity starts at 1 and the line price is the whole Valor. This is the
            // fixed-quantity case.
            LinhasDocumento r = new LinhasDocumento(ReferenciaProd, Descricao, Valor, Iva, Desconto, 1, true,PrSD);

            // Only when both the plan and the caller ask for variable quantity are the real
            // quantity and a unit price used.
            if (QuantVariavel && check_quantidadeVariavel)//Se o plano é de quantidade variável e o check também está ligado (o check aparece sempre, apesar de estar off, no caso do plano ser de quantidade fixa)
            {
                r.QuantVariavel = true;
                r.Quantidade = Quantidade;
                // Guards against division by zero. With quantity 0 or less, the whole Valor
                // becomes the unit price.
                if (Quantidade > 0)
                {
                    // Valor already includes the discount, so the unit price does too. Example:
                    // Valor 13.50 and quantity 3 give 4.5000, rounded to 4 decimals.
                    r.PrecoUnitario = Utils.Arredonda(Valor / Quantidade, 4);//contempla o desconto
                }
                else { r.PrecoUnitario = Valor; }
            }
            return r;
        }

        /// <summary>
        /// Aplica os dados do documento nas propriedades da linha da agenda para guardar os dados do documento
        /// </summary>
        /// <param name="DadosDoc">Objeto com os dados do documento (propriedades da tabela documentos)</param>
        public void AplicaDocumento(DocumentosHistorico DadosDoc)
        {
            // This writes into the DadosDoc passed in. An empty NIF is filled from Entidade, and
            // the caller sees that change.
            if (String.IsNullOrEmpty(DadosDoc.NIF))
                DadosDoc.NIF = DadosDoc.Entidade;
            this.IDdoc = DadosDoc.Iddoc;
            this.DescricaoDocumento = DadosDoc.GetNomeDoc();
        }

        /// <summary>
        /// Limpar dados do documento associado à linha
        /// </summary>
        public void RetirarDocumento()
        {
            // Unlinks the invoice, credit note and debit note together, and sets ValorNC back to
            // 0. Price, quantity and IdDocProForma stay as they are.
            this.LinhaGuid = "";
            this.IDdoc = "";
            this.DescricaoDocumento = "";
            this.IdDocNC = "";
            this.IdDocND = "";
            this.NC = false;
            this.ND = false;
            this.ValorNC = 0;
            this.DescrNC = "";
            this.DescrND = "";
        }

        /// <summary>
        /// Calcula o valor a faturar se o plano for quantidade fixa. Sob o preço do produto definido no plano é aplicado,
        /// primeiro a respetiva percentagem do responsavel, se aplicável, e de seguida o desconto
        /// </summary>
        /// <param name="RespContribuicaoPerc">Percentagem da contribuição associada ao Responsavel em causa</param>
        public void CalculaValorFinalQuantidadeFixa(Double RespContribuicaoPerc)
        {
            // Percentages are on a 0 to 100 scale, for both the payer's share and Desconto.
            Double TP = 100;//Constante para base 100 dos 100%
            //o valor tem de ser obtido após Desconto
            Double valorSemDesconto = Utils.Arredonda((this.Valor * (RespContribuicaoPerc / TP)), 2);
            // Valor is the payer's share, treated as already discounted. With Desconto of 100 or
            // more, PrSD is left as it was, because grossing up would divide by zero or a negative
            // number.
            if (this.Desconto < 100)
                this.PrSD = valorSemDesconto;
            // Grosses the share back up to the price before discount. Example: Valor 50 at a 40%
            // share gives 20.00. With Desconto 20, PrSD = 20 / 0.8 = 25.
            if (this.Desconto > 0 && this.Desconto < 100)
                this.PrSD = (valorSemDesconto / (1 - (this.Desconto / TP)));

            // Overwrites Valor. Calling this twice applies the payer's share twice.
            this.Valor = valorSemDesconto;
        }

        /// <summary>
        /// Calcula o valor a faturar se o plano for quantidade variável. O Valor da contribuição é calculado sob o preço definido no produto da linha,
        /// primeiro aplica-se a percentagem do respetivo resposnsevel, se aplicável, e de seguida o desconto
        /// </summary>
        /// <param name="RespContribuicaoPerc">Percentagem da contribuição associada ao Responsavel em causa</param>
        public void CalculaValorFinalQuantidadeVariavel(Double RespContribuicaoPerc)
        {
            Double TP = 100;//Constante para base 100 dos 100%
            
            // Overwrites PrecoUnitario with the payer's share of it and does not round it. A
            // second call applies the share again.
            this.PrecoUnitario = PrecoUnitario * (RespContribuicaoPerc / TP);
            // Example: unit price 10 at a 50% share gives 5. With quantity 3 the total is 15.00.
            Double QuantVezesPrecoUnitario = Utils.Arredonda(this.Quantidade * this.PrecoUnitario, 2);
            Double comDesconto = QuantVezesPrecoUnitario;
            

            // With Desconto 10, 15.00 becomes 13.50, rounded to 2 decimals. A Desconto of 100
            // gives 0.
            if (this.Desconto > 0)
                comDesconto = Utils.Arredonda(comDesconto * (1 - (this.Desconto / TP)), 2);

            // PrSD keeps the unit price before discount, not the line total. It is left unchanged
            // when Desconto is 100 or more.
            if (this.Desconto < 100)
                this.PrSD = this.PrecoUnitario;

            this.Valor = comDesconto;
        }
        
        /// <summary>
        /// Calcular o valor do plano sob o preço definido no produto da linha,
        /// primeiro aplica-se a percentagem do respetivo resposnsevel, se aplicável, e de seguida o desconto
        /// </summary>
        /// <param name="RespContribuicaoPerc">Percentagem da contribuição associada ao Responsavel em causa</param>
        public void CalculaValorFinal(Double RespContribuicaoPerc)
        {
            //Cálculo default em quantidade fixa!
            if (this.QuantVariavel)
                CalculaValorFinalQuantidadeVariavel(RespContribuicaoPerc);
            else
                CalculaValorFinalQuantidadeFixa(RespContribuicaoPerc);
        }

        /// <summary>
        /// Verifica se o preço base (antes do desconto), depois de aplicado o desconto do Plano,
        /// não corresponde ao valor guardado na Linha de Agenda
        /// </summary>
        public  bool PrecoBaseErrado(int arred)
        {
            Double TP = 100;//Constante para base 100 dos 100%
            // Example: PrSD 25 and Desconto 20 give a discount of 5, rounded to arred decimals.
            Double decontoAux = Utils.Arredonda(this.PrSD * (this.Desconto / TP), arred);

            // The two values are compared as two-decimal strings, which hides smaller
            // floating-point differences. With PrSD 25, Desconto 20 and Valor 20 the result is
            // false. The string format depends on the current culture.
            return (PrSD - decontoAux).ToString("0.00") != this.Valor.ToString("0.00");
        }

        /// <summary>
        /// Calcular os dias que faltam para a data definida para faturação
        /// </summary>
        /// <returns></returns>
        public Int32 DaDiasAteFaturacaoEsperada()
        {
            // The result is negative when the date has passed. Days counts whole days only, so the
            // time part of DataFaturacaoEsperada is dropped.
            return DataFaturacaoEsperada.Subtract(DateTime.Today).Days;
        }
    }
}
