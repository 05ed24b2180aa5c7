-- Esquema da base de dados Garlavel lido por esta biblioteca (SQL Server).
-- Um comando por instrução, terminada em ponto e vírgula.

CREATE TABLE Tabela_Config (
  Versao NVARCHAR(20) NULL,
  Minha_UN INT NULL,
  DescricaoAplicacao NVARCHAR(50) NULL,
  Email_Usuario NVARCHAR(100) NULL,
  Email_Host NVARCHAR(100) NULL,
  Email_Port NVARCHAR(10) NULL,
  Email_Autenticacao NVARCHAR(10) NULL,
  Email_Senha NVARCHAR(50) NULL
);

CREATE TABLE Tabela_Habilita (
  Codigo INT NOT NULL,
  Funcionario INT NOT NULL,
  Habilitado BIT NULL
);

CREATE TABLE Tabela_Ordenacao (
  Codigo INT NOT NULL,
  Funcionario INT NOT NULL,
  Valor INT NULL
);

CREATE TABLE Tabela_Fun (
  Codigo INT NOT NULL PRIMARY KEY,
  Mestre BIT NULL
);

CREATE TABLE TABELA_UNIDADE_NEGOCIO (
  CODIGO INT NOT NULL PRIMARY KEY,
  DESCRICAO NVARCHAR(50) NULL
);
