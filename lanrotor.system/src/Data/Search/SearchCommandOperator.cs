using System.Text;
using RENVATRA.Documents;
namespace LANROTOR.Data.Search
{
	public enum SearchCommandOperator
	{
		/// <summary>
		/// Each term represented must be present in the results.
		/// </summary>
		And,

		/// <summary>
		/// At least one of the terms represented must be present in the results.
		/// </summary>
		Or,

		/// <summary>
		/// Prevents results from containing the specified terms.
		/// </summary>
		Not,

		/// <summary>
		/// A skip-two-grams entry represented by a hyphen is preceded and followed by one symbol.
		/// A skip gram must contain at least three symbols or it is simply queried a one-gram.
		/// </summary>
		Hyphen
	}
	public interface ISearchCommandTerm
	{
		/// <summary>
		/// Names the field a term is limited to in the written command text.
		/// </summary>
		string FieldDelineator { get; }
		SearchResultCollection Execute();
		void WriteCommand(StringBuilder command);
	}
}
