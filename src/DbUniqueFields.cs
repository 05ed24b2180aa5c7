using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Garlavel
{

	/// <summary>
	/// Picks from a row the fields named by a DataTable's primary-key columns, leaving out key
	/// columns the row lacks. AutoIncrement is true if any picked field has the flag set.
	/// </summary>
	public class DbUniqueFields
	{
		private List<DbSqlField> fFields;
		private string[] fArrayFieldName;

		public List<DbSqlField> Fields
		{
			get
			{
				if (fFields == null)
					fFields = new List<DbSqlField>();
				return fFields;
			}
		}

		/// <summary>
		/// Retorna lista com nomes dos campos que contém chave única
		/// </summary>
		public string[] ArrayFieldName
		{
			get
			{
				if (fArrayFieldName == null)
					fArrayFieldName = new string[0];
				return fArrayFieldName;
			}
		}

		public DbUniqueFields(DbSqlRow row, DataTable model)
		{
			Fields.AddRange(model.PrimaryKey.Where(item => (row[item.ColumnName] != null)).Select(item => row[item.ColumnName]));
			fArrayFieldName = Fields.Select(item => item.FieldName).ToArray();
		}

		public bool AutoIncrement
		{
			get
			{
				return (Fields.FirstOrDefault(f => f.AutoIncrement) != null);
			}
		}

		/// <summary>
		/// True only when at least one key field was found and every one of them has a value.
		/// Example: an int key holding 0 makes the result false.
		/// </summary>
		public bool HasValue()
		{
			bool result = Fields.Count > 0;
			foreach (var item in Fields)
			{
				result = result && item.HasValue();
			}
			return result;
		}
	}
}
