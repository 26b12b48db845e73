using System;
using System.Collections.Generic;
using System.Linq;
using SisoDb;
using System.Data;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.ExternalServices.Domain;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;

namespace Faturacao.API.V1
{
    public class PlanosDePagamento : API
    {
        private string CnnStr;
        public PlanosDePagamento(string identCnn)
            : base(identCnn)
        {
            this.CnnStr = identCnn;
        }

        public int Save(PlanoPagamento plano)
        {
            using (var session = DAL.DB.GetSession())
            {
                // The plan is inserted when its Id does not exist yet, otherwise it is updated;
                // the Id returned is the one held by the plan after the save.
                if (session.Exists<PlanoPagamento>(plano.Id))
                    session.Update<PlanoPagamento>(plano);
                else
                    session.Insert<PlanoPagamento>(plano);

                return plano.Id;
            }
        }

        public void  SaveAll(List<PlanoPagamento> LstPlanos)
        {
            if (LstPlanos == null) return;

            foreach (PlanoPagamento plano in LstPlanos)
                this.Save(plano);
        }


        public bool ExisteNomePlano(int IdPlano, string NomePlano, int AnoLetivo)
        {
            using (var session = DAL.DB.GetSession())
            {
                // The plan's own Id is excluded, so renaming a plan to its current name does not
                // count as a clash.
                List<PlanoPagamento> LstPl = session.Query<PlanoPagamento>().Where(x => x.Nome == NomePlano && x.AnoLetivo == AnoLetivo && x.Id != IdPlano).ToList().ToList();

                return (LstPl.Count() > 0);
            }
        }

        public PlanoPagamento CopiarPlano(PlanoPagamento Plano, int AnoLetivoDestino)
        {
            int AnoLetivoOrigem = Plano.AnoLetivo;
            string AnoLetivoOrigemStr = AnoLetivoOrigem.ToString();
            string AnoLetivoDestinoStr = AnoLetivoDestino.ToString();
            int AnoLetivoDestinoCalc = AnoLetivoDestino;
            int AnoLetivoOrigemCalc = AnoLetivoOrigem;
            // School years may be stored with more than four digits; only the first four are used
            // as the starting year, so a shift from 202324 to 202425 gives AnosDiferenca = 2024 -
            // 2023 = 1.
            if (AnoLetivoOrigemStr.Length > 4) AnoLetivoOrigemCalc = Convert.ToInt32(AnoLetivoOrigemStr.Substring(0, 4));
            if (AnoLetivoDestinoStr.Length > 4) AnoLetivoDestinoCalc = Convert.ToInt32(AnoLetivoDestinoStr.Substring(0, 4));
            int AnosDiferenca = AnoLetivoDestinoCalc - AnoLetivoOrigemCalc;

            // The clone is saved before its lines are touched so that PlNovo.Id holds the id given
            // by the store, which the lines then take in IdPlano.
            PlanoPagamento PlNovo = Plano.Clone(true);
            // Copying into the same school year appends " (1)" to the name, so the copy does not
            // share a name within that year.
            if (Plano.AnoLetivo == AnoLetivoDestino)
                PlNovo.Nome = PlNovo.Nome + " (1)";

            PlNovo.AnoLetivo = AnoLetivoDestino;
            Save(PlNovo);

            foreach (LinhasPlano Linha in PlNovo.LinhasPlano)
            {
                // Dates move by whole years, so a line due on 2023-10-08 falls on 2024-10-08 when
                // AnosDiferenca is 1; AddYears turns 29 February into 28 February in a non-leap
                // year.
                Linha.AplicavelAte = Linha.AplicavelAte.AddYears(AnosDiferenca);
                Linha.DataFaturacaoEsperada = Linha.DataFaturacaoEsperada.AddYears(AnosDiferenca);
                // The expected credit note date is taken from the shifted billing date rather than
                // shifted on its own.
                if (Linha.NotaCredito)
                    Linha.DataPrevNC = Linha.DataFaturacaoEsperada;
                Linha.IdPlano = PlNovo.Id;
            }

            // A second save stores the shifted dates and the new IdPlano on the lines.
            Save(PlNovo);

            return PlNovo;
        }

        public bool ExisteLinhaPlano(int IdPlano, int IdProduto, DateTime DataFaturacaoEsperada)
        {
            PlanoPagamento Plano = this.Get(IdPlano);

            if (Plano == null) return false;

            LinhasPlano Linha = Plano.LinhasPlano.Find(x => x.IdProduto == IdProduto && x.DataFaturacaoEsperada == DataFaturacaoEsperada);

            if (Linha == null) return false;

            return true;
        }


        public List<PlanoPagamento> Get()
        {
            using (var session = DAL.DB.GetSession())
            {
                return session.Query<PlanoPagamento>().ToList().ToList();
            }
        }

        public PlanoPagamento Get(int idPlano)
        {
            using (var session = DAL.DB.GetSession())
            {
                return session.GetById<PlanoPagamento>(idPlano);
            }
        }

