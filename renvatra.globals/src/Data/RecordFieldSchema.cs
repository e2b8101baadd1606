/*
 * Describes one column of a record: name, type, optional length, and the uniqueness and null
 * rules, all fixed at construction. Every constructor funnels into the five-argument one, which
 * normalizes the inputs. GetColumnSQL turns the result into a bracketed column definition.
 */
using System;
using System.Text;

namespace RENVATRA.Data {

	public struct RecordFieldSchema {

		public const int MaxLength = -1;

		public readonly int hash;
		public readonly string name;
		public readonly Type type;
		public readonly int length;
		public readonly bool isUnique;
		public readonly bool allowNulls;

		public RecordFieldSchema(string name, Type type) : this(name, type, -1, false, true) {
		}

		public RecordFieldSchema(string name, Type type, bool isUnique, bool allowNulls) : this(name, type, -1, isUnique, allowNulls) {
		}

		public RecordFieldSchema(string name, Type type, int length) : this(name, type, length, false, true) {
		}

		public RecordFieldSchema(string name, Type type, int length, bool isUnique, bool allowNulls) {
			// Only types named String or Byte[] keep a length; any other type gets -1, the
			// MaxLength value.
			if (!type.Name.Equals("String") && !type.Name.Equals("Byte[]")) {
				length = -1;
			}
			// A type named Autonumber never allows nulls, whatever was passed.
			if (type.Name.Equals("Autonumber")) {
				allowNulls = false;
			}
			this.name = name;
			this.hash = name.GetHashCode();
			this.type = type;
			this.length = length;
			this.isUnique = isUnique;
			this.allowNulls = allowNulls;
		}

		public string GetColumnSQL(bool includeUnique, bool includeIdentity) {
			StringBuilder sql = new StringBuilder();
			sql.Append("[");
			sql.Append(this.name);
			sql.Append("] ");
			// For example, a unique, non-null field Id with includeUnique set gives "[Id] ", then
			// the type text, then " UNIQUE NOT NULL".
			sql.Append(this.type.GetSQLTypeName(this.length, includeIdentity));
			if (this.isUnique) {
				if (includeUnique) {
					sql.Append(" UNIQUE");
				}
			}
			if (this.allowNulls) {
				sql.Append(" NULL");
			} else {
				sql.Append(" NOT NULL");
			}
			return sql.ToString();
		}

		public override bool Equals(object obj) {
			if (!(obj is RecordFieldSchema)) {
				return false;
			}

			return this.Equals((RecordFieldSchema)obj);
		}

		/// <summary>
		/// isUnique is not compared, so fields differing only in uniqueness count as equal.
		/// </summary>
		public bool Equals(RecordFieldSchema that) {
			return this.name == that.name
				&& this.type.Equals(that.type)
				&& this.length.Equals(that.length)
				&& this.allowNulls.Equals(that.allowNulls);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return this.name;
		}

	}

}
