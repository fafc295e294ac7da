/*
 * Exposes two customer endpoints under api/CustomerInterface. GetCNSDetails builds one Oracle
 * query from a PAN and an optional branch code, runs it through operation.DTSET, and maps each row
 * of the first table to a CustomerCns in a 200 response. GetConsignmentTracking checks three
 * request headers, rebuilds the JSON request with defaulted flags, and forwards it through
 * getResponse_Cust to the configured tracking service. It deserializes the reply and reports each
 * failure as an ERROR status inside a normal return value. Exceptions that escape GetCNSDetails
 * reach the ExceptionMail filter, which mails them and answers 400.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using CargoExchangeEway.Filters;
using CargoExchangeEway.Models;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Linq;
using System.Web.Http.Cors;

namespace CargoExchangeEway.Controllers
{
    /// <summary>
    /// Cross-origin calls are allowed from any origin, with any header and any method, and
    /// ExceptionMail wraps every action in this class.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [RoutePrefix("api/CustomerInterface")]
    [ExceptionMail]
    public class CutomerController : ApiController
    {
        /// <summary>
        /// Returns the latest GPS position and status of each consignment booked in the last 15
        /// days for the customer with this PAN, optionally narrowed to one customer branch code. A
        /// null PanNumber is rejected, while an empty one passes and finds no PAN match, because
        /// Oracle compares '' as NULL.
        /// </summary>
        [Route("GetCNSDetails")]
        [HttpGet]
        public HttpResponseMessage GetCNSDetails(string PanNumber, string BranchCode)
        {
            operation oper = new operation();

            // Only null is rejected here, and the body code 404 is carried inside an HTTP 400
            // response.
            if (PanNumber == null)
            {
                var validation = new Validation();
                var msg = new Message();
                msg.message = "Enter Valid Pan  Number";
                msg.code = 404;
                validation.status = false;
                validation.message = msg;
                return Request.CreateResponse(HttpStatusCode.BadRequest, validation );
            }

            try
            {
                // Doubling single quotes keeps each value inside its SQL string literal. The PAN
                // is trimmed but the branch code is not.
                string panNo = PanNumber.Trim().Replace("'", "''");
                // A null branch code becomes ''. Oracle reads '' as NULL, so nvl falls back to the
                // row's own branch code, and the filter then matches every row whose branch code
                // is not null.
                string branchCode = (BranchCode ?? "").Replace("'", "''");

                // The query unions two branches. The first branch finds GPS pings whose
                // registration equals the challan's lorry number, and the second reaches them
                // through the line-haul GPS device and its mobile number. In each branch, pings
                // from the challan date to arrival (or now) and up to the delivery date are ranked
                // per shipment, newest first, and only rank 1 is kept. dly_date takes a later IOA
                // date, else an unloading or MR arrival, else the ping time. Oracle's || skips
                // NULLs, so a||b is not null when either part is set.
                string strsql = "select pan_no,'EVDARIA' Vender,BKG_latitude,bkg_longitude,booking_location,Shipment_No,booking_date,destination,dly_latitude,\r\n" +
                    "                    dly_longitude,vehicle,latitude Veh_lat,longitude Veh_long,track_date,Vehicle_Location,status,\r\n" +
                    "                    ROUND(distanceNew(latitude,longitude,dly_latitude,dly_longitude)) Vehicle_distance,\r\n" +
                    "                           ROUND(distanceNew(BKG_latitude,bkg_longitude,latitude,longitude)) Odometer,      \r\n" +
                    "                           case when trunc(track_date)=TO_DATE(booking_date) then ROUND(distanceNew(BKG_latitude,bkg_longitude,latitude,longitude))\r\n" +
                    "                                else ROUND(ROUND(distanceNew(latitude,longitude,BKG_latitude,bkg_longitude))/ (TRUNC(track_date)-TO_DATE(booking_date)) \r\n" +
                    "                             ) end Daily_Travelled_Distance\r\n" +
                    "                           from\r\n" +
                    "                    (\r\n" +
                    "                    select pan_no,booking_location,Shipment_No,booking_date,destination,vehicle,latitude,longitude,track_date,Vehicle_Location,\r\n" +
                    "                           dly_latitude,dly_longitude,BKG_latitude,bkg_longitude,\r\n" +
                    "                           case when dly_date=track_date then 'On_The_Way' else 'Deliverd_on'||' '||dly_date end status,dly_date\r\n" +
                    "                    from\r\n" +
                    "                    (\r\n" +
                    "                    select aa.*,row_number() over(partition by Shipment_No order by track_date desc) rrnk from\r\n" +
                    "                    (\r\n" +
                    "                    select distinct CS.pan_no,br2.city booking_location,B.CNS_NO Shipment_No,TO_CHAR(B.CNS_DATE,'DD-MON-YYYY') booking_date,br.city destination,\r\n" +
                    "                           D.LORRY_REGIS_NO vehicle,e.LATITUDE latitude,e.LONGITUDE longitude,track_date,NVL(LOCATION,SOURCE_STN) Vehicle_Location,\r\n" +
                    "                           D1.latitude dly_latitude,D1.Longitude dly_longitude,CS.FROM_LATITUDE BKG_latitude,CS.FROM_LONGITUDE bkg_longitude,\r\n" +
                    "                           case when IOA_DATE is not null and IO.IOA_DATE>IO.CNS_CNS_DATE then IO.IOA_DATE\r\n" +
                    "                                    when UN.ARRIVAL_DATE||IOA_DATE||MR.ARRIVAL_DATE is not null and IO.CNS_CNS_DATE>IO.IOA_DATE then NVL(UN.ARRIVAL_DATE,MR.ARRIVAL_DATE)\r\n" +
                    "                                   when IOA_DATE is null and UN.ARRIVAL_DATE||MR.ARRIVAL_DATE is not null then NVL(UN.ARRIVAL_DATE,MR.ARRIVAL_DATE)\r\n" +
                    "                    else track_date end dly_date\r\n" +
                    "                    from ct_cns b,ct_clndtl c,ct_cln d,CT_IOA IO,ct_mr mr,ct_unldtl un,ct_gps_edi E,CM_BRANCH_TLOG br,CM_BRANCH_TLOG br2,\r\n" +
                    "                         cm_branch_misc_tlog D1,CM_CUST CS\r\n" +
                    "                    where CS.pan_no is not null and B.CFM_FLAG IN ('F','L','S') AND CS.PAN_NO='" + panNo + "'\r\n" +
                    "                    AND B.CUSTOMER_BRANCH_BRANCH_CODE=nvl('" + branchCode + "',B.CUSTOMER_BRANCH_BRANCH_CODE)\r\n" +
                    "                    AND CNS_DATE BETWEEN TRUNC(SYSDATE)-15 AND TRUNC(SYSDATE)\r\n" +
                    "                    and B.CNS_NO=C.CNS_CNS_NO and B.BRANCH_BRANCH_CODE=C.CNS_BRANCH_BRANCH_CODE and B.CNS_DATE=C.CNS_CNS_DATE\r\n" +
                    "                    and D.CHALLAN_NO=C.CLN_CHALLAN_NO and D.BRANCH_BRANCH_CODE=C.CLN_BRANCH_BRANCH_CODE and D.CHALLAN_DATE=C.CLN_CHALLAN_DATE\r\n" +
                    "                    and B.CNS_NO=IO.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=IO.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=IO.CNS_CNS_DATE(+)\r\n" +
                    "                    and B.CNS_NO=MR.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=MR.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=MR.CNS_CNS_DATE(+)\r\n" +
                    "                    and B.CNS_NO=UN.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=UN.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=UN.CNS_CNS_DATE(+)\r\n" +
                    "                    and b.branch_branch_code_must=br.branch_code and b.branch_branch_code=br2.branch_code\r\n" +
                    "                    and b.branch_branch_code_must=D1.branch_code(+)\r\n" +
                    "                    and b.branch_branch_code=CS.BRANCH_branch_code and b.CUSTOMER_CUST_CODE=CS.CUST_CODE\r\n" +
                    "                    and D.LORRY_REGIS_NO=E.REGIS_NO(+) and trunc(track_date(+))>= D.CHALLAN_DATE\r\n" +
                    "                    AND E.REGIS_NO=D.LORRY_REGIS_NO and TO_DATE(E.TRACK_DATE) between D.CHALLAN_DATE and NVL(D.ARRIVAL_DATE,SYSDATE)\r\n" +
                    "                    AND B.BRANCH_BRANCH_CODE_MUST=UN.BRANCH_BRANCH_CODE(+ )\r\n" +
                    "                    ) aa where dly_date is not null\r\n" +
                    "                    and trunc(track_Date) <= trunc(dly_date)\r\n" +
                    "                    ) where rrnk=1\r\n" +
                    "                    UNION\r\n" +
                    "                   select pan_no,booking_location,Shipment_No,booking_date,destination,vehicle,latitude,longitude,track_date,Vehicle_Location,\r\n" +
                    "                           dly_latitude,dly_longitude,BKG_latitude,bkg_longitude,\r\n" +
                    "                          case when dly_date=track_date then 'On_The_Way' else 'Deliverd_on'||' '||dly_date end status,dly_date\r\n" +
                    "                    from\r\n" +
                    "                    (\r\n" +
                    "                    select aa.*,row_number() over(partition by Shipment_No order by track_date desc) rrnk from\r\n" +
                    "                    (\r\n" +
                    "                    select distinct CS.pan_no,br2.city booking_location,B.CNS_NO Shipment_No,TO_CHAR(B.CNS_DATE,'DD-MON-YYYY') booking_date,br.city destination,\r\n" +
                    "                           D.LORRY_REGIS_NO vehicle,E1.LATITUDE latitude,e1.LONGITUDE longitude,track_date,NVL(LOCATION,SOURCE_STN) Vehicle_Location,\r\n" +
                    "                           case when IOA_DATE is not null and IO.IOA_DATE>IO.CNS_CNS_DATE then IO.IOA_DATE\r\n" +
                    "                                when MR.ARRIVAL_DATE||IOA_DATE||UN.ARRIVAL_DATE is not null and IO.CNS_CNS_DATE>IO.IOA_DATE then NVL(UN.ARRIVAL_DATE,MR.ARRIVAL_DATE)\r\n" +
                    "                                else track_date end dly_date,D2.latitude dly_latitude,D2.Longitude dly_longitude,CS.FROM_LATITUDE BKG_latitude,CS.FROM_LONGITUDE bkg_longitude\r\n" +
                    "                    from ct_cns b,ct_clndtl c,ct_cln d,CT_LHC_GPS b1,CM_DEVICE_MASTER d1,ct_gps_edi e1,CT_IOA IO,ct_mr mr,ct_unldtl un,\r\n" +
                    "                         CM_BRANCH_TLOG br,CM_BRANCH_TLOG br2,cm_branch_misc_tlog D2,CM_CUST CS\r\n" +
                    "                    where CS.pan_no is not null and B.CFM_FLAG IN ('F','L','S')\r\n" +
                    "                    AND CNS_DATE BETWEEN TRUNC(SYSDATE)-15 AND TRUNC(SYSDATE)  AND CS.PAN_NO='" + panNo + "'\r\n" +
                    "                    AND B.CUSTOMER_BRANCH_BRANCH_CODE=nvl('" + branchCode + "',B.CUSTOMER_BRANCH_BRANCH_CODE)\r\n" +
                    "                    and B.CNS_NO=C.CNS_CNS_NO and B.BRANCH_BRANCH_CODE=C.CNS_BRANCH_BRANCH_CODE and B.CNS_DATE=C.CNS_CNS_DATE\r\n" +
                    "                    and D.CHALLAN_NO=C.CLN_CHALLAN_NO and D.BRANCH_BRANCH_CODE=C.CLN_BRANCH_BRANCH_CODE and D.CHALLAN_DATE=C.CLN_CHALLAN_DATE\r\n" +
                    "                    and B1.LHC_NO=D.LHC_LHC_NO and B1.BRANCH_CODE=D.LHC_BRANCH_BRANCH_CODE and B1.LHC_DATE=D.LHC_LHC_DATE\r\n" +
                    "                    and B1.GPS_NO=D1.DEVICE_ID and E1.REGIS_NO=D1.DEVICE_MOBILE_NO\r\n" +
                    "                    AND b.cns_date<=track_date\r\n" +
                    "                    and B.CNS_NO=IO.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=IO.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=IO.CNS_CNS_DATE(+)\r\n" +
                    "                    and B.CNS_NO=MR.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=MR.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=MR.CNS_CNS_DATE(+)\r\n" +
                    "                    and B.CNS_NO=UN.CNS_CNS_NO(+) and B.BRANCH_BRANCH_CODE=UN.CNS_BRANCH_BRANCH_CODE(+) and B.CNS_DATE=UN.CNS_CNS_DATE(+)\r\n" +
                    "                    and b.branch_branch_code_must=br.branch_code and b.branch_branch_code=br2.branch_code\r\n" +
                    "                    and b.branch_branch_code_must=D2.branch_code(+)\r\n" +
                    "                    and b.branch_branch_code=CS.BRANCH_branch_code and b.CUSTOMER_CUST_CODE=CS.CUST_CODE\r\n" +
                    "                    and trunc(track_date(+))>= D.CHALLAN_DATE\r\n" +
                    "                    and TO_DATE(E1.TRACK_DATE) between D.CHALLAN_DATE and NVL(D.ARRIVAL_DATE,SYSDATE)\r\n" +
                    "                    AND B.BRANCH_BRANCH_CODE_MUST=UN.BRANCH_BRANCH_CODE(+)\r\n" +
                    "                    ) aa where dly_date is not null\r\n" +
                    "                    and trunc(track_Date) <= trunc(dly_date)\r\n" +
                    "                    ) where rrnk=1\r\n" +
                    "                    order by status)";
                // Vehicle_distance runs from the vehicle to the delivery branch, and Odometer runs
                // from the booking point to the vehicle. Daily_Travelled_Distance divides that
                // distance by whole days since booking: 300 with a booking three days before the
                // ping gives 100, and a same-day ping returns the distance itself. STATUS is
                // On_The_Way when dly_date fell back to the ping time, otherwise Deliverd_on
                // followed by dly_date.
                DataSet ds = oper.DTSET(strsql);
                List<CustomerCns> lst = new List<CustomerCns>();
                // Oracle returns unquoted aliases in upper case, hence the upper-case column
                // names. Every value is sent as text, and a NULL cell becomes an empty string
                // through DBNull.ToString().
                foreach (DataRow item in ds.Tables[0].Rows)
                {
                    CustomerCns obd = new CustomerCns();
                    obd.PanNumber = item["PAN_NO"].ToString();
                    obd.Vendor = item["VENDER"].ToString();
                    obd.BookingLocation = item["BOOKING_LOCATION"].ToString();
                    obd.ShipmentNumber = item["SHIPMENT_NO"].ToString();
                    obd.BookingDate = item["BOOKING_DATE"].ToString();
                    obd.Destination = item["DESTINATION"].ToString();
                    obd.Vehical = item["VEHICLE"].ToString();
                    obd.VehicalLat = item["VEH_LAT"].ToString();
                    obd.VehicalLong = item["VEH_LONG"].ToString();
                    obd.TrackDate = item["TRACK_DATE"].ToString();
                    obd.VehicalLocation = item["VEHICLE_LOCATION"].ToString();
                    obd.Status = item["STATUS"].ToString();
                    obd.VehicalDistance = item["VEHICLE_DISTANCE"].ToString();
                    obd.Odometer = item["ODOMETER"].ToString();
                    obd.DailyTravelDistince = item["DAILY_TRAVELLED_DISTANCE"].ToString();
                    lst.Add(obd);
                }

                // No matching rows still gives a 200 response with an empty list.
                return Request.CreateResponse(HttpStatusCode.OK,  lst );
            }
            catch (Exception ex)
            {
                // Only the message survives. The new exception reaches the ExceptionMail filter,
                // which mails it and answers 400.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Proxies a consignment tracking request to the external tracking service and always
        /// returns a TrackDetailDataResult. Every failure, thrown or not, is reported as STATUS
        /// ERROR in the body rather than as an HTTP error status.
        /// </summary>
        [HttpPost]
        [Route("Get_ConsignmentTracking")]
        public classTracking.TrackDetailDataResult GetConsignmentTracking(classTracking.CNS_TrackDetailParam CNS_TrackDetailParam)
        {
            try
            {
                string strResult = "";

                classTracking.AppResultStatus objResultStatus = new classTracking.AppResultStatus();
                classTracking.TrackDetailDataResult objData = new classTracking.TrackDetailDataResult();
                classTracking.CNS_TrackDetail obj = new classTracking.CNS_TrackDetail();


                // Absent fields get defaults: DivisionCode and CNS_No are empty, GPS_Track_Flag
                // and POD_Image are N, and Full_Status_Flag is Y. Present fields are upper-cased
                // and trimmed. A body without Request throws here and ends in the catch block.
                string strDivisionCode = CNS_TrackDetailParam.Request.DivisionCode != null ? CNS_TrackDetailParam.Request.DivisionCode.ToString().ToUpper().Trim() : "";

                string strGPS_Track_Flag = CNS_TrackDetailParam.Request.GPS_Track_Flag != null ? CNS_TrackDetailParam.Request.GPS_Track_Flag.ToString().ToUpper().Trim() : "N";

                string strCNS_No = CNS_TrackDetailParam.Request.CNS_No != null ? CNS_TrackDetailParam.Request.CNS_No.ToString().ToUpper().Trim() : "";

                string strPOD_Image = CNS_TrackDetailParam.Request.POD_Image != null ? CNS_TrackDetailParam.Request.POD_Image.ToString().ToUpper().Trim() : "N";

                string strFull_Status_Flag = CNS_TrackDetailParam.Request.Full_Status_Flag != null ? CNS_TrackDetailParam.Request.Full_Status_Flag.ToString().ToUpper().Trim() : "Y";

                // Headers are checked in the order auth token, IP, PAN, and only the first value
                // of each is used. The first missing header ends the call with its own ERROR
                // status before any remote call.
                string authtoken = Request.Headers.Contains("App_AuthToken") ? Request.Headers.GetValues("App_AuthToken").First() : null;
                string header_IP = Request.Headers.Contains("App_IP_Address") ? Request.Headers.GetValues("App_IP_Address").First() : null;
                if (authtoken == null)
                {
                    objResultStatus.STATUS = "ERROR";
                    objResultStatus.MESSAGE = "Auth Token Missing !";
                    objResultStatus.PROPERTY_NAME = "Header Value";
                    objResultStatus.PROPERTY_VALUE = "Auth Token !";

                    objData.Response = objResultStatus;
                    return objData;
                }

                if (header_IP == null)
                {
                    objResultStatus.STATUS = "ERROR";
                    objResultStatus.MESSAGE = "IP Address Missing !";
                    objResultStatus.PROPERTY_NAME = "Header Value";
                    objResultStatus.PROPERTY_VALUE = "IP Address !";

                    objData.Response = objResultStatus;
                    return objData;
                }

                string header_PanNo = Request.Headers.Contains("PAN_NO") ? Request.Headers.GetValues("PAN_NO").First() : null;
                if (header_PanNo == null)
                {
                    objResultStatus.STATUS = "ERROR";
                    objResultStatus.MESSAGE = "PAN NO Missing !";
                    objResultStatus.PROPERTY_NAME = "Header Value";
                    objResultStatus.PROPERTY_VALUE = "PAN_NO !";

                    objData.Response = objResultStatus;
                    return objData;
                }

                // The forwarded body has the same Request shape as CNS_TrackDetailParam, carries
                // the normalised values and is built by string concatenation.
                string strParam = "{\"Request\": {\"DivisionCode\": \"" + strDivisionCode + "\", " +
                                        "\"CNS_No\": \"" + strCNS_No + "\", " +
                                        "\"GPS_Track_Flag\": \"" + strGPS_Track_Flag + "\"," +
                                        "\"POD_Image\": \"" + strPOD_Image + "\"," +
                                        "\"Full_Status_Flag\": \"" + strFull_Status_Flag + "\"}}";
                // getResponse_Cust returns the raw reply text, or N for any failure, including an
                // HTTP error status from the remote service.
                strResult = getResponse_Cust("Get_ConsignmentTracking", "POST", strParam, header_PanNo, header_IP, authtoken);

                if (objResultStatus.STATUS != null && objResultStatus.STATUS.ToString() != "SAVED")
                {
                    objData.Response = objResultStatus;
                    return objData;
                }

                // Any reply other than N is taken as a complete TrackDetailDataResult and returned
                // unchanged. A reply that does not fit that shape throws into the catch block.
                if (strResult.ToString() != "N")
                {
                    System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                    objData = js.Deserialize<classTracking.TrackDetailDataResult>(strResult.ToString());
                    return objData;
                }
                else
                {
                    // Every remote failure arrives as N and is reported here as an invalid
                    // consignment, with Flag N on the attached detail.
                    objResultStatus.MESSAGE = "Invalid Consignment Number !";
                    objResultStatus.STATUS = "ERROR";
                    objResultStatus.PROPERTY_NAME = "Consignment Tracking";
                    objResultStatus.PROPERTY_VALUE = strCNS_No.ToString();

                    obj.Flag = "N";
                    obj.Msg = "Invalid Consignment Number !";

                    objData.Response = objResultStatus;
                    objData.objCNS_TrackDetail = obj;

                    return objData;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an ERROR result that carries the exception message and an
                // empty PROPERTY_VALUE.
                classTracking.TrackDetailDataResult objData = new classTracking.TrackDetailDataResult();

                classTracking.AppResultStatus objResultStatus = new classTracking.AppResultStatus();
                objResultStatus.STATUS = "ERROR";
                objResultStatus.MESSAGE = ex.Message;
                objResultStatus.PROPERTY_NAME = "Consignment Tracking";
                objResultStatus.PROPERTY_VALUE = "";

                objData.Response = objResultStatus;

                return objData;
            }
        }



        /// <summary>
        /// Sends strParam to TrackingServiceUrl plus strAPIName with the caller's three headers and
        /// returns the whole response body as text. NonAction keeps Web API from routing this
        /// method as an endpoint. Every exception becomes N, including a null strParam, a bad URL,
        /// or a non-success status, which GetResponse raises as a WebException.
        /// </summary>
        [NonAction]
        public string getResponse_Cust(string strAPIName, string strMethodName, string strParam, string header_PanNo, string header_IP, string authtoken)
        {
            try
            {

                // The API name is appended directly, so the configured base URL must end with the
                // path separator.
                var url = System.Configuration.ConfigurationManager.AppSettings["TrackingServiceUrl"] + strAPIName;
                var request = WebRequest.Create(url);

                request.Headers.Add("App_AuthToken", authtoken);
                request.Headers.Add("App_Ip_Address", header_IP);
                request.Headers.Add("PAN_NO", header_PanNo);

                // The method is normalised, so " post " becomes POST.
                request.Method = strMethodName.ToString().ToUpper().Trim();
                request.ContentType = "application/json";

                // A blank body opens no request stream, since writing a body on a GET request
                // would throw.
                if (!string.IsNullOrEmpty(strParam.Trim()))
                {
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(strParam);
                    }
                }

                // Disposing the reader closes the response stream after the whole body has been
                // read.
                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "N";
            }

        }
    }



}
