/*
 * Supplies an XsltContext that lets XPath expressions call custom functions by local name.
 * ResolveFunction maps "equals" to EqualsFunction and "trim" to TrimFunction, and yields null for
 * any other name. TrimFunction turns each argument into a string, then strips one character from
 * the start, the end or both ends of the value. Variable lookup and the Whitespace property throw
 * NotSupportedException.
 */
using System;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace XMLStructDockable
{
    internal class XSLTCustomFunctions : XsltContext
    {
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        /// <summary>
        /// The prefix and argument types are not checked, so the functions resolve under any
        /// prefix.
        /// </summary>
        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            IXsltContextFunction function = null;

            if (name == "equals")
            {
                function = new EqualsFunction();
            }
            else if (name == TrimFunction.FunctionName)
            {
                function = new TrimFunction();
            }

            return function;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            throw new System.NotSupportedException();
        }

        public override bool Whitespace
        {
            get { throw new System.NotSupportedException(); }
        }
    }

    internal class TrimFunction : IXsltContextFunction
    {
        public const string FunctionName = "trim";
        private XPathResultType[] m_argTypes;

        XPathResultType[] IXsltContextFunction.ArgTypes
        {
            get { return m_argTypes; }
        }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            if (args.Length != 3)
            {
                throw new System.ArgumentException("trim() takes three arguments");
            }
            // The arguments are mode, characters and value, and only the first character of the
            // second one is stripped. Example with value "0070" and '0': 'start' gives "70", 'end'
            // gives "007", and any other mode gives "7".
            string startend = ExtractArgument(args[0]);
            string sTrim = ExtractArgument(args[1]);
            string sValue = ExtractArgument(args[2]);
            // ToLower makes the mode case-insensitive, so 'Start' also trims only the front.
            if (startend.ToLower() == "start")
            {
                return sValue.TrimStart(sTrim[0]);
            }
            else if (startend.ToLower() == "end")
            {
                return sValue.TrimEnd(sTrim[0]);
            }
            else
            {
                return sValue.Trim(sTrim[0]);
            }
        }

        /// <summary>
        /// Min and max are both 3, so only three-argument calls match the count checked in Invoke.
        /// </summary>
        int IXsltContextFunction.Maxargs
        {
            get { return 3; }
        }

        int IXsltContextFunction.Minargs
        {
            get { return 3; }
        }

        XPathResultType IXsltContextFunction.ReturnType
        {
            get { return XPathResultType.String; }
        }

        /// <summary>
        /// A string passes through unchanged, and a node-set gives the text of its first node,
        /// which moves that iterator forward by one. An empty node-set or any other type, such as a
        /// number or boolean, gives an empty string.
        /// </summary>
        private string ExtractArgument(object arg)
        {
            string argVal = string.Empty;

            if (arg is string)
            {
                argVal = (string)arg;
            }
            else if (arg is XPathNodeIterator && ((XPathNodeIterator)arg).MoveNext())
            {
                argVal = ((XPathNodeIterator)arg).Current.ToString();
            }

            return argVal;
        }
    }
}
