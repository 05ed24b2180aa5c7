/*
 * Collects the fields of one table row in a dictionary keyed by the upper-cased field name, so
 * adds and lookups ignore case. The typed Add overloads all go through one generic helper that
 * records typeof(T) as the data type, and the indexer returns null for unknown names.
 */
using System;
using System.Collections.Generic;

namespace Garlavel
{
	/// <summary>
	/// Represent a table row.
	/// </summary>
	public class DbSqlRow
	{
		private Dictionary<string, DbSqlField> fFields = new Dictionary<string, DbSqlField>();
		private string fTableName;
		private bool fSingle;

		public DbSqlRow(string tableName)
		{
			fTableName = tableName;
		}

		public string TableName
		{
			get
			{
				return fTableName;
			}
		}

		public bool Single
		{
			get
			{
				return fSingle;
			}
			set
			{
				fSingle = value;
			}
		}

		public IEnumerable<DbSqlField> Fields
		{
			get
			{
				return fFields.Values;
			}
		}

		public DbSqlField Add(DbSqlField field)
		{
			// Only the key is upper-cased, not the field's own FieldName. Dictionary.Add throws if
			// the name is already present, unlike the typed overloads.
			fFields.Add(field.FieldName.ToUpper(), field);
			return field;
		}

		private DbSqlField Add<T>(string fieldName, T value, bool complementar)
		{
			DbSqlField field = null;

			fieldName = fieldName.ToUpper();
			// Adding an existing name only replaces the value. The stored field keeps its first
			// data type and complementar flag, and the same instance is returned.
			if (fFields.ContainsKey(fieldName))
			{
				field = fFields[fieldName];
				fFields[fieldName].Value = value;
			}
			else
			{
				field = new DbSqlField(fieldName, value, typeof(T), complementar);
				fFields.Add(fieldName, field);
			}
			return field;
		}

		public DbSqlField Add(string fieldName, int value, bool complementar = false)
		{
			return Add<int>(fieldName, value, complementar);
		}

		public DbSqlField Add(string fieldName, string value, bool complementar = false)
		{
			return Add<string>(fieldName, value, complementar);
		}

		public DbSqlField Add(string fieldName, bool value, bool complementar = false)
		{
			return Add<bool>(fieldName, value, complementar);
		}

		public DbSqlField Add(string fieldName, DateTime value, bool complementar = false)
		{
			return Add<DateTime>(fieldName, value, complementar);
		}

		public DbSqlField Add(string fieldName, DateTime? value, bool complementar = false)
		{
			return Add<DateTime?>(fieldName, value, complementar);
		}

		/// <summary>
		/// Enums are stored as their Int32 value with data type int, so HasValue treats a member
		/// worth 0 as empty.
		/// </summary>
		public DbSqlField Add(string fieldName, Enum value, bool complementar = false)
		{
			return Add<int>(fieldName, Convert.ToInt32(value), complementar);
		}

		public DbSqlField Add(string fieldName, decimal value, bool complementar = false)
		{
			return Add<decimal>(fieldName, value, complementar);
		}

		public DbSqlField this[string fieldName]
		{
			get
			{
				fieldName = fieldName.ToUpper();
				if (fFields.ContainsKey(fieldName))
					return fFields[fieldName];
				return null;
			}
		}

	}
}
