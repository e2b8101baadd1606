/*
 * Looks up a record by Guid across a sequence of modules, one recordset type at a time. Each Find
 * overload seeds the result with a caller-supplied default and passes it by ref to TryFinding.
 * TryFinding walks the modules in order, asks each for its recordset of the requested type and
 * stops at the first whose TryFind reports a match. The typed FindX helpers fix the record and
 * recordset types and the default returned on a miss.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public static class Extensions
    {
        public static RecordT Find<RecordT, RecordsetT>(this IEnumerable<IModule> modules, Guid id, RecordT defaultValue)
            where RecordT : RecordBase<RecordT, RecordsetT>, new()
            where RecordsetT : RecordsetBase<RecordT, RecordsetT>
        {
            // result goes to the search by ref, so defaultValue comes back unless a recordset's
            // TryFind writes to it.
            RecordT result = defaultValue;
            TryFinding<RecordT, RecordsetT>(modules, id, ref result);
            return result;
        }

        public static RecordT Find<RecordT, RecordsetT>(this IEnumerable<IModule> modules, Guid id, Predicate<IModule> predicate, RecordT defaultValue)
            where RecordT : RecordBase<RecordT, RecordsetT>, new()
            where RecordsetT : RecordsetBase<RecordT, RecordsetT>
        {
            RecordT result = defaultValue;
            // The modules the predicate accepts are searched first. On a miss every module is
            // searched, so the predicate sets a preference rather than a filter. Example: the
            // predicate picks module B and the id lives only in module A; the first pass fails,
            // and the second scans A and B and finds it in A. A null predicate already covered
            // everything in the first pass, so there is no second pass.
            if (!TryFinding<RecordT, RecordsetT>(modules, predicate, id, ref result))
                if (predicate != null)
                    TryFinding<RecordT, RecordsetT>(modules, null, id, ref result);

            return result;
        }

        public static bool TryFinding<RecordT, RecordsetT>(this IEnumerable<IModule> modules, Guid id, ref RecordT result)
            where RecordT : RecordBase<RecordT, RecordsetT>, new()
            where RecordsetT : RecordsetBase<RecordT, RecordsetT>
        {
            return TryFinding<RecordT, RecordsetT>(modules, null, id, ref result);
        }

        public static bool TryFinding<RecordT, RecordsetT>(this IEnumerable<IModule> modules, Predicate<IModule> predicate, Guid id, ref RecordT result)
            where RecordT : RecordBase<RecordT, RecordsetT>, new()
            where RecordsetT : RecordsetBase<RecordT, RecordsetT>
        {
            RecordsetT rst;
            // Modules without a RecordsetT table (GetTable gives null) are skipped. The first
            // match in enumeration order wins, so module order decides which copy of a duplicated
            // id is returned. An empty sequence returns false without touching result.
            foreach (IModule module in modules)
            {
                if (predicate != null && !predicate(module))
                    continue;

                rst = module.GetTable<RecordsetT>();
                if (rst != null && rst.TryFind(id, ref result))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every helper except FindHymn and FindService falls back to its type's Empty or Default
        /// record; those two pass null as the default.
        /// </summary>
        public static Collect FindCollect(this IEnumerable<IModule> modules, Guid id) { return Find<Collect, Collects>(modules, id, Collect.Empty); }

        public static CommonElement FindCommonElement(this IEnumerable<IModule> modules, Guid id) { return Find<CommonElement, CommonElements>(modules, id, CommonElement.Empty); }

        public static CopyrightHolder FindCopyrightHolder(this IEnumerable<IModule> modules, Guid id) { return Find<CopyrightHolder, CopyrightHolders>(modules, id, CopyrightHolder.Empty); }

        public static Holiday FindHoliday(this IEnumerable<IModule> modules, Guid id) { return Find<Holiday, Holidays>(modules, id, Holiday.Empty); }

        public static Hymn FindHymn(this IEnumerable<IModule> modules, Guid id) { return Find<Hymn, Hymns>(modules, id, null); }

        public static Liturgy FindLiturgy(this IEnumerable<IModule> modules, Guid id) { return Find<Liturgy, Liturgies>(modules, id, Liturgy.Empty); }

        public static PsalmTone FindPsalmTone(this IEnumerable<IModule> modules, Guid id) { return Find<PsalmTone, PsalmTones>(modules, id, PsalmTone.Empty); }

        public static Rite FindRite(this IEnumerable<IModule> modules, Guid id) { return Find<Rite, Rites>(modules, id, Rite.Empty); }

        public static Service FindService(this IEnumerable<IModule> modules, Guid id) { return Find<Service, Services>(modules, id, null); }

        public static ServiceFormat FindServiceFormat(this IEnumerable<IModule> modules, Guid id) { return Find<ServiceFormat, ServiceFormats>(modules, id, ServiceFormat.Default); }

        public static Stylesheet FindStylesheet(this IEnumerable<IModule> modules, Guid id) { return Find<Stylesheet, Stylesheets>(modules, id, Stylesheet.Default); }

        public static SlideTemplate FindSlideTemplate(this IEnumerable<IModule> modules, Guid id) { return Find<SlideTemplate, SlideTemplates>(modules, id, SlideTemplate.Empty); }
        
        public static Tune FindTune(this IEnumerable<IModule> modules, Guid id) { return Find<Tune, Tunes>(modules, id, Tune.Empty); }
    }
}
