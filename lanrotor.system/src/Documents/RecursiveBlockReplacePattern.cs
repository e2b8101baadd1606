/*
 * Holds a text pattern and the IXamlProvider paired with it as an IReplacePattern; the constructor
 * sets both once and the class exposes them read-only, with no matching or replacing done here.
 */
using RENVATRA;
using RENVATRA.Documents;
using LANROTOR.Documents;

namespace LANROTOR.Documents
{
    public class RecursiveBlockReplacePattern : IReplacePattern
    {
        private string textPattern;
        private IXamlProvider provider;

        public RecursiveBlockReplacePattern(string textPattern, IXamlProvider provider)
        {
            this.textPattern = textPattern;
            this.provider = provider;
        }

        public string TextPattern
        {
            get { return this.textPattern; }
        }

        public IXamlProvider Provider
        {
            get { return this.provider; }
        }
    }
}
