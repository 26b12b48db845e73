-- Schema of the tables the billing component reads and writes, for SQLite on a new empty database.
-- Part 1: the OrmLite models (src/DBASE/Models: table = [Alias], [Schema] dropped; one column per
-- mapped property). Part 2: the host application's tables that the given SQL in src names, with the
-- columns that SQL uses. The SisoDb document tables and the migration history table are not here:
-- their stand-ins create them on first use.

-- ===================== Part 1: OrmLite models =====================

-- Agendas: src/DBASE/Models/Agenda; used by src/DBASE/Services/Agendas/AgendaService.cs (also its SQL),
-- src/Services/FaturacaoService.DocumentosEMBway.cs (SQL)
CREATE TABLE FATURACAO_Agenda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    AnoLetivo INTEGER,
    NIF TEXT,
    IdAluno INTEGER,
    ConcurrencyToken TEXT,
    Periodicidade INTEGER DEFAULT 0,
    IdDesconto INTEGER DEFAULT 0
);

CREATE TABLE FATURACAO_LinhaAgenda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    AgendaID INTEGER,
    IdPlano INTEGER,
    IdProduto INTEGER,
    NomeProd TEXT,
    Descricao TEXT,
    Referencia TEXT,
    Iva INTEGER,
    DataFaturacaoEsperada TEXT,
    Valor REAL,
    IdResponsavel INTEGER,
    DataAplicavel TEXT,
    Desconto REAL,
    LinhaGuid TEXT,
    PrSD REAL,
    Quantidade REAL,
    NC INTEGER,
    ValorNC REAL,
    IdDocNC TEXT,
    DataPrevNC TEXT,
    ND INTEGER,
    IdDocND TEXT,
    Observacao TEXT,
    TxDescontoNC REAL,
    PlanoRemovido INTEGER,
    DescricaoDocumento TEXT,
    IDdoc TEXT,
    IdDocProForma TEXT,
    IdLinha TEXT,
    DescrNC TEXT,
    DescrND TEXT,
    PrecoUnitario REAL DEFAULT 0,
    QuantVariavel INTEGER DEFAULT 0
);

-- Customers: src/DBASE/Models/Cliente; used by src/DBASE/Services/Cliente/ClienteService.cs
CREATE TABLE FATURACAO_AlunoCliente (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    Codigo TEXT,
    IdAluno INTEGER
);

CREATE TABLE FATURACAO_AlunoEmailInstitucional (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    IdAluno INTEGER,
    EnvAmbos INTEGER
);

CREATE TABLE FATURACAO_ClienteContacto (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    Email TEXT,
    CodEntidade TEXT
);

-- Product per cycle and discount rates: src/DBASE/Models/ConfProdutoCiclo.cs, TipoTaxaDesconto.cs;
-- used by src/DBASE/Services/ConfProdutoCicloService.cs, ProdutosGeralService.cs
CREATE TABLE FATURACAO_ConfProdutoCiclo (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    IdProduto INTEGER,
    IdNivel INTEGER,
    ValorMaximo REAL,
    TipoRefeicaoID INTEGER DEFAULT 0,
    ComMulta INTEGER DEFAULT 0,
    ValorMulta REAL DEFAULT 0
);

CREATE TABLE FATURACAO_TipoTaxaDesconto (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    TaxaAlimentacao REAL,
    TaxaMensalidade REAL,
    Ativo INTEGER,
    AnoLetivo INTEGER DEFAULT 0
);

