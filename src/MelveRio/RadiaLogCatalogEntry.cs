using System;

namespace MelveRio
{
    /// <summary>
    /// An object that stores a single Service Data Partition catalog entry.
    ///   Contains a service ID, PID, and Service Description (Name).
    /// </summary>
    public class RadiaLogCatalogEntry
    {
        private RadiaLogCatalog catalog;
        private RadiaLogCatalogList slaves;
        public readonly string SVCID;
        public readonly string PID;
        public readonly string Name;
        public readonly bool IsMasterService;

        /// <summary>
        /// Function to retrieve the slave services for the service currently identified.
        /// </summary>
        /// <returns>A RadiaLogCatalogList containing the slave services contained within the service identified.</returns>
        private RadiaLogCatalogList getSlaveServices()
        {
	        // Slaves are the entries whose PID equals this entry's SVCID, so a master's SVCID is
	        // the parent key of its slaves.
	        return catalog.RawList.getServicesByPID(SVCID);
        }
        public RadiaLogCatalogEntry(RadiaLogCatalog parentCatalog, string newSVCID, string newPID, string newName)
        {
            catalog = parentCatalog;

	        SVCID = newSVCID;
	        PID   = newPID;
	        Name  = newName;
	
	        // Only a PID of exactly twelve zeros marks a master; any other value leaves
	        // IsMasterService false.
	        if (PID.Equals("000000000000"))
			{
				IsMasterService = true;
			}
        }

        /// <summary>
        /// The slave service objects within this service
        /// </summary>
        public RadiaLogCatalogList SlaveServices
        {
            get
            {
	            // Looked up once, on first access, and the same list is returned afterwards.
	            if (slaves == null)
	            {
	                slaves = getSlaveServices();
	            }
		        return slaves;
            }
        }

    }
}
