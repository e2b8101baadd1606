/*
 * Extension that checks a live-document node collection for service elements whose content format
 * has images.
 */
using System.Windows.Threading;
using LANROTOR.Data;
using RENVATRA.Controls;
using System.Net.Mail;
using RENVATRA;
using LANROTOR.Data.Search;

namespace LANROTOR.Tasks
{
    public static class _Extensions
    {       
        public static bool ContainsMusic(this RENVATRA.Controls.ILiveDocumentNodeCollection nodes)
        {
            if (nodes == null)
                return false;

            foreach (var node in nodes)
            {
                // Nodes that are not ServiceElements and elements without a content name are
                // skipped; the first match returns true, and a null or empty collection gives
                // false.
                var element = node as ServiceElement;

                if (element != null)
                {
                    var contentName = element.GetActualContentName();

                    if (contentName != null && contentName.Format.HasImages)
                        return true;
                }
            }

            return false;
        }
    }
}