        public List<PlanoPagamento> GetAtivos(bool Ativos)
        {
            using (var session = DAL.DB.GetSession())
            {
                return session.Query<PlanoPagamento>().Where(x => x.Ativo == Ativos).ToList().ToList();
            }
        }

        public List<PlanoPagamento> GetAnoLetivo(int AnoLetivo)
        {
            using (var session = DAL.DB.GetSession())
            {
                return session.Query<PlanoPagamento>().Where(x => x.AnoLetivo == AnoLetivo).ToList().ToList();
            }
        }

        public List<PlanoPagamento> GetPeriodo(DateTime Inicio,DateTime Fim)
        {
            using (var session = DAL.DB.GetSession())
            {
                // Only the years of the two dates are compared with AnoLetivo.
                return session.Query<PlanoPagamento>().Where(x => x.AnoLetivo >= Inicio.Year && x.AnoLetivo <= Fim.Year).ToList().ToList();
            }
        }

        public void Delete(int idPlano)
        {
            using (var session = DAL.DB.GetSession())
            {
                session.DeleteById<PlanoPagamento>(idPlano);
            }
        }


        public void DeleteLinhasPlano(int IdPlano)
        {
            PlanoPagamento Pl=this.Get(IdPlano);
            if (Pl!=null)
                if (Pl.LinhasPlano!=null)
                { 
                    // The lines are removed by saving the plan with an empty list; the plan itself
                    // remains.
                    Pl.LinhasPlano.Clear();
                    this.Save(Pl);
                }
        }




        public int GetNumAlunosAssociados(int IdPlano)
        {

            AgendaService SrvAgenda = new AgendaService();
            List<Agenda> lstAgendas = SrvAgenda.GetAgendasComPlano(IdPlano);

            // A student with several agendas on the same plan is counted once.
            return lstAgendas.Select(x => x.IdAluno).Distinct().ToList().Count;
        }


        public Dictionary<int, List<AlunoPlanoPagamento>> GetDcIdsAlunosAssociados(int anoLetivo)
        {
            Dictionary<int, List<AlunoPlanoPagamento>> dcAlunosPorPlanoDePagamento = new Dictionary<int, List<AlunoPlanoPagamento>>();
            List<PlanoPagamento> LstPlanos = GetAnoLetivo(anoLetivo);
            AgendaService agendaSrv = new AgendaService();
            List<Agenda> lstAgendas = agendaSrv.GetAgendasAnoLetivo(anoLetivo);
            List<Int32> lstIdAgendas = lstAgendas.Select(x => x.ID).ToList();

            Dictionary<int, List<LinhaAgenda>> dcIdAgendaLinhasAgenda = agendaSrv.GetDicIdAgendaLinhasAgenda(lstIdAgendas);
            List<LinhaAgenda> lstLinhasAgenda;
            // For each plan the result keeps each student once, with the billed flag worked out
            // from the first agenda found for that student; plans with no agenda lines in the year
            // get no entry.
            foreach (PlanoPagamento planoPagamento in LstPlanos)
                foreach (Agenda ag in lstAgendas)
                {
                    //Existe esse plano na linha agenda?
                    if (!dcIdAgendaLinhasAgenda.ContainsKey(ag.ID))
                        continue;

                    lstLinhasAgenda = dcIdAgendaLinhasAgenda[ag.ID];
                    if (!lstLinhasAgenda.Exists(x => x.IdPlano == planoPagamento.Id))
                        continue;

                    if (!dcAlunosPorPlanoDePagamento.ContainsKey(planoPagamento.Id))
                    {
                        List<AlunoPlanoPagamento> lstAlunos = new List<AlunoPlanoPagamento>();
                        //Vemos se o aluno já foi faturado com a agenda
                        bool AlunoJaFaturado = agendaSrv.PlanoNaAgendaSoComFatura(ag, planoPagamento.Id, lstLinhasAgenda);
                        lstAlunos.Add(new AlunoPlanoPagamento(ag.IdAluno, AlunoJaFaturado));
                        dcAlunosPorPlanoDePagamento.Add(planoPagamento.Id, lstAlunos);
                    }
                    else
                    {
                        List<AlunoPlanoPagamento> lstAlunos = dcAlunosPorPlanoDePagamento[planoPagamento.Id];
                        if (!lstAlunos.Exists(x => x.IdAluno == ag.IdAluno)) //Estando no mesmo plano, não repetimos.
                        {
                            //Vemos se o aluno já foi faturado com a agenda
                            bool AlunoJaFaturado = agendaSrv.PlanoNaAgendaSoComFatura(ag, planoPagamento.Id, lstLinhasAgenda);
                            dcAlunosPorPlanoDePagamento[planoPagamento.Id].Add(new AlunoPlanoPagamento(ag.IdAluno, AlunoJaFaturado));
                        }
                    }
                }
            return dcAlunosPorPlanoDePagamento;
        }

