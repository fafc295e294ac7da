/*
 * Plain data shapes for e-way bill requests and replies: a nested error envelope, an extension
 * reply, a consolidation request, and Part-B update and extension request bodies. None carries
 * logic. The request classes from PartBUpd onward use public fields instead of properties, and the
 * two extension classes preset several fields.
 */
using System.Collections.Generic;
using System.Web;

namespace CargoExchangeEway.Models
{
    public class ErrorDescription
    {
        public string error { get; set; }

        public string error_description { get; set; }
    }

    /// <summary>
    /// Wraps an error code with an ErrorDescription, and ErrorObject wraps this in turn, so the
    /// text sits three levels deep: error.error_description.error_description.
    /// </summary>
    public class Error
    {
        public string error_cd { get; set; }

        public ErrorDescription error_description { get; set; }
    }

    public class ErrorObject
    {
        public Error error { get; set; }
    }

    #region Extended Ewaybill
    public class ExtendEway
    {
        public bool success { get; set; }

        public exbill data { get; set; }
    }

    public class exbill
    {
        public string vehicleUpdateDate { get; set; }

        public string validUpto { get; set; }
    }
    #endregion

    #region Consolidate E-way Bill
    public class TripSheetEwbBill
    {
        public string ewbNo { get; set; }
    }

    public class Consolidate
    {
        public string transDocDate { get; set; }
        public string gstNumber { get; set; }
        public string vehicleNo { get; set; }
        public int fromState { get; set; }
        /// <summary>
        /// Each entry holds only one bill number; no initializer creates the list, so it stays null
        /// until a caller assigns it.
        /// </summary>
        public List<TripSheetEwbBill> tripSheetEwbBills { get; set; }
        public string fromPlace { get; set; }
        public int transMode { get; set; }
        public string transDocNo { get; set; }
    }
    #endregion

    #region PART-B Update
    public class PartBUpd
    {
        public string vehicleType;
        public int transMode;
        public string vehicleNo;
        public string fromPlace;
        public int fromState;
        public string reasonRem;
        public string transDocNo;
        public string transDocDate;
        public int reasonCode;
    }
    #endregion

    #region extend Ewb
    public class ExtendEwayBill
    {
        public string vehicleNo;
        public string fromPlace;
        public int fromState;
        public int remainingDistance;
        /// <summary>
        /// These preset values go out unless a caller overwrites them; vehicle, place, state and
        /// remaining distance have no default and are left for the caller to set.
        /// </summary>
        public string transDocNo = string.Empty;
        public string transDocDate = string.Empty;
        public int transMode = 1;
        public int extnRsnCode = 4;
        public string extnRemarks = "Transhipment";
        public string consignmentStatus = "M";
        public string fromPincode = string.Empty;
    }

    public class ExtendEwayBillInstock
    {
        public string fromPlace;
        public int fromState;
        public int remainingDistance;
        public string addressLine1;
        public string addressLine2;
        public string addressLine3;
        public string transDocNo = string.Empty;
        public string transDocDate = string.Empty;
        public int transMode = 1;
        public int extnRsnCode = 4;
        public string extnRemarks = "Goods are lying at Branch";
        /// <summary>
        /// Differs from ExtendEwayBill in its remarks and consignmentStatus, adds transitType and
        /// three address lines, and has no vehicleNo.
        /// </summary>
        public string consignmentStatus = "T";
        public string fromPincode = string.Empty;
        public string transitType = "W";
    }
    #endregion
}
