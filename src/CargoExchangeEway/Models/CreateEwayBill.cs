/*
 * Data holders with no logic for an event-shaped eway bill payload, its item lines and its vehicle
 * update entries.
 */
using System;
using System.Net.Http;

namespace CargoExchangeEway.Models
{
    public class CreateEwayBill
    {
        /// <summary>
        /// The @ prefix allows the C# keyword event as a member name, and the member's name is
        /// still event, so serializers map it to an event field.
        /// </summary>
        public string @event { get; set; }
        public Data data { get; set; }
        public DateTime triggeredAt { get; set; }
    }

    public class itemList
    {
        public string itemNo { get; set; }
        public string productId { get; set; }
        public string productName { get; set; }
        public string productDesc { get; set; }
        public string hsnCode { get; set; }
        public string quantity { get; set; }
        public string qtyUnit { get; set; }
        public string cgstRate { get; set; }
        public string sgstRate { get; set; }
        public string igstRate { get; set; }
        public string cessRate { get; set; }

        public string taxableAmount { get; set; }

        public string _id { get; set; }
        public string cessValue { get; set; }
    }

    public class VehiclListDetail
    {
        public string updMode { get; set; }
        public string vehicleNo { get; set; }
        public string fromPlace { get; set; }
        /// <summary>
        /// fromState is nullable, so a missing or null state stays null, whereas tripshtNo reads 0
        /// when it is absent.
        /// </summary>
        public int? fromState { get; set; }
        public long tripshtNo { get; set; }
        public string userGSTINTransin { get; set; }
        public string enteredDate { get; set; }
        public string transMode { get; set; }
        public string transDocNo { get; set; }
        /// <summary>
        /// Typed as object, so it keeps whatever value the deserializer produces for this field.
        /// </summary>
        public object transDocDate { get; set; }
        public string groupNo { get; set; }

    }


}