        public void Delete(PlanoPagamento plano)
        {
            using (var session = DAL.DB.GetSession())
            {
                session.DeleteById<PlanoPagamento>(plano.Id);
            }
        }

        public void RecalcularSeriesPlanos()
        {
            List<PlanoPagamento> LstPlanos = this.Get();

            //SERVIÇO DE SÉRIES
            AcessoAoServico ServicoDoc = new AcessoAoServico(CnnStr);
            AcessoServico Srv = ServicoDoc.Get(1);

            foreach (PlanoPagamento Pl in LstPlanos)
            {
                Pl.SetTiposSeriesDefault(CnnStr, Srv);
                Save(Pl);
            }
        }

        public void AplicarSeriesPlanosSemSeries()
        {
            List<PlanoPagamento> LstPlanos = this.Get();

            // Only plans with no series types get the defaults; RecalcularSeriesPlanos resets
            // every plan.
            LstPlanos=LstPlanos.FindAll(x => x.LstTiposSeries.Count == 0);

            //SERVIÇO DE SÉRIES
            AcessoAoServico ServicoDoc = new AcessoAoServico(CnnStr);
            AcessoServico Srv = ServicoDoc.Get(1);

            foreach (PlanoPagamento Pl in LstPlanos)
            {
                Pl.SetTiposSeriesDefault(CnnStr, Srv);
                Save(Pl);
            }
        }


        public void AtualizarPrecosComBaseNoProduto(List<PlanoPagamento> lstPlanos, string idUtilizador,string utilizador, bool aplicarPlanosAgendas)
        {
            // An empty list returns before the products are loaded, but a null list throws.
            if (lstPlanos.Count == 0) return;


            ArtigosServicos ProdServ = new ArtigosServicos(CnnStr);
            Dictionary<int, Artigos> DcProds = ProdServ.GetDcArtigos(false);

            double PercentagemReferencia = 100;

            AgendaService SrvAgendas = new AgendaService();

            //LOgs
            LogsService LogServ = new LogsService();

            foreach (PlanoPagamento plano in lstPlanos)
            {
                double ValorIni = 0;
                double ValorFin = 0;

                bool atualizado = false;

                foreach (LinhasPlano Linha in plano.LinhasPlano)
                {
                    // Lines whose product is missing from the product dictionary are skipped and
                    // count toward neither ValorIni nor ValorFin.
                    if (!DcProds.ContainsKey(Linha.IdProduto)) //existe sempre, pois não é possível apagar artigos com planos ....
                        continue;

                    ValorIni += Linha.Valor;

                    Artigos Prd = DcProds[Linha.IdProduto];
                    Linha.Iva = Prd.Iva;
                    Linha.Referencia = Prd.Referencia;

                    // The product price is rounded to two decimals and kept in PrSD as the price
                    // before any discount.
                    double PrecoComIva = Utils.Arredonda(Prd.Preco, 2);
                    Linha.PrSD = PrecoComIva;
                    //Descontos (Fim)
                    if (Linha.Desconto > 0 && Linha.Desconto <= 100)
                    {
                        double ValDesconto = Utils.Arredonda(PrecoComIva * (Linha.Desconto / PercentagemReferencia), 2);
                        PrecoComIva = Utils.Arredonda(PrecoComIva - ValDesconto, 2);
                    }
                    Linha.Valor = PrecoComIva;

                    //Desconto da NC(Início)
                    if (Linha.ValorNC > 0 && Linha.TxDescontoNC > 0)
                    {
                        //Valor Base NC
                        double Vbase = Utils.Arredonda(Linha.PrSD - Linha.PrSD * (Linha.TxDescontoNC / PercentagemReferencia), 2);
                        //Valor NC
                        Linha.ValorNC = Utils.Arredonda(Linha.PrSD - Vbase, 2);
                    }
                    else
                    {
                        Linha.TxDescontoNC = 0;
                        Linha.ValorNC = 0;
                    }

                    ValorFin += Linha.Valor;

                    atualizado = true;
                }

                //Regista na BD
                if (atualizado)
                {
                    this.Save(plano);
                    String comando = "PlanoDePagamento ()=> AtualizarPrecosComBaseNoProduto";
                    string detalhes = string.Format("ID: {0}, descrição: {1}, valor inicial: {2}, valor final: {3}", plano.Id, plano.Nome, ValorIni.ToString("0.00"), ValorFin.ToString("0.00"));
                    LogServ.GravaLogGeneralizado(idUtilizador, comando, "Atualiz. preços planos", detalhes, utilizador);

                    //Alterar preços em agendas com este plano
                    if (aplicarPlanosAgendas)
                    {
                        LogServ.GravaLogAplicarPlano(plano.Id, idUtilizador, comando, new List<int>(), utilizador);
                        

                        // Agendas using the plan are rebuilt from the current time onward.
                        SrvAgendas.RegenerarAgendasComPlano(plano.Id, DateTime.Now, idUtilizador, comando, utilizador, this.CnnStr);
                    }

                }
                
            }

        }





    }
}
