/*
 * Groups the request and reply shapes of consignment tracking as nested types of classTracking,
 * which itself holds nothing. CutomerController receives a CNS_TrackDetailParam and reports
 * outcomes through AppResultStatus. It returns a TrackDetailDataResult that pairs that status with
 * an optional CNS_TrackDetail.
 */
using System.Collections.Generic;
using System.Web;

public class classTracking
{
    public classTracking()
    {
    }
    public class AppResultStatus
    {
        public string STATUS { get; set; }
        public string MESSAGE { get; set; }
        public string PROPERTY_NAME { get; set; }
        public string PROPERTY_VALUE { get; set; }
    }
    public class CNS_TrackDetailParam
    {
        /// <summary>
        /// Request is a public field, not a property, and both JavaScriptSerializer and Web API's
        /// JSON binding fill public fields.
        /// </summary>
        public CNS_Track Request;
    }
    public class CNS_Track
    {
        public string DivisionCode { get; set; }
        public string CNS_No { get; set; }
        public string GPS_Track_Flag { get; set; }
        public string POD_Image { get; set; }
        public string Full_Status_Flag { get; set; }
    }
    public class TrackDetailDataResult
    {
        /// <summary>
        /// The controller leaves objCNS_TrackDetail null when it answers with an error before any
        /// tracking detail exists, except on the invalid-consignment path.
        /// </summary>
        public AppResultStatus Response;
        public CNS_TrackDetail objCNS_TrackDetail;
    }
    public class CNS_TrackDetail
    {
        public string CNS_No { get; set; }
        public string From_Location { get; set; }
        public string To_Location { get; set; }
        public string Bkg_Branch { get; set; }
        public string Dly_Branch { get; set; }
        public string Tot_Pkt { get; set; }
        public string Cust_Care_No { get; set; }
        public string Cust_Care_location { get; set; }
        public string Cust_Care_Cntr { get; set; }
        public string Cust_Care_Email { get; set; }
        public string TollFreeNo1 { get; set; }
        public string TollFreeNo2 { get; set; }
        public string Booking_Date { get; set; }
        public string InTrasit_Date { get; set; }
        public string Arrival_date { get; set; }
        public string Delivery_Date { get; set; }
        public string LastGPS_TrackDate { get; set; }
        public string GPS_TRACK_DETAIL { get; set; }
        public string POD_Image { get; set; }
        /// <summary>
        /// The backing list starts empty, so Status stays a list after deserialization unless a
        /// caller assigns null.
        /// </summary>
        public List<CNS_TrackStatus> Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        List<CNS_TrackStatus> _Status = new List<CNS_TrackStatus>();

        public string Flag { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Holds one dated status line together with its location.
        /// </summary>
        public class CNS_TrackStatus
        {
            public string Status_Date { get; set; }
            public string Location { get; set; }
            public string Status { get; set; }
        }
    }

}
