namespace Solbetec.Data
{
    public abstract class DataProvider
    {
        public abstract DataNode search(string searchBase, DataProvider.SearchScope searchScope, DataNode dnRoot);

        /// <summary>
        /// The root node is created from data.
        /// </summary>
        public DataNode search(string searchBase, DataProvider.SearchScope searchScope)
        {
            return search(searchBase, searchScope, null);
        }

        public abstract void update(DataNode dn, bool recursive);

        /// <summary>
        /// returns the URL of this data provider
        /// </summary>
        public string getURL()
        {
            return "dummy://testhost.example/";
        }

        /// <summary>
        /// Only the names are defined here. How each scope is used depends on the search
        /// implementation.
        /// </summary>
        public enum SearchScope
        {
            Base = 1,
            OneLevel = 2,
            TwoLevel = 3,
            SubTree = 4,
        }

        // separator between the parts of a DN
        public string dnSeperator = "";
        // true when the highest part of a DN is on the right, as in LDAP
        public bool dnHighPartRight = true;
    }
}
