/*
 * Represents one indexed object found by a search, identified by an ObjectReference, and gathers
 * the word-index and scripture-index entry IDs that matched it. Those ID lists grow through
 * MergeHits when the same object turns up again. The hit indexes, package and title are resolved
 * from the module and the reference on first access and then cached. CreateTooltip, GetScore and
 * GetXamlIndicated read those hits to build a highlighted WPF tooltip, rank the result and fetch
 * indicated text. Equality and hashing rest on the object reference alone, so repeated finds of
 * one object compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using RENVATRA;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data.Search {
   public class ObjectSearchResult : ISearchResult {
      /// <summary>
      /// Identity of the result: Equals and GetHashCode compare only this reference, and the
      /// indexable object, record and package are all read through it.
      /// </summary>
      private ObjectReference objectReference;
      private IModule module;
      /// <summary>
      /// Null until computed by Title unless the constructor is given a title; a non-null title
      /// passed in is returned unchanged.
      /// </summary>
      private string title;
      private string group;
      /// <summary>
      /// Entry IDs kept in insertion order without duplicates by MergeHits; SixEntries and
      /// WixEntries expose these lists directly, so callers can also add to them.
      /// </summary>
      private List<int> scriptureIndexEntryIDs = new List<int>();
      private List<int> wordIndexEntryIDs = new List<int>();
      private IPackage package;
      /// <summary>
      /// Caches built on the first read of WixHits, SixHits and AllHits and reused on every later
      /// read; AllHits is assembled from the other two.
      /// </summary>
      Index<String, iHit> hitsByWord;
      Index<int, iHit> hitsByVerse;
      List<iHit> allHits;

      #region Ctors
      public ObjectSearchResult(IModule module, ObjectReference objectReference, string title, string group) {
         this.objectReference = objectReference;
         this.module = module;
         this.title = title;
         this.group = group;
      }

      /// <summary>
      /// Builds the ObjectReference from a recordset name, record ID and package ID and otherwise
      /// behaves like the primary constructor.
      /// </summary>
      public ObjectSearchResult(IModule module, string recordsetName, Guid recordID, Guid packageID, 
         string title, string group)
         : this(module, new ObjectReference(recordsetName, recordID, packageID), title, group) {
      }
      #endregion Ctors

      #region Properties
      public IIndexableObject IndexableObject {
         get { return objectReference.Object; }
      }

      public List<int> SixEntries {
         get { return scriptureIndexEntryIDs; }
      }

      public List<int> WixEntries {
         get { return wordIndexEntryIDs; }
      }

      public Index<int, iHit> SixHits {
         get {
            if(hitsByVerse == null) {
               // Resolves the entry IDs against the owning module's scripture index once; later
               // reads return the same index object.
               hitsByVerse = Module.ScriptureIndex.GetHits(SixEntries);
            }
            return hitsByVerse;
         }
      }

      public List<iHit> AllHits {
         get {
            // Word-index hit lists are added first, then scripture-index hit lists, so
            // CreateTooltip sees the hits in that order when collecting key terms.
            if(allHits == null) {
               allHits = new List<iHit>();
               foreach(List<iHit> hits in WixHits.Values) {
                  allHits.Add(hits);
               }
               foreach(List<iHit> hits in SixHits.Values) {
                  allHits.Add(hits);
               }
            }
            return allHits;
         }
      }

      public string Group {
         get { return group; }
      }

      public IModule Module {
         get { return module; }
      }

      public IPackage Package {
         get {
            // When the reference yields no package the field stays null and the lookup is repeated
            // on the next read.
            if(package == null) {
               package = objectReference.Package;
               // This is a hack to use a lightweight package in a PackageView.
               if(package is HymnPackage) {
                  package = new HymnPackageLink((HymnPackage)package);
               } else if(package is CollectPackage) {
                  package = new CollectPackageLink((CollectPackage)package);
               } else if(package is StaticPackage) {
                  package = new StaticPackageLink((StaticPackage)package);
               } else if(package is ProperPackage) {
                  package = new ProperPackageLink((ProperPackage)package);
               }
            }
            return package;
         }
      }

      public string RecordsetName {
         get {
            return objectReference.RecordsetName;
         }
      }

      public IModuleRecord Record {
         get { return objectReference.Record; }
      }

      public string Title {
         get {
            // Computed only when no title was supplied. Without a package the record name is used;
            // otherwise the recordset picks the wording, e.g. package text P and record name R
            // give "P is read on R" for a ReadingPackage under Holidays and "P (R)" for an
            // unlisted recordset.
            if(title == null) {
               IPackage package = this.Package;
               if(package == null) {
                  title = this.Record.Name;
               } else {
                  switch(RecordsetName) {
                     // Hymns and Collects use the record's own ToString instead of combining it
                     // with the package text.
                     case "Hymns":
                     case "Collects":
                        title = this.Record.ToString();
                        break;
                     case "Holidays":
                        if(package is ReadingPackage) {
                           title = package.ToString() + " is read on " + this.Record.Name;
                        } else {
                           title = package.ToString() + " for " + this.Record.Name;
                        }
                        break;
                     default:
                        title = package.ToString() + " (" + this.Record.Name + ")";
                        break;
                  }
               }
            }
            return title;
         }
      }

      public Index<string, iHit> WixHits {
         get {
            if(hitsByWord == null) {
               hitsByWord = Module.WordIndex.GetHits(WixEntries);
            }
            return hitsByWord;
         }
      }
      #endregion Properties

      #region Methods
      #region Overrides
      /// <summary>
      /// Any object that is not an ObjectSearchResult becomes null here and so compares unequal.
      /// </summary>
      public override bool Equals(object obj) {
         ObjectSearchResult that = obj as ObjectSearchResult;
         return this.Equals(that);
      }

      public bool Equals(ObjectSearchResult that) {
         if(that == null) { return false; }
         return (this.objectReference.Equals(that.objectReference));
      }

      public override int GetHashCode() {
         // Falls back to reference-identity hashing only when there is no object reference.
         if(this.objectReference == null) { return base.GetHashCode(); }
         return this.objectReference.GetHashCode();
      }

      public override string ToString() {
         IIndexableObject obj = this.IndexableObject;
         if(obj != null) {
            return obj.ToString();
         }
         // Returned when the reference does not resolve to an indexable object.
         return "Invalid";
      }
      #endregion Overrides

      public object CreateTooltip() {
         TextBlock result = new TextBlock();
         try {
            IIndexableObject obj = this.IndexableObject;
            if(obj == null) { return null; }

            // We'll establish whether we need to indicate text by context.
            List<iHit> hits = this.AllHits;
            // Grouping by context lets each field or passage be indicated once, with all the words
            // that hit in it.
            Index<iHitContext, iHit> hitsByContext = hits.GroupByContext();

            // The "vix" and WHIC hits use different methods to show what was indicated.
            // If there are any vHits, we'll use the WHIC hit indicator for them in addition
            // to any key terms.
            Index<int, iHit> hits6 = SixHits;
            // Reversing the scripture hit index gives one key per distinct hit, used below to
            // fetch the passage text for each.
            Index<iHit, int> byValue = hits6.Reverse();

            // This will do the indexed object indications.
            #region Get Key Terms
            List<string> keyTerms = new List<string>();
            // Only words hit in the Title or PageNumber fields are highlighted in the bold title
            // line; hits in other fields appear in the clips below it.
            foreach(iHit hit in hits) {
               if(!string.IsNullOrEmpty(hit.Word)) {
                  if(hit.Field.Equals("Title")
                     || hit.Field.Equals("PageNumber")) {
                     keyTerms.AddUnique(hit.Word);
                  }
               }
            }
            #endregion Get Key Terms

            {
               Bold title = new Bold();
               // The title is added even when there are no key terms, because addLinesWithoutHits
               // is true; no line break precedes it.
               SearchUtilities.HighlightResults(Title, keyTerms, title.Inlines, true, false, false, false);
               result.Inlines.Add(title);

               {
                  // Add the indicated text above the other clips.
                  #region Indicate Text
                  {
                     {
                        bool clipLines;
                        IList<string> lines;
                        int i;
                        List<string> currentTerms = new List<string>();
                        foreach(KeyValuePair<iHitContext, List<iHit>> kvp in hitsByContext) {
                           if(!(kvp.Key.Field.Equals("Title"))
                              && !(kvp.Key.Field.Equals("PageNumber"))) {
                              // Add indicated text for WHIC hit.
                              lines = obj.GetTextIndicated(kvp.Key, kvp.Value);
                              // Terms are reset per context so each clip highlights only the words
                              // that hit in that context.
                              if(lines.Count > 0) {
                                 currentTerms.Clear();
                                 foreach(iHit hit in kvp.Value) {
                                    currentTerms.AddUnique(hit.Word);
                                 }
                              }
                              // Contexts with an empty field name get their lines quoted and
                              // clipped around the hits; named fields are shown whole and without
                              // quotes.
                              clipLines = (kvp.Key.Field.Length == 0);
                              for(i = 0; i < lines.Count; i++) {
                                 SearchUtilities.HighlightResults(lines[i], currentTerms, result.Inlines, false, true, clipLines, clipLines);
                              }
                           }
                        }
                     }
                     {
                        // Add indicated verses to the tooltip.
                        foreach(iHit vHit in byValue.Keys) {
                           // Each scripture hit contributes its indicated passage, split into
                           // separate lines, with the empty pieces left by CR/LF pairs dropped.
                           string verseText = obj.GetPericopesIndicated(vHit);
                           foreach(string verse in verseText.Split('\r', '\n')) {
                              if(verse.Length > 0) {
                                 result.Inlines.Add(new LineBreak());
                                 result.Inlines.Add(new Run(verse));
                              }
                           }
                        }
                     }
                  }
                  #endregion Indicate Text
               }
            }
         } catch(Exception ex) {
            // Any failure while building the tooltip is logged, and the caller receives null
            // instead of an exception.
            AppUtilities.AppLog.WriteEx(ex, false);
            result = null;
         }
         return result;
      }

      public int GetScore() {
         int result = 0;
         // Only word-index hits count; scripture hits add nothing. Each hit scores 1 and a Title
         // hit scores 3, so two hits in other fields plus one Title hit score 5.
         foreach(List<iHit> hits in this.WixHits.Values) {
            foreach(iHit hit in hits) {
               result++;
               if(hit.Field.Equals("Title")) {
                  // Give titles additional points, because they probably hold 
                  // more information than other hits. The point value was
                  // originally intended to present titles first in search 
                  // results. Other methods are now used for that, but we'll
                  // keep the extra point value for titles.
                  result += 2;
               }
            }
         }
         return result;
      }

      public string GetXamlIndicated(iHitContext context) {
         IIndexableObject obj = this.IndexableObject;
         if(obj != null) {
            // Uses the GetTextIndicated overload that takes only the context, unlike the tooltip
            // path, which also passes the hits.
            return this.IndexableObject.GetTextIndicated(context);
         } else {
            return null;
         }
      }
      #endregion Methods

      public void MergeHits(ISearchResult result) {
         // Results of another type are ignored. Entry IDs from the other result are appended only
         // if not already present, so merging the same result twice leaves the lists unchanged.
         ObjectSearchResult that = result as ObjectSearchResult;
         if(that == null) { return; }

         int entryID;
         List<int> sixEntries = that.SixEntries;
         for(int i = 0; i < sixEntries.Count; i++) {
            entryID = sixEntries[i];
            if(!this.scriptureIndexEntryIDs.Contains(entryID)) {
               this.scriptureIndexEntryIDs.Add(entryID);
            }
         }
         List<int> wixEntries = that.WixEntries;
         for(int i = 0; i < wixEntries.Count; i++) {
            entryID = wixEntries[i];
            if(!this.wordIndexEntryIDs.Contains(entryID)) {
               this.wordIndexEntryIDs.Add(entryID);
            }
         }
      }
   }
}
