using System.Collections.Generic;

namespace MelveRio
{
    /// <summary>
    /// Holds log-file entries in the order they were added, plus a view of master services built
    /// from them.
    /// </summary>
    public class RadiaLogCatalog
    {
        /// <summary>
        /// Hierarchical ordered Service catalogue
        /// </summary>
        private RadiaLogCatalogList orderedEntries;

        /// <summary>
        /// Constructs Hierarchical ordered Service catalogue
        /// </summary>
        /// <returns>
        /// Ordering is not yet supported.
        /// </returns>
        private RadiaLogCatalogList getHierarchicalList()
        {
            // Master services keep the order of the raw list.
            var result = new RadiaLogCatalogList();

            foreach (var entry in catalogEntries)
            {
                if (entry.IsMasterService)
                {
                    result.Add(entry);
                }
            }
            return result;
        }

        // Enumerated services-catalogue as read from the Data.xml.
        // No specific order.
        // Readonly so ifit is not reassigned, but rather cleared.
        private readonly RadiaLogCatalogList catalogEntries = new RadiaLogCatalogList();

        /// <summary>
        /// Instantiate the log-file catalogue supporting class
        /// </summary>
        public RadiaLogCatalog()
        {
        }

        /// <summary>
        /// Access to the Raw (no specific order) log-file catalogue
        /// </summary>
        public RadiaLogCatalogList RawList
        {
            // Returns the live list, so changes made by callers affect the catalogue itself.
            get { return catalogEntries; }
        }

        /// <summary>
        /// Access to the ordered (by service hierarchy) log-file catalogue
        /// </summary>
        /// <seealso cref="getHierarchicalList" />
        public RadiaLogCatalogList HierarchicalList
        {
            get
            {
                // Built once, on first access. Entries added later through Add do not appear here.
                if (orderedEntries == null)
                {
                    orderedEntries = getHierarchicalList();
                }
                return orderedEntries;
            }
        }

        /// <summary>
        /// Add a log-file unto the enumerated catalogue.
        /// </summary>
        /// <param name="SVCID">
        /// As in Data.xml
        /// </param>
        /// <param name="PID">
        /// As in Data.xml
        /// </param>
        /// <param name="Name">
        /// Filename as read from the servers tray-icons startmenu.
        /// </param>
        public void Add(string SVCID, string PID, string Name)
        {
            // Each entry gets a reference to this catalogue.
            var l = new RadiaLogCatalogEntry(this, SVCID, PID, Name);
            catalogEntries.Add(l);
        }
    }

    public class RadiaLogCatalogList : List<RadiaLogCatalogEntry>
    {
        public RadiaLogCatalogList()
        {
        }

        /// <summary>
        /// Get a collection with for a serivice with indicated PID.
        /// </summary>
        /// <param name="svcId">
        /// As in Data.xml
        /// </param>
        /// <returns>
        /// Remembers order of dicovery.
        /// </returns>
        public RadiaLogCatalogList getServicesByPID(string svcId)
        {
            var result = new RadiaLogCatalogList();
            foreach (var entry in this)
            {
                // An exact, case-sensitive match on PID. It gives an empty list when nothing
                // matches.
                if (entry.PID.Equals(svcId))
                {
                    result.Add(entry);
                }
            }
            return result;
        }
    }
}
