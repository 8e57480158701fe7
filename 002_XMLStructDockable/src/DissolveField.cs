/*
 * Holds one field name plus a chosen delimiter, and renders it as plain text, as text wrapped in
 * or followed by that delimiter, or as an XML Field element. The constructor strips delimiter
 * characters from both ends of the name. ShowPres switches both ToString overloads between plain
 * and decorated output, and the ToStringPres pair turn it on for a single call only.
 */
using System;
using System.Xml;

namespace XMLStructDockable
{
    public class DissolveField
    {
        /// <summary>
        /// One-character entries are appended after the text, while two-character entries such as
        /// "()" are split into an opening and a closing character around it.
        /// </summary>
        public static string[] arTrenner = new string[] { ";", ":", ".", "-", "/", "()", "[]" };
        /// <summary>
        /// Holds every character used in arTrenner, so a stored name never begins or ends with a
        /// delimiter.
        /// </summary>
        public static char[] arTrim = new char[] { ';', ':', '.', '-', '/', '(', ')', '[', ']' };
        public int idxTrenner;
        private string Name;
        public bool ShowPres;

        public DissolveField(string name)
        {
            // Example: ";(Street)-" is stored as "Street"; a null name throws here.
            this.Name = name.TrimStart(arTrim).TrimEnd(arTrim);
            this.ShowPres = false;
        }

        public override string ToString()
        {
            if (this.ShowPres)
            {
                // An idxTrenner outside the array falls back to the bare name instead of throwing.
                if ((this.idxTrenner < 0) || (this.idxTrenner >= arTrenner.Length))
                {
                    return this.Name;
                }
                string str = arTrenner[this.idxTrenner];
                if (str.Length == 2)
                {
                    return (str[0].ToString() + this.Name + str[1].ToString());
                }
                return (this.Name + str);
            }
            return this.Name;
        }

        public string ToString(string value)
        {
            if (this.ShowPres)
            {
                if ((this.idxTrenner < 0) || (this.idxTrenner >= arTrenner.Length))
                {
                    return value.ToString();
                }
                string str = arTrenner[this.idxTrenner];
                if (str.Length == 2)
                {
                    return (str[0].ToString() + value.ToString() + str[1].ToString());
                }
                return (value.ToString() + str);
            }
            return value.ToString();
        }

        public string ToStringPres()
        {
            this.ShowPres = true;
            string str = this.ToString();
            // Resetting the flag makes later plain ToString calls return the undecorated name
            // again.
            this.ShowPres = false;
            return str;
        }

        public string ToStringPres(string value)
        {
            this.ShowPres = true;
            string str = this.ToString(value);
            this.ShowPres = false;
            return str;
        }

        public XmlNode ToStringXML(XmlDocument docXML)
        {
            XmlElement newChild = docXML.CreateElement("Field");
            newChild.Attributes.Append(docXML.CreateAttribute("Name")).InnerText = this.Name;
            // This has no range check, unlike ToString, so idxTrenner must be a valid index into
            // arTrenner here.
            newChild.Attributes.Append(docXML.CreateAttribute("Delimiter")).InnerText = arTrenner[this.idxTrenner];
            return newChild;
        }
    }
}
