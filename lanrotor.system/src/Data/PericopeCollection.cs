/*
 * A list of pericopes built from one reference, one id, one pericope or several references. It can
 * be searched for the first entry that matches a given pericope, or that matches any pericope of
 * another collection.
 */
using RENVATRA;
using System.Collections.Generic;

namespace LANROTOR.Data
{
public sealed class PericopeCollection : List<Pericope>
{
	public PericopeCollection()
	{}

	public PericopeCollection(string reference)
	{
		this.Add(Pericope.Parse(reference));
	}

	public PericopeCollection(int id) : this(new Pericope(id))
	{}

	public PericopeCollection(Pericope pericope)
	{
		this.Add(pericope);
	}
	public PericopeCollection(string[] references)
	{
		for (int i = 0; i < references.Length; i++)
			this.Add(Pericope.Parse(references[i]));
	}

  public void CompareAgainst(Pericope testPericope, out Pericope matchedPericope)
  {
    matchedPericope = null;
    for (int i = 0; i < this.Count; i++)
    {
      if (this[i].CompareAgainst(testPericope))
      {
        matchedPericope = this[i];
        return;
      }
    }
  }

	/// <summary>
	/// Test pericopes are tried in their own order, and the first one with any match wins.
	/// matchedPericope is the matching element of this list, or null when nothing matched or the
	/// test collection is empty.
	/// </summary>
	public void CompareAgainst(PericopeCollection testCollection, out Pericope matchedPericope)
	{
		matchedPericope = null;
		for (int i = 0; i < testCollection.Count; i++)
		{
			this.CompareAgainst(testCollection[i], out matchedPericope);
			if (matchedPericope != null)
				return;
		}
	}
}
}
