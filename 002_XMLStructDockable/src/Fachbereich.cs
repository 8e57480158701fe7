/*
 * Holds one Fachbereich from the configuration together with its rights, plus the per-group rights
 * that belong to it. Two Fachbereich objects count as equal when their names match, so lists and
 * hash sets of them ignore every other field. FBPermission keeps each group's rights as named
 * flags that read as false unless they have been set.
 */
using System;
using System.Collections.Generic;

namespace XMLStructDockable
{
    /// <summary>
    /// Ein Fachbereich der Konfiguration mit Standardverzeichnis und den für den angemeldeten
    /// Benutzer ermittelten Rechten. Gleichheit nach Name.
    /// </summary>
    public class Fachbereich : IEqualityComparer<Fachbereich>, ICloneable
    {
        private string name;

        public string StdDir { get; set; }
        public bool ExportTBIMS { get; set; }
        public bool regional { get; set; }
        public List<FBPermission> lPermissions { get; set; }
        /// <summary>
        /// These four flags are plain settable properties; nothing in this class derives them from
        /// lPermissions.
        /// </summary>
        public bool read { get; set; }
        public bool write { get; set; }
        public bool rename { get; set; }
        public bool delete { get; set; }

        public Fachbereich(string name)
        {
            this.name = name;
            StdDir = "";
            lPermissions = new List<FBPermission>();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Clone()
        {
            Fachbereich f = (Fachbereich)MemberwiseClone();
            // The copy gets its own list, so adding or removing entries on one object leaves the
            // other's list alone; the FBPermission objects inside are still shared.
            f.lPermissions = lPermissions == null ? null : new List<FBPermission>(lPermissions);
            return f;
        }

        public bool Equals(Fachbereich f1, Fachbereich f2)
        {
            // Two nulls compare equal, and a null never equals a non-null; without an == overload
            // this test is by reference.
            if (f1 == null || f2 == null)
                return f1 == f2;
            return f1.Name == f2.Name;
        }

        public int GetHashCode(Fachbereich f)
        {
            // A null name hashes like the empty string, so this call never throws because of the
            // name.
            return (f.Name ?? "").GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Fachbereich && Equals(this, (Fachbereich)obj);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }
    }

    /// <summary>
    /// Die Rechte einer Benutzergruppe an einem Fachbereich ("read", "write", "rename", "delete").
    /// Ein nicht gesetztes Recht gilt als verweigert.
    /// </summary>
    public class FBPermission
    {
        private string name;
        private Dictionary<string, bool> rights = new Dictionary<string, bool>();

        public FBPermission(string groupName)
        {
            name = groupName;
        }

        public string Name
        {
            get { return name; }
        }

        public bool this[string right]
        {
            get
            {
                bool value;
                // A right that was never set yields false. Keys use the default case-sensitive
                // comparison, so "Read" and "read" are separate rights.
                return rights.TryGetValue(right, out value) && value;
            }
            set { rights[right] = value; }
        }
    }
}
