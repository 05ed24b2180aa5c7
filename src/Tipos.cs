namespace Garlavel
{
  /// <summary>
  /// Tipos de base de dados.
  /// </summary>
  public enum Tipos
  {
    Access,
    SQLServer
  }

  /// <summary>
  /// Tipos de chave de um campo.
  /// </summary>
  public enum DbCampoChaves
  {
    Nenhuma,
    Simples,
    Calculada
  }

  /// <summary>
  /// Unidade da diferença entre duas datas (DbSql.Con_DateDiff).
  /// </summary>
  public enum TipoDiferenca
  {
    Dif_Dia,
    Dif_Mes,
    Dif_Ano
  }

  /// <summary>
  /// Formatos de data, hora e valor (DbSql.Con_Format).
  /// </summary>
  public enum Formatos
  {
    Data_dia,
    Data_DiaSemana,
    Data_Semana,
    Data_Mes,
    Data_MesDia,
    Data_MesDiaSB,
    Data_MesAno,
    Data_MesExtAno,
    Data_Ano,
    Data_AnoMes,
    Data_AnoMesSB,
    Data_AnoBimestre,
    Data_AnoTrimestre,
    Data_AnoSemestre,
    Data_Trimestre,
    Data_TrimestreAno,
    Data_CompletaBra,
    Data_CompletaInt,
    Data_HoraBra,
    Data_HoraInt,
    Hora_Hora,
    Hora_Completa,
    Valor_Standard,
    Valor_Currency,
    Valor_Currency2casas
  }
}
