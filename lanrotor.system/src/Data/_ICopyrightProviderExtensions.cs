
namespace LANROTOR.Data
{
    public static class _ICopyrightProviderExtensions
    {
        public static bool IsCopyrighted(this ICopyrightProvider cp)
        {
            if (cp == null) return false;
            UsedContentPackageCollection all = cp.GetUsedContentPackages();
            foreach (UsedContentPackage ucp in all)
            {
                foreach (Copyright cr in ucp.UsedCopyrights)
                {
                    if (!cr.IsPublic && !cr.IsEmpty)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
