using System;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace XMLStructDockable
{
    /// <summary>
    /// XPath-Funktion equals(a, b): vergleicht zwei Zeichenketten ohne Beachtung der
    /// Groß-/Kleinschreibung (z.B. configuration/user[equals(@name,'Meier')]).
    /// </summary>
    internal class EqualsFunction : IXsltContextFunction
    {
        public XPathResultType[] ArgTypes
        {
            get { return null; }
        }

        public int Maxargs
        {
            get { return 2; }
        }

        public int Minargs
        {
            get { return 2; }
        }

        public XPathResultType ReturnType
        {
            get { return XPathResultType.Boolean; }
        }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            return string.Equals(ExtractArgument(args[0]), ExtractArgument(args[1]), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Wie bei TrimFunction: Zeichenkette oder der erste Knoten einer Knotenmenge, sonst "".
        /// </summary>
        private static string ExtractArgument(object arg)
        {
            if (arg is string)
                return (string)arg;
            XPathNodeIterator it = arg as XPathNodeIterator;
            if (it != null && it.MoveNext())
                return it.Current.Value;
            return string.Empty;
        }
    }
}
