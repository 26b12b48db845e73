/*
 * Holds four static lookup tables that turn direct-debit codes returned by the bank into
 * Portuguese descriptions: service codes, message header results, payment-lot results and
 * per-transaction reversal or rejection reasons. Iniciar fills all four by calling one builder per
 * table. Until it runs, each field is null; calling it again swaps in fresh dictionaries rather
 * than clearing the old ones. Keys use the default ordinal, case-sensitive string comparer, so
 * callers must pass a code exactly as received.
 */
namespace Faturacao.Services
{
    /// <summary>
    /// The fields are public and writable, so any caller can replace or edit a table. Iniciar's
    /// builders are the only code here that assigns them.
    /// </summary>
    public static class CodigosDD
    {
        #region Propriedades

        /// <summary>
        /// Keyed by three-digit service codes such as "301". The key is text, so an integer code
        /// must be turned into a string first. An indexer lookup on an unknown code throws
        /// KeyNotFoundException, while TryGetValue just returns false.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> DcCodigosServicos;
        /// <summary>
        /// Results for a whole message, keyed by codes starting with M.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> DcRetornoCabecalho;
        /// <summary>
        /// Results for one payment lot within a message: L000 to L002 give the outcome, and LH or
        /// LT codes give the reason a lot is refused.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> DcRetornoLotePagamento;
        /// <summary>
        /// Largest table: reasons attached to single transactions. It mixes four-digit numeric
        /// codes, letter-and-digit codes and four-character codes for returns, reversals and
        /// refunds.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> DcCodigosReversao; 
        #endregion

        /// <summary>
        /// Builds the tables in a fixed order, though none depends on another. Each builder assigns
        /// a new dictionary before adding, so a second call does not hit duplicate keys. If an Add
        /// threw partway, the earlier tables would already be replaced and the later ones left as
        /// they were.
        /// </summary>
        public static void Iniciar()
        {
            SetCodigosServicos();
            SetCodigosCabecalho();
            SetCodigosLotePagto();
            SetCodigosReversao();
        }


        /// <summary>
        /// Four entries: 301 for the direct-debit instructions themselves, 403 for returns and
        /// refunds, 408 for returns of reversals and 702 for reversals.
        /// </summary>
        private static void SetCodigosServicos()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so each code may appear
            // only once in this list; the same holds for every builder below.
            DcCodigosServicos = new System.Collections.Generic.Dictionary<string, string>();
            DcCodigosServicos.Add("301", "Instruções de Débito Direto");
            DcCodigosServicos.Add("403", "Devoluções/Reembolsos de Débitos Diretos (returns/refunds)");
            DcCodigosServicos.Add("408", "Devoluções de Reversões");
            DcCodigosServicos.Add("702", "Reversões");
        }

        /// <summary>
        /// Thirteen header codes: M000 to M010 in sequence, then two MO codes about the original
        /// message.
        /// </summary>
        private static void SetCodigosCabecalho()
        {
            DcRetornoCabecalho = new System.Collections.Generic.Dictionary<string, string>();
            // M000 to M002 give the overall verdict. M003 onward name a specific header fault,
            // such as message id, transaction count, control sum, initiating party, creation date
            // or a duplicate message.
            DcRetornoCabecalho.Add("M000", "Mensagem totalmente aceite");
            DcRetornoCabecalho.Add("M001", "Mensagem parcialmente aceite");
            DcRetornoCabecalho.Add("M002", "Mensagem totalmente rejeitada");
            DcRetornoCabecalho.Add("M003", "Identificação mensagem inválida (caracteres) ou não preenchida");
            DcRetornoCabecalho.Add("M004", "Quantidade de transacções mensagem inválidas");
            DcRetornoCabecalho.Add("M005", "Montante total (Control Sum) da mensagem inválido");
            DcRetornoCabecalho.Add("M006", "Identificação do Initiating Party inválido/desconhecido");
            DcRetornoCabecalho.Add("M007", "Group Reversal inválido (pain.007)");
            DcRetornoCabecalho.Add("M008", "Mensagem em duplicado");
            // M009 carries the same description as L002, one at message level and one at lot
            // level.
            DcRetornoCabecalho.Add("M009", "Devolução/R-transaction para Ordenante/Credor");
            DcRetornoCabecalho.Add("M010", "Data/hora de criação da mensagem inválida ou não preenchida");
            // MO01 and MO02 use the letter O, not a zero, so they are distinct keys from M001 and
            // M002, and a lookup must keep that letter.
            DcRetornoCabecalho.Add("MO01", "Identificação da mensagem original inválida");
            DcRetornoCabecalho.Add("MO02", "Nome da mensagem original inválida");
        }

