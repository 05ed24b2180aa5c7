using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garlavel
{

	/// <summary>
	/// Classe base para definição das entidades DCM
	/// </summary>
	public class DbTabelaDef
	{
		/// <summary>
		/// Filled lazily by atualizaCampos and never cleared, so the lists are built once per
		/// instance.
		/// </summary>
		private List<DbCampo> fCampos = new List<DbCampo>();
		private List<PropertyInfo> fInfos = new List<PropertyInfo>();
		private PropertyInfo fKeyInfo;
		private PropertyInfo fComplementarInfo;

		/// <summary>
		/// Retorna o nome da tabela
		/// </summary>
		/// <returns>Nome da tabela</returns>
		public virtual string GetNome()
		{
			return GetType().Name;
		}

		/// <summary>
		/// Retorna as informações dos campos do banco de dados
		/// </summary>
		public IEnumerable<DbCampo> Campos
		{
			get
			{
				atualizaCampos();
				return fCampos;
			}
		}

		/// <summary>
		/// Informações de todos as propriedades (campos)
		/// </summary>
		public IEnumerable<PropertyInfo> Infos
		{
			get
			{
				atualizaCampos();
				return fInfos;
			}
		}

		/// <summary>
		/// Verifica se tabela tem único registro
		/// </summary>
		public virtual bool Unico()
		{
			return false;
		}

		/// <summary>
		/// Busca informações de um campo através do nome da propriedade
		/// </summary>
		/// <param name="name">Nome da propriedade</param>
		/// <returns>Retorna a informação do campo se encontrado, senão retorna nulo</returns>
		public DbCampo this[string name]
		{
			get
			{
				return Campos.FirstOrDefault(f => f.Nome == name);
			}
		}


		/// <summary>
		/// Atualiza lista de informações dos campos sempre que acessar <see href="Campos"></see>
		/// </summary>
		private void atualizaCampos()
		{
			// A non-empty fCampos means the lists are already built.
			if (fCampos.Count > 0)
				return;

			// Only properties declared on the concrete type are mapped. Properties inherited from
			// a base class are left out.
			fInfos.AddRange(GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(f => f.DeclaringType.Equals(GetType())));
			bool autocontador;
			DbCampoChaves chave;
			DbChaveSimplesAttribute attrSimples;
			foreach (var info in fInfos)
			{
				autocontador = false;

				// If several properties carry key attributes, the last one scanned becomes
				// fKeyInfo. The same holds for fComplementarInfo.
				if (DbChaveSimplesAttribute.IsDefined(info) || DbChaveCalculadaAttribute.IsDefined(info))
					fKeyInfo = info;

				if (DbComplementarAttribute.IsDefined(info))
					fComplementarInfo = info;

				chave = DbCampoChaves.Nenhuma;
				if (DbChaveSimplesAttribute.IsDefined(info))
				{
					attrSimples = info.GetCustomAttributes(typeof(DbChaveSimplesAttribute), true).FirstOrDefault() as DbChaveSimplesAttribute;
					if (attrSimples != null)
						if (attrSimples.AutoIncrement)
							autocontador = true;

					chave = DbCampoChaves.Simples;
				}
				else if (DbChaveCalculadaAttribute.IsDefined(info))
				{
					chave = DbCampoChaves.Calculada;
				}

				fCampos.Add(new DbCampo()
				{
					Info = info,
					Nome = info.Name,
					Tipo = info.PropertyType,
					Chave = chave,
					Persistir = !DbNaoPersistirAttribute.IsDefined(info),
					Tamanho = DbTamanhoAttribute.GetTamanho(info),
					Autocontador = autocontador
				});
			}
		}

		public override string ToString()
		{
			return GetNome();
		}

		/// <summary>
		/// Retorna o primeiro registro da tabela
		/// </summary>
		public bool CarregaPrimeiro(DbSql dbSql)
		{
			bool ret = false;
			// Without ORDER BY, the database decides which row comes first.
			string sql = $"SELECT TOP 1 * FROM {ToString()}";
			using (var dt = dbSql.Fill(sql))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					ret = true;
					object value;
					foreach (var info in Infos)
					{
						// Columns without a matching property, and properties without a column,
						// are skipped. The value is set without conversion, so a type mismatch
						// makes SetValue throw.
						if (dt.Columns.Contains(info.Name))
						{
							value = dt.Rows[0][info.Name];
							if (value == DBNull.Value)
								value = null;
							info.SetValue(this, value);
						}
					}
				}
			}
			return ret;
		}

		public static List<T> CarregarTodos<T>(DbSql dbSql, string sort = "") where T : DbTabelaDef
		{
			List<T> list = new List<T>();
			if (!string.IsNullOrEmpty(sort))
				sort = $" ORDER BY {sort}";
			string sql = $"SELECT * FROM {Activator.CreateInstance<T>().GetNome()}{sort}";
			using (var dt = dbSql.Fill(sql))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					foreach (System.Data.DataRow item in dt.Rows)
					{
						T obj = Activator.CreateInstance<T>();
						foreach (var info in obj.Infos)
						{
							if (dt.Columns.Contains(info.Name))
							{
								object value = item[info.Name];
								if (value == DBNull.Value)
									value = null;
								info.SetValue(obj, value);
							}
						}
						list.Add(obj);
					}
				}
			}
			return list;
		}


		public static List<T> Carregar<T>(DbSql dbSql, string where) where T : DbTabelaDef
		{
			List<T> list = new List<T>();
			// An empty filter becomes a condition that is always false, so it returns no rows
			// instead of the whole table.
			if (string.IsNullOrEmpty(where))
				where = "1 = 0";
			string sql = $"SELECT * FROM {Activator.CreateInstance<T>().GetNome()} WHERE {where}";
			using (var dt = dbSql.Fill(sql))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					foreach (System.Data.DataRow item in dt.Rows)
					{
						T obj = Activator.CreateInstance<T>();
						foreach (var info in obj.Infos)
						{
							if (dt.Columns.Contains(info.Name))
							{
								object value = item[info.Name];
								if (value == DBNull.Value)
									value = null;
								info.SetValue(obj, value);
							}
						}
						list.Add(obj);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Retorna registros que foram retornados pelo SQL, faz mapeamento entre SELECT e as propriedades da classe, pelo VALOR deve vir o alias "as NomeDaPropriedade"
		/// </summary>
		public static List<T> CarregarSql<T>(DbSql dbSql, string sql) where T : DbTabelaDef
		{
			List<T> list = new List<T>();
			using (var dt = dbSql.Fill(sql))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					foreach (System.Data.DataRow item in dt.Rows)
					{
						T obj = Activator.CreateInstance<T>();
						foreach (var info in obj.Infos)
						{
							if (dt.Columns.Contains(info.Name))
							{
								object value = item[info.Name];
								if (value == DBNull.Value)
									value = null;

								// Unlike the other loaders, values here are converted to the
								// property type. Nullable is unwrapped because ChangeType cannot
								// target it, so a decimal column can fill an int property.
								if (value == null)
								{
									info.SetValue(obj, value);
								}
								else
								{
									Type type = info.PropertyType;
									if (Nullable.GetUnderlyingType(type) != null)
										type = Nullable.GetUnderlyingType(type);

									info.SetValue(obj, Convert.ChangeType(value, type));

								}
							}
						}
						list.Add(obj);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Exclui um registro, chave primária de registro passado deve estar preenchida, caso contrário exclusão não funciona.
		/// </summary>
		/// <typeparam name="T">Tipo do objeto</typeparam>
		/// <param name="dbSql">Componente de acesso a banco de dados</param>
		/// <param name="registro">Registro a excluir</param>
		/// <returns>Retorna nulo quando registro foi excluído com sucesso, caso contrário retorna exceção com informações de erro</returns>
		public static Exception Excluir<T>(DbSql dbSql, T registro) where T : DbTabelaDef
		{
			Exception error = null;
			// Builds fKeyInfo. If the type has no simple or calculated key, the call fails and the
			// exception is returned, not thrown.
			registro.atualizaCampos();
			try
			{
				dbSql.Excluir(registro.GetNome(), registro.fKeyInfo.Name, registro.fKeyInfo.GetValue(registro));
			}
			catch (Exception ex)
			{
				error = ex;
			}
			return error;
		}

		/// <summary>
		/// Monta o registro atual para gravar: textos cortados ao tamanho, campos não persistidos e da versão 11 ignorados.
		/// </summary>
		private DbSqlRow MontarRegistro(DbSql dbSql)
		{
			object value;
			foreach (var item in Campos)
			{
				// Long texts are cut on the entity itself, so the object keeps the shortened
				// value. With Tamanho 10, "abcdefghijkl" becomes "abcdefghij".
				if (item.Tipo.Equals(typeof(string)) && item.Tamanho > 0)
				{
					value = item.Info.GetValue(this);
					if (value != null)
						if (value.ToString().Length > item.Tamanho)
							item.Info.SetValue(this, value.ToString().Substring(0, item.Tamanho));
				}
			}

			DbSqlRow row = new DbSqlRow(ToString());

			bool complementar;
			foreach (var info in Infos)
			{

				complementar = DbComplementarAttribute.IsDefined(info);
				bool autocontador = false;

				DbCampoChaves chave = DbCampoChaves.Nenhuma;
				if (DbChaveSimplesAttribute.IsDefined(info))
				{
					DbChaveSimplesAttribute attrSimples = info.GetCustomAttributes(typeof(DbChaveSimplesAttribute), true).FirstOrDefault() as DbChaveSimplesAttribute;
					if (attrSimples != null)
						autocontador = attrSimples.AutoIncrement;
					chave = DbCampoChaves.Simples;
				}
				else if (DbChaveCalculadaAttribute.IsDefined(info))
				{
					chave = DbCampoChaves.Calculada;
				}

				if (DbNaoPersistirAttribute.IsDefined(info))
					continue;

				// Version 11 is detected by two columns on Tabela_Codigo. The check runs again for
				// every property.
				bool campoVersao11 = dbSql.CampoExiste("Tabela_Codigo", "Quantidade") && dbSql.CampoExiste("Tabela_Codigo", "Preco_Venda");

				if (!campoVersao11 && DbVersao11Attribute.IsDefined(info))
					// Não grava campos novos da versão 11 em banco de dados abaixo de versão 11.
					continue;

				row.Add(new DbSqlField(info.Name, info.GetValue(this), info.PropertyType, complementar)
				{
					Chave = chave,
					AutoIncrement = autocontador
				});
			}
			// Single comes from Unico, which tables with only one record override.
			row.Single = Unico();
			return row;
		}

		/// <summary>
		/// Grava o registro atual, pode ser um INSERT ou UPDATE.
		/// </summary>
		public bool Gravar(DbSql dbSql)
		{
			bool ret = true;

			DbSqlRow row = MontarRegistro(dbSql);

			ret = dbSql.Update(row, true);

			// After a successful save, the key and complementary properties are read back from the
			// row.
			if (ret && fKeyInfo != null)
				AtribuirDoRegistro(fKeyInfo, row);
			if (ret && fComplementarInfo != null)
				AtribuirDoRegistro(fComplementarInfo, row);
			return ret;
		}

		/// <summary>
		/// Copia para a propriedade o valor que o registro gravado tem no campo de mesmo nome
		/// </summary>
		private void AtribuirDoRegistro(PropertyInfo info, DbSqlRow row)
		{
			var keyType = info.PropertyType;
			if (Nullable.GetUnderlyingType(keyType) != null)
				keyType = Nullable.GetUnderlyingType(info.PropertyType);
			// The underlying type is used because ChangeType cannot target Nullable. A null row
			// value throws for a value type.
			info.SetValue(this, Convert.ChangeType(row[info.Name].Value, keyType));
		}

		/// <summary>
		/// Preenche todos os campos da estrutura com as informações de um determinado registro que atende parametro passado, tabela pode ser retorna através de ToString()
		/// </summary>
		public bool Carregar(DbSql dbSql, string filtro)
		{
			bool ret = false;
			string sql = $"SELECT TOP 1 * FROM {ToString()} WHERE {filtro}";
			using (var dt = dbSql.Fill(sql))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					object value;
					foreach (var info in Infos)
					{
						if (dt.Columns.Contains(info.Name))
						{
							value = dt.Rows[0][info.Name];
							if (value == DBNull.Value)
								value = null;
							info.SetValue(this, value);
						}
					}
					ret = true;
				}
			}
			return ret;
		}

		/// <summary>
		/// Retorna o tamanho máximo permitido para um campo
		/// </summary>
		public int GetTamanho(string campo)
		{
			// Names are matched without regard to case. An unknown name gives 0, while a property
			// without DbTamanhoAttribute gives -1.
			return Campos.Where(item => (string.Compare(item.Nome, campo, true) == 0)).Select(item => item.Tamanho).FirstOrDefault();
		}


		public SqlINSERTResult INSERT(DbSql dbSql)
		{
			DbSqlRow row = MontarRegistro(dbSql);
			// Only an autoincrement field still without a value is passed to getInsertCommand.
			// After a successful insert it is filled from getCurrentIdentity.
			DbSqlField autocontador = row.Fields.FirstOrDefault(f => f.AutoIncrement && !f.HasValue());
			// The connection is opened here only when it was closed, and closed again only in that
			// case, after the identity has been read.
			bool fecharConexao = !dbSql.IsConnectionOpen && dbSql.OpenConnection();
			ItemResult<int> execucao = dbSql.ExecuteNonQueryResult(dbSql.getInsertCommand(row, autocontador?.FieldName));
			SqlINSERTResult result = new SqlINSERTResult { Sucesso = execucao.Sucesso, Codigo = execucao.Codigo, Mensagem = execucao.Mensagem };

			if (result.Sucesso && autocontador != null)
				autocontador.Value = dbSql.ExecuteScalar(dbSql.getCurrentIdentity(row.TableName));
			if (fecharConexao)
				dbSql.CloseConnection();
			// Only the key is copied back. Unlike Gravar, fComplementarInfo is not updated here.
			if (result.Sucesso && fKeyInfo != null)
				AtribuirDoRegistro(fKeyInfo, row);
			return result;
		}

		public SqlUPDATEResult UPDATE(DbSql dbSql)
		{
			DbSqlRow row = MontarRegistro(dbSql);
			// Every simple or calculated key field is passed as a key column for the UPDATE.
			string[] chaves = row.Fields.Where(f => f.Chave != DbCampoChaves.Nenhuma).Select(f => f.FieldName).ToArray();
			ItemResult<int> execucao = dbSql.ExecuteNonQueryResult(dbSql.getUpdateCommand(row, chaves));
			SqlUPDATEResult result = new SqlUPDATEResult { Sucesso = execucao.Sucesso, Codigo = execucao.Codigo, Mensagem = execucao.Mensagem };

			return result;
		}
	}
}
