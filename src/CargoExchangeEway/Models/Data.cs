using System.Collections.Generic;

namespace CargoExchangeEway.Models
{
    /// <summary>
    /// The e-way bill as the API's data object carries it; the dates are strings "dd/MM/yyyy hh:mm:ss tt".
    /// </summary>
    public class Data
    {
        public string ewbNo { get; set; }
        public string ewayBillDate { get; set; }
        public string userGstin { get; set; }
        public string supplyType { get; set; }
        public string subSupplyType { get; set; }
        public string docNo { get; set; }
        public string docDate { get; set; }
        public string fromGstin { get; set; }
        public string fromTrdName { get; set; }
        public string fromAddr1 { get; set; }
        public string fromAddr2 { get; set; }
        public string fromPlace { get; set; }
        public int? fromPincode { get; set; }
        public int? fromStateCode { get; set; }
        public string toGstin { get; set; }
        public string toTrdName { get; set; }
        public string toAddr1 { get; set; }
        public string toAddr2 { get; set; }
        public string toPlace { get; set; }
        public int? toPincode { get; set; }
        public int? toStateCode { get; set; }
        public double? totalValue { get; set; }
        public double? totInvValue { get; set; }
        public double? cgstValue { get; set; }
        public double? sgstValue { get; set; }
        public double? igstValue { get; set; }
        public string transporterId { get; set; }
        public string transporterName { get; set; }
        public string status { get; set; }
        public int? actualDist { get; set; }
        public string validUpto { get; set; }
        public string rejectStatus { get; set; }
        public List<itemList> itemList { get; set; }
        public List<VehiclListDetail> VehiclListDetails { get; set; }
    }
}
