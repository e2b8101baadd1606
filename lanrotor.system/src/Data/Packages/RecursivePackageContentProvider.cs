/*
 * Supplies an XAML package for a liturgy element by appending the remaining stack of element
 * packages to a freshly created XdmlPackage, or returns that fresh package untouched when the
 * stack is empty.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

using RENVATRA;

using RENVATRA.Controls;
using RENVATRA.Documents;
using System.Xml.XPath;
using System.IO;

namespace LANROTOR.Data.Packages
{
    public sealed class RecursivePackageContentProvider : IXamlProvider
    {
        ILiturgyElement element;
        FormattingToken token;
        Stack<LiturgyElementPackage> remainingPackageStack;

        public RecursivePackageContentProvider(Stack<LiturgyElementPackage> packageStack, 
            ILiturgyElement element, FormattingToken token)
        {
            this.element = element;
            this.token = token;
            // Kept by reference, not copied, so pushes or pops made on the caller's stack are seen
            // by a later ToXamlPackage call.
            this.remainingPackageStack = packageStack;
        }

        public XdmlPackage ToXamlPackage()
        {
            XdmlPackage result = XdmlPackage.Create(true);

            if (remainingPackageStack.Count > 0)
            {
                result.BeginChanges();
                result.AppendStack(element, remainingPackageStack, token);
                result.CommitChanges();
            }

            return result;
        }
    }

}
