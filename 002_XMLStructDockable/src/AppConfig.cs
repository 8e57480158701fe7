using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace XMLStructDockable
{
   public class AppConfig
   {
      private Dictionary<string, string> parameters;
      public Dictionary<string, string> Parameters
      {
         get { return parameters; }
         set { parameters = value; }
      }

      /// <summary>
      /// Reads every configuration/add element. A missing key or value attribute throws a
      /// NullReferenceException, and a repeated key throws from Dictionary.Add.
      /// </summary>
      public AppConfig(XmlDocument xmlDoc)
      {
         XmlNodeList xmlCfgNodes = xmlDoc.SelectNodes("configuration/add");
         parameters = new Dictionary<string, string>();
         foreach (XmlNode nd in xmlCfgNodes)
         {
            this.Parameters.Add(nd.Attributes["key"].Value, nd.Attributes["value"].Value);
         }
      }

      /// <summary>
      /// For an unknown key this shows an error box and returns an empty string, so callers cannot
      /// tell a missing key from one set to an empty value.
      /// </summary>
      public string GetParameter(string parameter)
      {
         string value;
         bool result = Parameters.TryGetValue(parameter, out value);
         if (result)
            return value;
         else
         {
            MessageBox.Show("Der Parameter '" + parameter + "' ist nicht definiert!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return "";
         }
      }
   }

}