        /// <summary>
        /// Twenty-seven lot codes: three L outcomes, twenty-two LH reasons and two LT checks.
        /// </summary>
        private static void SetCodigosLotePagto()
        {
            DcRetornoLotePagamento = new System.Collections.Generic.Dictionary<string, string>();
            // L000 to L002 report an outcome (fully accepted, partly accepted, returned) rather
            // than a specific fault.
            DcRetornoLotePagamento.Add("L000", "Totalmente aceite");
            DcRetornoLotePagamento.Add("L001", "Parcialmente aceite");
            DcRetornoLotePagamento.Add("L002", "Devolução/R-transaction para Ordenante/Credor");
            // The LH codes name faults in the lot's own fields, such as service type, BIC, IBAN,
            // currency, dates, address, references and sequence type. Gaps in the numbering are
            // not filled.
            DcRetornoLotePagamento.Add("LH03", "Tipo de serviço inválido. Deve ser “URG”  (pain.001), “B2B” (pain.008 e pain.007) ou “SEPA” (pain.008).");
            DcRetornoLotePagamento.Add("LH06", "BIC Ordenante/ Credor inválido.");
            DcRetornoLotePagamento.Add("LH07", "IBAN Ordenante/ Credor inválido.");
            DcRetornoLotePagamento.Add("LH08", "Código de Moeda inválido. Deve ser “EUR”.");
            // LH09 is the one lot code whose description says it rejects the whole lot. LH16
            // records the case where every transaction in the lot was rejected.
            DcRetornoLotePagamento.Add("LH09", "Conta inexistente ou bloqueada. Implica a rejeição total do lote.");
            DcRetornoLotePagamento.Add("LH11", "Data de lançamento inválida.");
            DcRetornoLotePagamento.Add("LH12", "Morada do Ordenante/Credor inválida.");
            DcRetornoLotePagamento.Add("LH13", "Referência do  Payment Information (lote) do Ordenante/Credor com caracteres inválidos.");
            DcRetornoLotePagamento.Add("LH14", "Referência do Payment Information (lote) do Ordenante/Credor não preenchida.  C2B - Prestação de Serviços a Clientes Registo Normalizado (XML) SEPA");
            DcRetornoLotePagamento.Add("LH15", "Referência do Payment Information (lote) do Ordenante/Credor duplicada.");
            DcRetornoLotePagamento.Add("LH16", "Todas as transacções de um lote foram rejeitadas");
            DcRetornoLotePagamento.Add("LH17", "Identificação do Credor inválido ou inexistente. (Só para lotes de Débito)");
            DcRetornoLotePagamento.Add("LH18", "Nome do Ordenante/Credor não preenchido ou com caracteres inválidos.");
            DcRetornoLotePagamento.Add("LH20", "Código de País da Morada do Ordenante/Credor inválido.");
            DcRetornoLotePagamento.Add("LH22", "Código da Categoria do motivo da transferência/cobrança inválida. Consultar Anexo 5.");
            DcRetornoLotePagamento.Add("LH23", "Cód. ISO do motivo da transferência inválido. Consultar Anexo 6.");
            DcRetornoLotePagamento.Add("LH24", "Método de Pagamento inválido");
            DcRetornoLotePagamento.Add("LH25", "Tipo de movimento inválido");
            DcRetornoLotePagamento.Add("LH26", "Original Payment Identification (Id lote original) inválido ou inexistente (pain.007)");
            DcRetornoLotePagamento.Add("LH27", "Indicador Payment Information Reversal inválido (pain.007)");
            DcRetornoLotePagamento.Add("LH28", "Outra Identificação do Ordenante/Credor inválido");
            DcRetornoLotePagamento.Add("LH29", "Tipo de movimento (Sequence Type) inválido ou não preenchido");
            // LT codes check the lot's totals: the transaction count and the control sum must
            // match what the lot declares.
            DcRetornoLotePagamento.Add("LT02", "Quantidade de transacções inválidas (Payment Information)");
            DcRetornoLotePagamento.Add("LT03", "Montante total (Control Sum) do lote inválido (Payment Information)");
        }

