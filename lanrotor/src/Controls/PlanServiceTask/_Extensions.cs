/*
 * Maps each editor kind of a plan service element to the search filter for record searches, so a
 * search opened from that editor shows only records of the matching kind.
 */
using RENVATRA;
using LANROTOR.Data.Search;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls.PlanServiceTask
{
    public static class _Extensions
    {
        public static SearchRecordsetFilter ToSearchRecordsetFilter(this ServiceElementEditorType type)
        {
            switch(type)
            {
                case ServiceElementEditorType.Collect:
                    return SearchRecordsetFilter.Collects;

                case ServiceElementEditorType.Default:
                    return SearchRecordsetFilter.Elements;

                case ServiceElementEditorType.Hymn:
                    return SearchRecordsetFilter.Hymns;

                case ServiceElementEditorType.Proper:
                    return SearchRecordsetFilter.Propers;

                case ServiceElementEditorType.Reading:
                    return SearchRecordsetFilter.Scripture;
                    
                // Any other enum value, including an undefined integer cast to the enum, falls
                // back to searching everything instead of throwing.
                default:
                    return SearchRecordsetFilter.Everything;
            }
        }
    }
}
