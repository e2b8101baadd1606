using System;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data.Indexing
{
    /// <summary>
    /// Represents an index of the scripture verses referred to by objects; the key is the verse
    /// number (see Pericope.GetVerseID).
    /// </summary>
    public class ScriptureIndex
        : ObjectIndexBase<int>
    {
        public void Add(Pericope pericope, IPackage package)
        {
            Add(pericope, package, null);
        }

        /// <summary>
        /// Adds one hit for every verse of the pericope. A null or invalid pericope adds nothing.
        /// </summary>
        public void Add(Pericope pericope, IPackage package, Action<iHit> initializeHit)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (pericope == null || !pericope.IsValid)
            {
                return;
            }
            ObjectReference reference = new ObjectReference(package);
            foreach (int verseNumber in pericope.RangeList.ToList())
            {
                iHit hit = new iHit();
                hit.VerseNumber = verseNumber;
                if (initializeHit != null)
                {
                    initializeHit(hit);
                }
                AddObjectHit(verseNumber, reference, hit);
            }
        }

        public void Add(string[] scripture, IPackage package)
        {
            Add(scripture, package, null);
        }

        /// <summary>
        /// Parses each reference and adds its verses. Each hit's Index is the position of its
        /// reference in the array, which GetPericopesIndicated uses to find the reference again.
        /// </summary>
        public void Add(string[] scripture, IPackage package, Action<iHit> initializeHit)
        {
            if (scripture == null)
            {
                return;
            }
            for (int i = 0; i < scripture.Length; i++)
            {
                int referenceIndex = i;
                Add(Pericope.Parse(scripture[i]), package, delegate(iHit hit)
                {
                    hit.Index = referenceIndex;
                    if (initializeHit != null)
                    {
                        initializeHit(hit);
                    }
                });
            }
        }
    }
}
