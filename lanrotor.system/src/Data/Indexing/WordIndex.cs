/*
 * Builds a word index over text owned by packages or module records. Each public overload wraps
 * the owner in an ObjectReference and gives an initializer that stamps the field name, and for
 * string arrays a part index, on every hit. All paths lead to the static AddText, which walks the
 * text word by word, skips words that are not indexable, and hands each kept word with a new iHit
 * to AddObjectHit. AddXaml passes its input down the same plain-text path.
 */
using System;

namespace LANROTOR.Data.Indexing
{
    /// <summary>
    /// Represents an index of the words found in text.
    /// </summary>
    public class WordIndex
        : ObjectIndexBase<string>
    {
        public void AddXaml(string text, LANROTOR.Data.Packages.IPackage package, string field)
        {
            AddXaml(text, new ObjectReference(package), delegate(iHit hit)
            {
                hit.Field = field;
            });
        }

        public void AddText(string text, LANROTOR.Data.Packages.IPackage package, string field)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            this.AddText(text, new ObjectReference(package), delegate(iHit hit)
            {
                hit.Field = field;
            });
        }

        public void AddText(string text, IModuleRecord record, string field)
        {
            this.AddText(text, new ObjectReference(record), delegate(iHit hit)
            {
                hit.Field = field;
            });
        }

        public void AddText(string[] text, LANROTOR.Data.Packages.IPackage package, string field)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            // A null array returns quietly, but only after the package check has passed.
            if (text == null)
            {
                return;
            }
            // Built once and reused for every part. It reads the shared loop variable i when
            // called, and that call happens inside AddText for the current part. So for parts {"a
            // b", "c"}, hits from "c" get Index 1.
            System.Action<iHit> addText = null;
            for (int i = 0; i < text.Length; i++)
            {
                string part = text[i];
                ObjectReference reference = new ObjectReference(package);
                if (addText == null)
                {
                    addText = delegate(iHit hit)
                    {
                        hit.Index = i;
                        hit.Field = field;
                    };
                }
                this.AddText(part, reference, addText);
            }
        }

        public void AddXaml(string xaml, LANROTOR.Data.Packages.IPackage package, System.Action<iHit> initializeHit)
        {
            AddXaml(xaml, new ObjectReference(package), initializeHit);
        }

        public void AddXaml(string xaml, ObjectReference package, System.Action<iHit> initializeHit)
        {
            this.AddText(xaml, package, initializeHit);
        }

        public void AddText(string text, ObjectReference reference, System.Action<iHit> initializeHit)
        {
            // Null text returns before the reference is checked, so a null reference with null
            // text does not throw.
            if (text == null)
            {
                return;
            }
            if (reference == null)
            {
                throw new System.ArgumentNullException("reference");
            }
            AddText(text, delegate(string word, iHit hit)
            {
                initializeHit(hit);
                AddObjectHit(word, reference, hit);
            });
        }

        public static void AddText(string text, System.Action<string, iHit> addHit)
        {
            // wordIndex counts every parsed word, including skipped ones. If the first word is not
            // indexable, the second word still gets index 1.
            int wordIndex = 0;
            int hitStart = 0;
            string word = null;
            iHit hit;
            int start = 0;
            while (text.ParseNextIndexableWord(ref start, out word))
            {
                if (word.IsIndexableWord())
                {
                    hit = new iHit(hitStart, wordIndex, "");
                    addHit(word, hit);
                }
                wordIndex++;
                // The next hit's start is where parsing resumed after this word; it is 0 for the
                // first word.
                hitStart = start;
            }
        }
    }
}
