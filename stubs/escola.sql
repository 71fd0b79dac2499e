-- Stand-in for the back office's own tables that the library's raw SQL reads (school and users
-- databases), with only the columns it reads. The back office's database already holds them.
CREATE TABLE IF NOT EXISTS I_IdentAluno (PK_IdentAluno INTEGER PRIMARY KEY, NumeroProcesso INTEGER, NOME TEXT, NFiscal TEXT, EmailInstitucional TEXT, Email_Pai TEXT, NFiscalPAI TEXT, Email_Mae TEXT, NFiscalMAE TEXT);
CREATE TABLE IF NOT EXISTS d_EncarregadoEducacao (nif TEXT, email TEXT);
CREATE TABLE IF NOT EXISTS D_Professor (PK_Professor INTEGER PRIMARY KEY);
CREATE TABLE IF NOT EXISTS D_LigacaoUtilizadorProfessor (FK_Utilizador INTEGER, FK_Professor INTEGER);
CREATE TABLE IF NOT EXISTS utilizador (PK_Utilizador INTEGER PRIMARY KEY, Login TEXT);
CREATE TABLE IF NOT EXISTS NomesUtilizadores (FK_Utilizador INTEGER, Nome TEXT);
CREATE TABLE IF NOT EXISTS UtilizadorNoPerfil (FK_Utilizador INTEGER, FK_PerfilDaAplicacao INTEGER);
CREATE TABLE IF NOT EXISTS PerfilDaAplicacao (PK_PerfilDaAplicacao INTEGER PRIMARY KEY, FK_Aplicacao INTEGER, Nome TEXT);
CREATE TABLE IF NOT EXISTS Aplicacao (PK_Aplicacao INTEGER PRIMARY KEY);
