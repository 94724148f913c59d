-- Tabelas e colunas que CProcessaEvento e PointCalculations leem ou gravam no banco da conexão dbZalnoNo
CREATE TABLE tToken (IdToken INT, NomeToken VARCHAR(50), TipoToken INT);
CREATE TABLE tCfgAlvoVeic (IdSequencia INT, IdTerminal INT, NumOrdemRef INT, Nome_Alvo VARCHAR(100));
CREATE TABLE tOpRemota (IdSequencia INT, DiagnosticoOpRemota INT);
CREATE TABLE tmensagempre_dplus (idMsg INT, idMsgSub INT, Mensagem VARCHAR(255));
CREATE TABLE tEventoPersonalizado (IdEvento INT, Sistema INT, Descricao VARCHAR(100), Tipo INT,
    Modulo1_Porta1 INT, Modulo2_Porta2 INT, Modulo3_Porta3 INT, Modulo4_Porta4 INT, Modulo5_Porta5 INT,
    Modulo6_Porta6 INT, Modulo7_Porta7 INT, Modulo8_Porta8 INT, Modulo9_Porta9 INT, Modulo10_Porta10 INT);
CREATE TABLE tDef_Modulo_Porta (Modulo INT, Porta INT, Descricao VARCHAR(100), TipoCompilador INT);
CREATE TABLE tDef_Variavel (Modulo INT, Porta INT, TipoLogico INT, SQL_Processo VARCHAR(255), Identificador VARCHAR(50));
CREATE TABLE tTeleEvento (IdSequencia INT, IDTerminal INT, IdSeqMsg INT, DataHoraRec DATETIME, Localizacao VARCHAR(255));
CREATE TABLE tTelecomando (IdSequencia INT, IdTerminal INT, CodMsg INT, IdSeqMsg INT, StatusEnvio INT, DataHoraRec DATETIME,
    IP VARCHAR(15), Port INT, Operadora INT, CallProgress INT, Tentativas INT);
CREATE TABLE tTransItensOperacao (IdSequencia INT, IdTransOperacao INT);
CREATE TABLE tVeicDPlus (IdTerminal INT, TerminalID VARCHAR(20));
CREATE TABLE tveiculo (IdTerminal INT, Rastreador VARCHAR(20));
CREATE TABLE tPontoReferencia (Latitude FLOAT, Longitude FLOAT, Nome VARCHAR(100));
CREATE TABLE tCidade (Latitude FLOAT, Longitude FLOAT, Cidade VARCHAR(100), UF VARCHAR(2));