        /// <summary>
        /// Reversal and rejection reasons, added in groups by prefix. 0000 means the debit was
        /// carried out, and every other entry describes why a debit, mandate or reversal was
        /// refused or returned.
        /// </summary>
        private static void SetCodigosReversao()
        {
            DcCodigosReversao = new System.Collections.Generic.Dictionary<string, string>();
            // Four-digit codes from 0000 to 0020, with gaps. Only 0000 marks a normal, executed
            // entry.
            DcCodigosReversao.Add("0000", "Normal; lançamento executado; relação de dados válida");
            DcCodigosReversao.Add("0001", "Não existe autorização de débito");
            DcCodigosReversao.Add("0002", "Recusa de débito pelo banco");
            DcCodigosReversao.Add("0003", "Conta sem saldo ou saldo insuficiente");
            DcCodigosReversao.Add("0004", "Conta inexistente");
            DcCodigosReversao.Add("0005", "Registo Inválido");
            DcCodigosReversao.Add("0006", "Cancelamento autorização (pelo cliente)");
            DcCodigosReversao.Add("0008", "Dados do NIB da conta do devedor inválidos");
            DcCodigosReversao.Add("0010", "Conta destinatária não movimentável");
            DcCodigosReversao.Add("0012", "Recusa da operação pelo cliente");
            DcCodigosReversao.Add("0015", "Não-aceitação das instruções pelo banco");
            DcCodigosReversao.Add("0016", "Cancelamento da autorização pelo banco");
            DcCodigosReversao.Add("0017", "Valor superior ao montante máximo autorizado");
            DcCodigosReversao.Add("0018", "Autorização caducada  C2B - Prestação de Serviços a Clientes Registo Normalizado (XML) SEPA");
            DcCodigosReversao.Add("0019", "Anulação de instrução já rejeitada");
            DcCodigosReversao.Add("0020", "Suspensão temporária de ADC");
            // A-prefixed codes cover invalid fields in a mandate change or in a pain.007 reversal,
            // such as the original mandate id, creditor name and debtor IBAN.
            DcCodigosReversao.Add("A303", "Identificação da Autorização original inválida (alteração da Autorização)");
            DcCodigosReversao.Add("A304", "Nome do Credor Original inválido (alteração da Autorização)");
            DcCodigosReversao.Add("A305", "Identificação do Credor original inválida (alteração da Autorização)");
            DcCodigosReversao.Add("A307", "IBAN do Devedor original inválido (alteração da Autorização)");
            DcCodigosReversao.Add("A308", "Identificação Banco do Devedor original inválida (alteração da Autorização)");
            DcCodigosReversao.Add("A309", "Morada do Credor com caracteres inválidos. (pain.007)");
            DcCodigosReversao.Add("A311", "Código de País da Morada do Credor inválido (pain.007)");
            DcCodigosReversao.Add("A343", "Nome do Último Devedor com caracteres inválidos.");
            DcCodigosReversao.Add("A367", "Nome do Último Credor com caracteres inválido");
            DcCodigosReversao.Add("A392", "Código do motivo de cobrança inválido. Consultar Anexo 6");
            // R2 codes reject a single instruction for invalid fields: reference, amount, dates,
            // BIC, IBAN, names and the amendment indicator.
            DcCodigosReversao.Add("R205", "Referência do Credor inválida");
            DcCodigosReversao.Add("R207", "Tipo de movimento inválido (pain.007)");
            DcCodigosReversao.Add("R211", "Montante ou moeda inválido");
            DcCodigosReversao.Add("R217", "Data da cobrança inválida (pain.007)");
            DcCodigosReversao.Add("R218", "Data da cobrança não respeita ciclo cobrança (Pain.008)");
            DcCodigosReversao.Add("R219", "Informação estruturada inválida.");
            DcCodigosReversao.Add("R223", "BIC do Banco Devedor Inválido.");
            DcCodigosReversao.Add("R226", "Data de assinatura da ADC Inválida.");
            DcCodigosReversao.Add("R227", "Indicador de alteração à ADC (Amendment Indicator) incorrectamente preenchido.");
            DcCodigosReversao.Add("R229", "Indicador de alteração à ADC (Amendment Indicator) = “true” e nenhum dos sub-elementos Amendment Information Detais estão presentes.");
            DcCodigosReversao.Add("R230", "Existem alterações ao Mandato (tag Amendment Information Details presente), mas Indicador de alteração à ADC (Amendment Indicator) não está presente ou = “false”");
            DcCodigosReversao.Add("R231", "Identificação do Credor inválida (pain.007)");
            DcCodigosReversao.Add("R234", "Nome do Credor inválido. (pain.007)");
            DcCodigosReversao.Add("R241", "Nome do Devedor com caracteres inválidos.");
            DcCodigosReversao.Add("R242", "IBAN do Devedor inválido");
            DcCodigosReversao.Add("R247", "Código ISO do motivo da Reversão inválido");
            DcCodigosReversao.Add("R250", "Informação adicional com caracteres inválidos ou erro no Tipo ou Referência");
            // R256 covers a reversal that clashes with a transaction already made, such as a
            // debtor return or a bank rejection of the same debit.
            DcCodigosReversao.Add("R256", "Estado do DD não permite – já existe outra transacção  Se o Credor pedir a reversão e o Devedor fizer uma Devolução ou tiver sido rejeitado pelo Banco do Devedor.");
            DcCodigosReversao.Add("R257", "Os dados da Reversão não coincidem com nenhum Débito Direto original (pain.007)");
            DcCodigosReversao.Add("R263", "Tipo de Serviço inválido");
            DcCodigosReversao.Add("R265", "Cód. ISO da Categoria do motivo da cobrança inválido. Consultar Anexo 5.");
            // RJ codes refuse a debit because the authorization is inactive or missing, or does
            // not allow this amount, date, frequency or list type.
            DcCodigosReversao.Add("RJ11", "Autorização está inativa pelo Devedor ou Banco do Devedor");
            DcCodigosReversao.Add("RJ12", "O montante do DD é superior ao limite da Autorização de débito  C2B - Prestação de Serviços a Clientes");
            DcCodigosReversao.Add("RJ13", "A data limite da ADC não permite a liquidação do DD");
            DcCodigosReversao.Add("RJ14", "A periodicidade definida no Mandato  não permite a liquidação do DD (Data de Liquidação da cobrança incompatível com a Periodicidade definida para o Mandato)");
            DcCodigosReversao.Add("RJ15", "O tipo de lista definida não permite a cobrança do DD");
            DcCodigosReversao.Add("RJ20", "ADC inexistente ou com alterações no BIC ou IBAN do Devedor");
            // RS codes check the sequence type (FRST, OOFF, RCUR, FNAL) against the
            // authorization's existing state and the amendment indicator. For example, RS03 is an
            // RCUR or FNAL debit with no authorization on file.
            DcCodigosReversao.Add("RS01", "Tipo de movimento = “FRST” ou “OOFF” sem indicador de alteração, mas a Autorização já existe.");
            DcCodigosReversao.Add("RS02", "Tipo de movimento = “FRST” ou “OOFF”, com indicador de alteração activo mas sem alteração do Banco Devedor no caso da FRST: - a Autorização já existe para o Credor, o tipo de movimento deve ser igual a “RCUR” ou “FNAL” no caso de Mandato recorrente; ou - é mesmo uma ADC nova e nesse caso não deve utilizar os atributos de alteração de autorização..");
            DcCodigosReversao.Add("RS03", "Tipo de movimento = “RCUR” ou “FNAL” mas não existe ADC. O tipo de movimento deve ser igual a “FIRST”.");
            DcCodigosReversao.Add("RS04", "Tipo de movimento = “RCUR” ou “FNAL” com data de lançamento menor que a data da última cobrança aceite. Ou Cobrança com alteração dos dados da Autorização, com data de lançamento menor ou igual à data da última cobrança apresentada e aceite.");
            DcCodigosReversao.Add("RS05", "Tipo de movimento = “RCUR” ou “FNAL” sem indicador de alteração, mas não existe Autorização para o Banco Devedor/IBAN.");
            DcCodigosReversao.Add("RS06", "DD com indicador de alteração activo mas a Autorização original (Identificação Autorização original + Identificação do Credor original) não existe.");
            DcCodigosReversao.Add("RS07", "Tipo de movimento = “RCUR” ou “FNAL”, depois de uma cobrança “FNAL” aceite. A ADC está Cancelada (irreversível).");
            DcCodigosReversao.Add("RS08", "Tipo de movimento = “RCUR” ou “FNAL”, mas a ADC já existe com tipo de movimento “OOFF”.");
            DcCodigosReversao.Add("RS09", "Tipo de movimento = “RCUR” ou “FNAL”, com indicador de alteração activo mas Autorização inválida para o Banco/Conta do Devedor Original");
            DcCodigosReversao.Add("RS10", "DD com indicador de alteração activo, (Id Autorização original, Nome Credor original ou Id Credor original, campos13, 14 ou 15 respectivamente), mas o BD/IBAN do Devedor indicado no DD não confere com a ADC existente no repositório de dados.");
            DcCodigosReversao.Add("RS14", "DD com indicador de alteração activo, com alteração na Identificação da Autorização e/ou na Identificação do Credor, mas a nova identificação da ADC já existe");
            DcCodigosReversao.Add("RS15", "Autorização de débito inexistente");
            DcCodigosReversao.Add("RS16", "Tipo de movimento diferente de “FRST”, com indicador de alteração activo e identificação do banco do devedor original igual a “SMNDA”.");
            DcCodigosReversao.Add("RS17", "DD com indicador de alteração activo, com campos 16 e 17 preenchidos. Se o campo 17 estiver preenchido, o 16 não pode estar preenchido e vice-versa.");
            DcCodigosReversao.Add("RS18", "DD com indicador de alteração activo, mas pelo menos um dos campos da Autorização original (13 a 17) é igual ao conteúdo dos campos actuais correspondentes.");
            DcCodigosReversao.Add("RS19", "Estado da ADC não permite migração");
            DcCodigosReversao.Add("RS21", "A ocorrência do Mandato para o Banco/IBAN não permite a alteração.  C2B - Prestação de Serviços a Clientes Registo Normalizado (XML) SEPA");
            // From AC01 on, the keys are four-character reason codes used for SEPA R-transactions
            // (returns, refunds, rejections), covering account, amount, agent, mandate and
            // regulatory causes.
            DcCodigosReversao.Add("AC01", "Número de conta (IBAN) incorrecto (i.e. IBAN inválido ou número de conta inexistente).");
            DcCodigosReversao.Add("AC04", "Conta encerrada");
            DcCodigosReversao.Add("AC06", "Conta bloqueada para débitos diretos pelo Devedor");
            DcCodigosReversao.Add("AC13", "Conta de Consumidor Particular (B2B).");
            DcCodigosReversao.Add("AG01", "Débito direto não permitido para esta conta por motivos regulamentares.");
            DcCodigosReversao.Add("AG02", "Código de transacção/ operação/ tipo de sequência incorrecto.");
            DcCodigosReversao.Add("AGNT", "Agente no fluxo de pagamento incorrecto");
            // AM codes concern the amount: zero, not allowed, insufficient funds or a duplicate
            // transaction.
            DcCodigosReversao.Add("AM01", "Montante igual a zero");
            DcCodigosReversao.Add("AM02", "Montante não permitido");
            DcCodigosReversao.Add("AM04", "Insuficiência de fundos");
            DcCodigosReversao.Add("AM05", "Transacção duplicada");
            DcCodigosReversao.Add("BE01", "Nome do Devedor diferente do nome do titular da conta");
            DcCodigosReversao.Add("BE05", "Identificador do Credor incorrecto");
            // CNOR and DNOR say the creditor's or the debtor's bank is not registered under that
            // BIC in the CSM.
            DcCodigosReversao.Add("CNOR", "Banco do Credor não registado com este BIC no CSM.");
            DcCodigosReversao.Add("CURR", "Moeda incorrecta");
            DcCodigosReversao.Add("CUST", "Cancelamento solicitado pelo Devedor");
            DcCodigosReversao.Add("CUTA", "Solicitado um cancelamento devido à recepção de um pedido de investigação sem possibilidade de resposta (CANCELUPONUNABLETOAPPLY)");
            DcCodigosReversao.Add("DNOR", "Banco do Devedor não registado com este BIC no CSM.");
            DcCodigosReversao.Add("DT01", "Data inválida");
            DcCodigosReversao.Add("DUPL", "Pagamento duplicado");
            DcCodigosReversao.Add("ED05", "Falha na liquidação");
            DcCodigosReversao.Add("FF01", "Formato de ficheiro inválido");
            DcCodigosReversao.Add("FF05", "Tipo de Débito Direto incorrecto");
            DcCodigosReversao.Add("MD02", "Mandato com informação incorrecta");
            DcCodigosReversao.Add("MD06", "Operação contestada pelo devedor – Reembolso (Refund) de cobrança autorizada");
            DcCodigosReversao.Add("MD07", "Devedor inexistente ou falecido");
            DcCodigosReversao.Add("MS02", "Recusado pelo Devedor / razão não especificada por parte do Devedor");
            DcCodigosReversao.Add("MS03", "Motivo não especificado / razão não especificada por parte do agente");
            DcCodigosReversao.Add("RC01", "Identificação de Banco / BIC incorrecta");
            // RR01 to RR04 are regulatory reasons. The first three name missing debtor or creditor
            // data, and RR04 covers the rest.
            DcCodigosReversao.Add("RR01", "RAZÕES REGULAMENTARES – Falta a Conta ou a Identificação do Ordenante (Devedor)");
            DcCodigosReversao.Add("RR02", "RAZÕES REGULAMENTARES – Falta o Nome ou a Morada do Ordenante (Devedor)");
            DcCodigosReversao.Add("RR03", "RAZÕES REGULAMENTARES – Falta o Nome ou a Morada do Beneficiário (Credor)");
            DcCodigosReversao.Add("RR04", "RAZÕES REGULAMENTARES – Outras");
            DcCodigosReversao.Add("SL01", "Serviço específico oferecido pelo Banco do Devedor (DD)");
            DcCodigosReversao.Add("UPAY", "Pagamento não justificado");
            // MD01, a missing or invalid mandate, also applies to refunds of unauthorized debits.
            // Its place at the end does not affect lookups.
            DcCodigosReversao.Add("MD01", "Mandato inexistente/inválido (também se aplica no Reembolso de uma cobrança não autorizada)");
        } 
    }
}