-- Documents: src/DBASE/Models/Documentos; used by src/DBASE/Services/Documentos/*.cs,
-- src/DBASE/AtualizacoesService.cs (SQL), src/Services/FaturacaoService.DocumentosEMBway.cs (SQL)
CREATE TABLE FATURACAO_DocumentoDeVenda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalIDdoc TEXT,
    CodEntidade TEXT,
    NomeEntidade TEXT,
    NIFEntidade TEXT,
    TipoDoc TEXT,
    TipoDocExternal TEXT,
    Serie TEXT,
    Numero INTEGER,
    DataDocumento TEXT,
    DataVencimento TEXT,
    ValorTotal REAL,
    Anulado INTEGER,
    CAE TEXT,
    LinhaGuid TEXT,
    ModoPag TEXT,
    CondPag TEXT,
    ModifiedOnExternal TEXT,
    CreatedOnExternal TEXT,
    IdAgenda INTEGER,
    AnoEscolar TEXT,
    Turma TEXT,
    NotaPagamento INTEGER DEFAULT 0
);

CREATE TABLE FATURACAO_LinhaDocumentoDeVenda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalID TEXT,
    DocumentoDeVendaID INTEGER,
    Quantidade REAL,
    CodigoIva TEXT,
    Desconto REAL,
    PrecoFinalSemDesconto REAL,
    Valor REAL,
    Iva REAL,
    Descricao TEXT,
    ExternalIDdoc TEXT,
    Referencia TEXT
);

CREATE TABLE FATURACAO_DocumentoDeLiquidacao (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalIDRecibo TEXT,
    NomeCliente TEXT,
    CodEntidade TEXT,
    NIF TEXT,
    DataDoc TEXT,
    TipoDoc TEXT,
    Serie TEXT,
    NumDoc INTEGER,
    Valor REAL,
    ModoPag TEXT,
    Obs TEXT,
    CreatedOnExternal TEXT,
    ModifiedOnExternal TEXT,
    TipoDocExternal TEXT,
    IdAgenda INTEGER,
    IdEstornoGerado TEXT DEFAULT '',
    Estorno INTEGER DEFAULT 0
);

CREATE TABLE FATURACAO_LinhaDocumentoDeLiquidacao (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    DocumentoDeLiquidacaoID INTEGER,
    ExternalID TEXT,
    ExternalIDRecibo TEXT,
    ValorRecebido REAL,
    ValorPendente REAL,
    TipoDocOrig TEXT,
    SerieOrig TEXT,
    NumDocOrig INTEGER,
    IdDocOrig TEXT
);

CREATE TABLE FATURACAO_DocumentoPendenteCC (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalIDdoc TEXT,
    CodEntidade TEXT,
    NomeEntidade TEXT,
    NIFEntidade TEXT,
    TipoDoc TEXT,
    TipoDocExternal TEXT,
    Serie TEXT,
    Numero INTEGER,
    DataDocumento TEXT,
    DataVencimento TEXT,
    ValorTotal REAL,
    Anulado INTEGER,
    CAE TEXT,
    LinhaGuid TEXT,
    ModoPag TEXT,
    CondPag TEXT,
    ModifiedOnExternal TEXT,
    CreatedOnExternal TEXT,
    IdAgenda INTEGER
);

CREATE TABLE FATURACAO_LinhaDocumentoPendenteCC (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalID TEXT,
    DocumentoPendenteCCID INTEGER,
    Quantidade REAL,
    CodigoIva TEXT,
    PrecoUnitario REAL,
    Total REAL,
    Iva REAL,
    Descricao TEXT,
    ExternalIDDoc TEXT,
    Referencia TEXT
);

CREATE TABLE FATURACAO_DocumentoIncobravel (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    ExternalIDdoc TEXT
);

CREATE TABLE FATURACAO_DocumentoMulta (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    IDdocOrigMulta TEXT,
    IDdocMultaGerada TEXT
);

CREATE TABLE FATURACAO_MBWayPedidos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    IDdoc TEXT,
    TipoDoc TEXT,
    Serie TEXT,
    NumDoc INTEGER,
    IdPedido TEXT,
    NumTelm TEXT,
    Valor REAL,
    Referencia TEXT
);

CREATE TABLE FATURACAO_SerieConfig (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    TipoDoc TEXT,
    Serie TEXT,
    PermiteEnvioPorEmail INTEGER,
    MostrarNaContaCorrente INTEGER
);

-- Multibanco: src/DBASE/Models/Multibanco/ConfigMultibanco.cs, src/DBASE/Models/ReferenciaGerada.cs (no [Alias]:
-- table = class name); used by src/DBASE/Services/Multibanco/ConfigMultibancoService.cs,
-- src/DBASE/ReferenciasDocService.cs, src/IFTHENHELPER.cs
CREATE TABLE FATURACAO_ConfigMultibanco (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreatedBy TEXT,
    CreatedOn TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    Classname TEXT,
    Servicename TEXT,
    JsonModel TEXT,
    Ativo INTEGER
);

CREATE TABLE ReferenciaGeradaDocFat (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDDoc TEXT,
    Serie TEXT,
    Numero TEXT,
    Data TEXT,
    ReferenciaGerada TEXT,
    ReferenciaGeradaAuxUm TEXT,
    ReferenciaGeradaAuxDois TEXT,
    ValorTotalReferenciaGerada REAL,
    ValorTotalReferenciaGeradaAuxUm REAL,
    ValorTotalReferenciaGeradaAuxDois REAL,
    TaxaDeCambio REAL,
    CreatedOn TEXT,
    CreatedBy TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER,
    IdIZIPay TEXT,
    Servico INTEGER,
    IdExterno TEXT,
    Entidade TEXT
);

-- Log: src/DBASE/Models/LogFat.cs (no [Alias]: table = class name); used by src/DBASE/LogDBService.cs
CREATE TABLE LogFat (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ClassName TEXT,
    IDUtilizador TEXT,
    Data TEXT,
    ActionDetailsDescription TEXT,
    DataMember TEXT,
    FromMenu TEXT,
    CreatedOn TEXT,
    CreatedBy TEXT,
    ModifiedBy TEXT,
    ModifiedOn TEXT,
    DeletedBy TEXT,
    DeletedOn TEXT,
    Deleted INTEGER
);

-- ===================== Part 2: host tables named by the given SQL =====================

-- Student records: src/API/V1/ResponsaveisFinanceiros.cs, src/DBASE/Services/Agendas/AgendaService.cs,
-- src/DBASE/Services/Cliente/ClienteService.cs, src/Services/FaturacaoService.DocumentosEMBway.cs
CREATE TABLE I_IdentAluno (
    PK_IdentAluno INTEGER PRIMARY KEY AUTOINCREMENT,
    NOME TEXT,
    NumeroProcesso INTEGER,
    NFiscal TEXT,
    EmailInstitucional TEXT,
    PAI TEXT,
    NFiscalPAI TEXT,
    Email_Pai TEXT,
    moradaPai TEXT,
    CP4Pai TEXT,
    CP3Pai TEXT,
    CPLocalidadePai TEXT,
    MAE TEXT,
    NFiscalMAE TEXT,
    Email_Mae TEXT,
    moradaMae TEXT,
    CP4Mae TEXT,
    CP3Mae TEXT,
    CPLocalidadeMae TEXT
);

-- Siblings: src/DBASE/Services/Agendas/AgendaService.cs
CREATE TABLE I_FamiliaAluno (
    fk_aluno INTEGER,
    fk_alunoRelacionado INTEGER,
    fk_parentesco INTEGER,
    DeletedOn TEXT
);

CREATE TABLE u_parentesco (
    pk_parentesco INTEGER PRIMARY KEY AUTOINCREMENT,
    descricao TEXT
);

-- Guardians: src/API/V1/ResponsaveisFinanceiros.cs
CREATE TABLE d_EncarregadoEducacao (
    nif TEXT,
    email TEXT,
    nome TEXT,
    residencia TEXT
);

-- Notifications: src/Services/FaturacaoService.DocumentosEMBway.cs (RegistaMensagemNotificacao)
CREATE TABLE D_Mensagens (
    Remetente TEXT,
    Destinatario TEXT,
    DataEnvio TEXT,
    DataRecepcao TEXT,
    Importancia INTEGER,
    Assunto TEXT,
    Mensagem TEXT,
    Anexos TEXT,
    Apagado INTEGER,
    ApagadoDestinatario INTEGER,
    CreatedOn TEXT,
    CreatedBy TEXT,
    ModifiedOn TEXT,
    ModifiedBy TEXT,
    Extra TEXT,
    IdAgrupador TEXT
);

-- Teachers: src/Services/PermissoesService.cs (GetDocentes)
CREATE TABLE D_Professor (
    PK_Professor INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE D_LigacaoUtilizadorProfessor (
    FK_Utilizador INTEGER,
    FK_Professor INTEGER
);

-- Users, their names, profiles and applications: src/Services/PermissoesService.cs,
-- src/Services/FaturacaoService.DocumentosEMBway.cs
CREATE TABLE utilizador (
    PK_Utilizador INTEGER PRIMARY KEY AUTOINCREMENT,
    Login TEXT,
    Email TEXT
);

CREATE TABLE NomesUtilizadores (
    FK_Utilizador INTEGER,
    Nome TEXT
);

CREATE TABLE Aplicacao (
    PK_Aplicacao INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT
);

CREATE TABLE PerfilDaAplicacao (
    PK_PerfilDaAplicacao INTEGER PRIMARY KEY AUTOINCREMENT,
    FK_Aplicacao INTEGER,
    Nome TEXT
);

CREATE TABLE UtilizadorNoPerfil (
    FK_Utilizador INTEGER,
    FK_PerfilDaAplicacao INTEGER
);

-- SisoDb string index of the stored RemessaBancaria documents (StructureId = the document's Id):
-- src/API/V2/RemessasBanco.cs (GetIdsDocsExistentesNasCobrancas)
CREATE TABLE RemessaBancariaStrings (
    StructureId INTEGER,
    MemberPath TEXT,
    Value TEXT
);
