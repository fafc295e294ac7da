/*
 * Carries one customer shipment row plus its vehicle's latest tracking data, with no behaviour.
 */
using System.Web;

namespace CargoExchangeEway.Models
{
    public class CustomerCns
    {
        public string PanNumber { get; set; }
        public string Vendor { get; set; }
        public string BookingLocation { get; set; }
        public string ShipmentNumber { get; set; }
        public string BookingDate { get; set; }
        public string Destination { get; set; }
        public string Vehical { get; set; }
        /// <summary>
        /// Coordinates, like the dates, distances and odometer below, are strings, so callers must
        /// parse them before any arithmetic or comparison.
        /// </summary>
        public string VehicalLat { get; set; }
        public string VehicalLong { get; set; }
        public string TrackDate { get; set; }
        public string VehicalLocation { get; set; }
        public string Status { get; set; }
        public string VehicalDistance { get; set; }
        public string Odometer { get; set; }
        public string DailyTravelDistince { get; set; }
    }

}
