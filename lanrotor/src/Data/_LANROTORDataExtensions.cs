/*
 * Maps a service element to an editor type, chosen by the numeric key of the element's functional
 * type.
 */
namespace LANROTOR.Data
{
    using LANROTOR.Controls.PlanServiceTask;

    /// <summary>
    /// Contains extensions to the LANROTOR.Data.ServiceElement class.
    /// </summary>
    public static class _LANROTORDataExtensions
    {
        /// <summary>
        /// Gets the editor type of an element.
        /// </summary>
        /// <param name="element">The element.</param>
        public static ServiceElementEditorType GetEditorType( this ServiceElement element )
        {
            // A null element yields None instead of a null-reference error.
            if( element == null ) {
                return ServiceElementEditorType.None;
            }

            // Several keys share one editor: 0 and 14 both give Default, and 1, 2, 3 and 9 all
            // give HeadingRubric. A key not listed, such as 4 or 8, falls through to None.
            switch( element.FunctionalType.Key ) {
                case 0:
                case 14:
                    return ServiceElementEditorType.Default;
                case 7:
                    return ServiceElementEditorType.Collect;
                case 6:
                    return ServiceElementEditorType.Hymn;
                case 1:
                case 2:
                case 3:
                case 9:
                    return ServiceElementEditorType.HeadingRubric;
                case 5:
                    return ServiceElementEditorType.Proper;
                case 13:
                    return ServiceElementEditorType.Reading;
                default:
                    return ServiceElementEditorType.None;
            }
        }
    }
}
