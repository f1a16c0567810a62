using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MiVBCommon
{
    /// <summary>
    /// Stores one row per index source with the time that source was last indexed; IndexUpdateId is
    /// the only key.
    /// </summary>
    public class IndexUpdate
    {
        #region Properties

        /// <summary>
        /// Identifies the source updated for index process.
        /// </summary>
        [Key, Column(Order = 1)]
        public int IndexUpdateId { get; set; }


        /// <summary>
        /// Indicates the time of the last index update.
        /// </summary>
        [Column(Order = 2)]
        public DateTime LastIndexUpdate { get; set; }
        #endregion

        /// <summary>
        /// Entity Framework needs this parameterless constructor to create the entity when it loads
        /// rows.
        /// </summary>
        public IndexUpdate(){ }

        public IndexUpdate(int id, DateTime lastUpdate)
        {
            IndexUpdateId = id;
            LastIndexUpdate = lastUpdate;
        }
    }
}
