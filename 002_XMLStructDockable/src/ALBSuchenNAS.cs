/*
 * Holds four small read-only pairs of a key and a display text, each set once in the constructor
 * and exposed through getters only. Each type offers two string forms that differ on purpose: the
 * explicit cast to string returns the name for GemarkungNAS and GemeindeNAS but the key for
 * EigentuemerartNAS (Art) and StrasseNAS (Nr), while ToString returns the text meant for display.
 * Every cast reads a member of its argument, so casting null throws NullReferenceException.
 */
namespace XMLStructDockable
{
    class GemarkungNAS
    {
        #region Schluessel
        private int iSchluessel;
        public int Schluessel
        {
            get { return iSchluessel; }
        }
        #endregion 

        #region Name
        private string sName;
        public string Name
        {
            get { return sName; }
        }
        #endregion  

        public GemarkungNAS(int Nr, string Name)
        {
            iSchluessel = Nr;
            sName = Name;
        }
        /// <summary>
        /// Returns only the name and drops the key, so two Gemarkungen with the same name give the
        /// same string.
        /// </summary>
        public static explicit operator string(GemarkungNAS g)
        {
            return g.Name;
        }
        public override string ToString()
        {
            // A Schluessel of 0 counts as no key: ("Nord", 0) shows "Nord", while ("Nord", 1234)
            // shows "Nord/ 1234".
            if (Schluessel == 0)
                return Name;
            else
                return Name + "/ " + Schluessel.ToString();
        }
    }

    class GemeindeNAS
    {
        #region Schluessel
        private int iNummer;
        public int Nummer
        {
            get { return iNummer; }
        }
        #endregion

        #region Name
        private string sName;
        public string Name
        {
            get { return sName; }
        }
        #endregion

        public GemeindeNAS(int Nr, string Name)
        {
            iNummer = Nr;
            sName = Name;
        }

        public static explicit operator string(GemeindeNAS g)
        {
            return g.Name;
        }
        
        public override string ToString()
        {
            return Name;
        }
    }

    class EigentuemerartNAS
    {
        #region Bezeichnung
        private string sBezeichnung;
        public string Bezeichnung
        {
            get { return sBezeichnung; }
        }
        #endregion

        #region Key
        private string sArt;
        public string Art
        {
            get{return sArt;}
        }
        #endregion

        public EigentuemerartNAS(string Art, string Bezeichnung)
        {
            sBezeichnung = Bezeichnung;
            sArt = Art;
        }

        /// <summary>
        /// Unlike the Gemarkung and Gemeinde casts, this yields the key Art, not the readable
        /// Bezeichnung.
        /// </summary>
        public static explicit operator string(EigentuemerartNAS g)
        {
            return g.Art;
        }
        
        /// <summary>
        /// For example, Art "A" with Bezeichnung "B" shows as "A/ B".
        /// </summary>
        public override string ToString()
        {
            return Art + "/ " + Bezeichnung;
        }
    }

    class StrasseNAS
    {
        #region Schluessel
        private string sNummer;
        public string Nr
        {
            get { return sNummer; }
        }
        #endregion

        #region Name
        private string sName;
        public string Name
        {
            get { return sName; }
        }
        #endregion

        public StrasseNAS(string Nr, string Name)
        {
            sNummer = Nr;
            sName = Name;
        }

        /// <summary>
        /// Yields the street number string, while ToString shows the street name.
        /// </summary>
        public static explicit operator string(StrasseNAS s)
        {
            return s.Nr;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
