/*
 * Exposes HTTP endpoints under api/CxInterface that call a remote e-way bill API through
 * Common.ApiCall (GSTIN lookup, transporter change, Part B update, validity extension,
 * consolidation) and keep the local e-way bill tables in step with the results. On-demand loads
 * take two HTTP hops: EwayBillOnDemand calls this controller's own EwayBillOnDemandATLOG route at
 * the CxInterfaceUrl setting, then passes the parsed bill to SaveDataEway. The batch extenders
 * loop over GSTINs and pending bills, extend each bill in its own transaction and stamp
 * CT_EXTEND_EWB_SYS. On an exception they log to CT_CX_EXCEPTION and call the ExtendFallBack
 * route, which repeats the pass and mails the bills still unextended.
 */
using CargoExchangeEway.com.evlatec.Mail;
using CargoExchangeEway.Common;
using CargoExchangeEway.Filters;
using CargoExchangeEway.Models;
using Npgsql;
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Script.Serialization;

namespace CargoExchangeEway.Controllers
{
    /// <summary>
    /// Allows cross-origin calls from any origin, with any header and any method. Every action
    /// inherits the api/CxInterface prefix, so self-calls built from the CxInterfaceUrl setting
    /// only reach these routes if that setting ends at this prefix, including the trailing
    /// separator.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [ExceptionMail]
    [RoutePrefix("api/CxInterface")]
    public class CargoController : ApiController
    {
        /// <summary>
        /// A single static client shared by all requests. It is used only for this controller's
        /// calls to its own routes, and every call on it blocks on .Result.
        /// </summary>
        private static readonly HttpClient _HttpClient = new HttpClient();

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal built
        /// by string concatenation: a'b becomes a''b. A null input comes back as null, and
        /// concatenating null into a query adds nothing between the quotes. Values that pass
        /// through this helper must not also be quoted again by the caller.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks up a GSTIN on the remote API. A null gstin gets 400 with a Validation body whose
        /// inner code is 404. An API failure gets 400 with the API's error message. A success
        /// returns the API body after it has been flattened into plain JSON text.
        /// </summary>
        [HttpGet]
        [Route("GetGSTINDetails")]

        public HttpResponseMessage getgstindetails(string gstin)
        {
            // Only null is rejected here. An empty or blank value gets past this check and is
            // trimmed, and the API then decides on it.
            if (gstin == null)
            {
                Validation valid = new Validation();
                Message h = new Message();
                h.message = "Enter Valid GSTIN Number";
                h.code = 404;
                valid.status = false;
                valid.message = h;
                return Request.CreateResponse(HttpStatusCode.BadRequest, valid);
            }
            else
            {
                try
                {
                    // GetToken is called on every request. The GSTIN is trimmed and goes into the
                    // query string as it stands.
                    HttpResponseMessage responseMessage = Common.ApiCall.GetRequestCargoEx("/v2/eway-bill/gstin?" + "gstin=" + gstin.Trim(), Common.ApiCall.GetToken());

                    if (responseMessage.IsSuccessStatusCode)
                    {

                        using (HttpContent content = responseMessage.Content)
                        {
                            Task<string> result = content.ReadAsStringAsync();
                            // The three replacements turn JSON that was nested as a quoted string
                            // back into an object. Example: {"data":"{\"a\":1}","x":2} loses its
                            // backslashes, then :"{ becomes :{ and }", becomes }, which gives
                            // {"data":{"a":1},"x":2}. The resulting string goes through content
                            // negotiation as a string value, unlike other actions here that wrap
                            // the same text in StringContent.
                            return Request.CreateResponse(HttpStatusCode.OK, result.Result.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},"));
                        }
                    }
                    else
                    {

                        // On a non-success status, the body is expected to match ResponseError. If
                        // it does not, error is null, the trim throws, and the outer catch rewraps
                        // the exception.
                        UserError uerror = new UserError();
                        using (HttpContent content = responseMessage.Content)
                        {
                            try
                            {

                                Task<string> result = content.ReadAsStringAsync();
                                // If error.message in the body is null, the trim throws, and the
                                // method then fails through the outer catch instead of returning
                                // 400.
                                ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);
                                UserMessage h = new UserMessage();
                                h.message = valid.error.message.Trim();
                               
                                h.code = 404;
                                uerror.status = false;
                                uerror.message = h;
                                return Request.CreateResponse(HttpStatusCode.BadRequest, uerror);
                            }
                            finally
                            {
                                if (content != null)
                                    content.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message text is carried into the new exception; the type and stack
                    // of the original exception are not kept.
                    throw new Exception(ex.Message);
                }
            }
        }
        /// <summary>
        /// Moves an e-way bill to a new transporter GSTIN on the remote API, then refreshes the
        /// local copy. It archives the bill's header and detail rows to history, deletes them, and
        /// calls EwayBillOnDemand to save the bill again. If anything after the remote update
        /// fails, the live rows are put back from the copies held in memory.
        /// </summary>
        [Route("UpdateEwayTransporter")]
        [HttpGet]
        public HttpResponseMessage UpdateTransporter(string UserGstin, string EwayBillNo)
        {
            #region variable Declaration
            operation op = new operation();
            string Query = string.Empty;
            DataSet _ds = new DataSet();
            #endregion
            try
            {
                Validation valid = new Validation();
                // A null, empty or whitespace transporter GSTIN gets a Validation body with inner
                // code 404. Request.CreateResponse without a status code sends it as 200 OK.
                if (string.IsNullOrWhiteSpace(UserGstin))
                {
                    Message h = new Message();
                    h.message = "Transporter GSTN Number Is Required";
                    h.code = 404;
                    valid.status = false;
                    valid.message = h;
                    return Request.CreateResponse(valid);
                }
                // Only an exactly empty bill number is caught by this check. Null and blank values
                // go on to the remote call.
                if (EwayBillNo == string.Empty)
                {
                    Message h = new Message();
                    h.message = "Eway BillNo Number Is Required";
                    h.code = 404;
                    valid.status = false;
                    valid.message = h;
                    return Request.CreateResponse(valid);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            try
            {
                // transporterName is sent empty, so only transporterId carries the new
                // transporter.
                UserDetails transporter = new UserDetails();
                transporter.transporterId = UserGstin;
                transporter.transporterName = string.Empty;
                // The remote transporter change is made before any local change. A local failure
                // after this point leaves the remote side already updated.
                HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwayBillNo + "/update-transporter", transporter, Common.ApiCall.GetToken());

                if (responseMessage.IsSuccessStatusCode)
                {
                    // The two selects run before the history copies and deletes, so the rows that
                    // are about to be removed are captured in memory for the restore in the catch
                    // block.
                    op.Trans_Begin();
                    // One parameter array serves both selects, because both filter on the same
                    // EWB_NO column.
                    NpgsqlParameter[] bill = { new NpgsqlParameter("ewbNo", EwayBillNo.Trim()) };
                    DataTable moved = op.ProcGetDataTable("select * from ct_ewb_edi where EWB_NO=@ewbNo", bill);
                    DataTable movedItems = op.ProcGetDataTable("select * from ct_ewb_edi_dtl where EWB_NO=@ewbNo", bill);
                    // The history copy must come before the delete. Reversing the order would copy
                    // nothing and lose the rows.
                    Query = "insert into ct_ewb_edi_his select * from ct_ewb_edi where EWB_NO='" + SqlSafe(EwayBillNo.Trim()) + "'";
                    op.sqinsert(Query);
                    Query = "insert into ct_ewb_edi_dtl_his select * from ct_ewb_edi_dtl where EWB_NO='" + SqlSafe(EwayBillNo.Trim()) + "'";
                    op.sqinsert(Query);
                    // The two deletes are run through sqinsert, the same call used for the
                    // inserts. The header rows and the detail rows are removed separately.
                    Query = "delete  from ct_ewb_edi where EWB_NO='" + SqlSafe(EwayBillNo.Trim()) + "'";
                    op.sqinsert(Query);
                    Query = "delete from  ct_ewb_edi_dtl where EWB_NO='" + SqlSafe(EwayBillNo.Trim()) + "'";
                    op.sqinsert(Query);
                    // The captured tables are added to _ds only after the commit. As a result, _ds
                    // has tables only when the deletes were committed, and that is the signal the
                    // catch block uses to decide whether rows need restoring.
                    op.Trans_Commit();
                    _ds.Tables.Add(moved);
                    _ds.Tables.Add(movedItems);
                    // reload the e-way bill through the on-demand endpoint so the record is saved again;
                    // if that fails, the catch below puts the moved rows back
                    string baseUrl = ConfigurationManager.AppSettings["CxInterfaceUrl"] + "EwayBillOnDemand?Ewayno=" + EwayBillNo + "&GstinNo=" + UserGstin;
                    // This blocks on a call to this controller's own EwayBillOnDemand route. That
                    // route saves the bill through SaveDataEway in a separate transaction, so its
                    // writes are not part of this method's transaction.
                    HttpResponseMessage _InfoResponseMessage = _HttpClient.GetAsync(baseUrl).Result;
                    if (!_InfoResponseMessage.IsSuccessStatusCode)
                    {
                        // The body of the failed reload becomes the exception message. The catch
                        // block then puts the moved rows back and rethrows that message.
                        throw new Exception(_InfoResponseMessage.Content.ReadAsStringAsync().Result);
                    }
                    // The client receives the body of the transporter PUT response, flattened the
                    // same way as in getgstindetails, not the body of the reload call.
                    using (HttpContent content = responseMessage.Content)
                    {
                        Task<string> result = content.ReadAsStringAsync();
                        return new HttpResponseMessage(System.Net.HttpStatusCode.OK)
                        {
                            Content = new StringContent(result.Result.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},"), Encoding.UTF8, "application/json")
                        };
                    }
                }
                else

                {
                    // A failed remote update changes no local rows. The parsed ResponseError is
                    // returned with 200 OK, so callers must read its success and error fields
                    // instead of the status code.
                    using (HttpContent content = responseMessage.Content)
                    {
                        try
                        {

                            Task<string> result = content.ReadAsStringAsync();
                            ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);

                            return Request.CreateResponse(HttpStatusCode.OK, valid);
                        }
                        finally
                        {
                            if (content != null)
                                content.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls back whatever transaction is open. When the failure came after the commit,
                // there is nothing pending to roll back.
                op.Trans_Rollback();
                // Example: the reload fails after the commit, so _ds holds the header table and
                // the detail table. Those rows go back into ct_ewb_edi and ct_ewb_edi_dtl in a new
                // transaction. If the failure came before the commit, _ds is empty and the
                // rollback alone undoes the deletes.
                if (_ds.Tables.Count > 0)
                {
                    op.Trans_Begin();
                    // DTINSERT is given a select on the target table together with the captured
                    // DataTable. Tables[0] is the header copy and Tables[1] is the detail copy,
                    // matching the order in which they were added.
                    op.DTINSERT("select * from ct_ewb_edi", _ds.Tables[0]);
                    op.DTINSERT("select * from ct_ewb_edi_dtl", _ds.Tables[1]);
                    op.Trans_Commit();
                }
                // Rethrows only the message. The same happens after a successful restore, so the
                // client still sees the request fail.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Extends the validity of one e-way bill on the remote API. On success it writes the new
        /// valid-until date to CORER.CT_EWB_EDI. The reply is always plain text with status 200: a
        /// success message, the API's error message, an exception message, or an empty string when
        /// no token came back.
        /// </summary>
        [HttpGet]
        [Route("ExtendEwayBillSingle")]
        public HttpResponseMessage ExtendEwayBillSingle(string EwbNo, string VehicleNo, string FromPlace, string FromState, string RemainingDistance, string FromPincode, string Mode, string DocNo, string ExtnRsnCode, string ExtnRemarks)
        {
            string Token = ""; string Msg = string.Empty;
            operation op = new operation();
            string Query = string.Empty, payLoad = string.Empty;
            string resp = string.Empty;
            string reply = "";
            string billNo = string.Empty;
            try
            {
                // An empty token skips the remote call but still reaches the commit, and the reply
                // is then an empty string.
                Token = Common.ApiCall.GetToken();
                // The transaction is opened before the token check and is committed on every path
                // that does not throw. A thrown exception leads to the rollback in the catch block
                // instead.
                op.Trans_Begin();
                if (Token != string.Empty)
                {
                    ExtendEwayBill ex = new ExtendEwayBill();

                    // The transport document number is sent only when Mode is not "1". A null
                    // DocNo with another mode throws on Trim and becomes the text reply.
                    if (Mode != "1")
                    {
                        ex.transDocNo = DocNo.Trim();
                    }
                    ex.vehicleNo = VehicleNo.ToString().Trim();
                    ex.fromPlace = FromPlace.ToString().Trim();
                    // Convert.ToInt32 throws a FormatException on non-numeric state, distance,
                    // mode or reason text. The catch block returns that exception's message as the
                    // reply.
                    ex.fromState = Convert.ToInt32(FromState.ToString().Trim());
                    ex.remainingDistance = Convert.ToInt32(RemainingDistance.ToString().Trim());
                    ex.fromPincode = FromPincode.ToString().Trim();
                    ex.transMode = Convert.ToInt32(Mode.Trim());
                    ex.extnRsnCode = Convert.ToInt32(ExtnRsnCode.Trim());
                    ex.extnRemarks = ExtnRemarks.Trim();

                    // The serialized and cleaned payLoad is not what gets sent: PutRequestCargoEx
                    // receives the ex object itself.
                    payLoad = new JavaScriptSerializer().Serialize(ex);
                    payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");
                    billNo = EwbNo.ToString().Trim();
                    HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwbNo.ToString().Trim() + "/extend-validity", ex, Token);

                    if (responseMessage.IsSuccessStatusCode)
                    {

                        using (HttpContent content = responseMessage.Content)
                        {
                          
                            Task<string> result = content.ReadAsStringAsync();
                            ExtendEway valid = new JavaScriptSerializer().Deserialize<ExtendEway>(result.Result);
                            resp = result.Result;
                            // validUpto is split on '/', and the first two parts are swapped. A
                            // day/month/year value therefore becomes month/day/year, and
                            // Convert.ToDateTime parses it with the server's current culture. The
                            // year part keeps everything after the second slash, including the
                            // time.
                            DateTime dt = Convert.ToDateTime(valid.data.validUpto.ToString().Split('/')[1] + "/" + valid.data.validUpto.ToString().Split('/')[0] +
                                "/" + valid.data.validUpto.ToString().Split('/')[2]);
                            string format = "";
                            // The code reads the third space-separated token of dt's default
                            // string form, which is the AM/PM marker under a culture that prints
                            // date, time and designator. It then picks the matching SQL format
                            // mask. Under a culture without that third token, the index throws and
                            // the catch block handles the failure.
                            if (dt.ToString().Split(' ')[2] == "PM")
                            {
                               
                                format = "MM/dd/yyyy hh:MI:ssPM";
                            }
                            else
                            {
                               
                                format = "MM/dd/yyyy hh:MI:ssAM";
                            }

                            // Only rows that already have EWB_GENERATED_BY and EWB_VALID_DATE set
                            // are updated. If no row matches, the update changes nothing, yet the
                            // reply still reports the extension.
                            Query = @"UPDATE CORER.CT_EWB_EDI SET UPD_BRANCH='SYS', UPD_USER='CX',UPD_DATE=sysdate, 
                                    EWB_VALID_DATE=to_date('" + dt.ToString() + "','" + format + @"') 
                                    WHERE EWB_NO='" + SqlSafe(EwbNo.ToString().Trim()) + @"' 
                                    AND EWB_GENERATED_BY IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                            op.sqinsert(Query);
                            // The reply echoes the API's validUpto text as received, not the
                            // reformatted dt.
                            Msg = " Eway Bill No " + billNo + " Extend " + valid.data.validUpto.ToString();
                        }
                    }
                    else
                    {
                        using (HttpContent content = responseMessage.Content)
                        {
                            try
                            {

                                Task<string> result = content.ReadAsStringAsync();
                                resp = result.Result;
                                // An error body that does not match ResponseError leaves error
                                // null, so the trim throws and the catch block returns the
                                // exception text.
                                ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);
                                //used for save exception message for extend

                                Msg = valid.error.message.Trim();
                            }
                            finally
                            {
                                if (content != null)
                                    content.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    // With no token, an error mail is sent and Msg stays empty.
                    Common.Base.ErrorMail("Error Found In Extend Validity", "api/CxInterface", "ExtendEwayBill", "", "Token Not Generated", "");
                }
                op.Trans_Commit();
                reply = Msg;
                Msg = string.Empty;
               
            }
            catch (Exception ex)
            {
                op.Trans_Rollback();
                Common.Base.ErrorMail("Error Found In Extend Validity  Of Eway No ", "api/CxInterface", "ExtendEwayBill", "", ex.Message, "");
                reply = ex.Message;
                
            }
            // A plain new HttpResponseMessage has status 200, so failures are told apart only by
            // the text.
            return new HttpResponseMessage()
            {
                Content = new StringContent(reply, Encoding.UTF8, "text/plain")
            };
        }

        /// <summary>
        /// Extends an e-way bill that is in stock, identified by address instead of vehicle. On
        /// success it archives the header to CT_EWB_EDI_HIS, writes the new date to CT_EWB_EDI and
        /// stamps the pending CT_EXTEND_EWB_SYS row. On an API error it stamps that row with the
        /// error message. The reply is plain text with status 200, as in ExtendEwayBillSingle.
        /// </summary>
        [Route("ExtendEwayBillStock")]
        [HttpGet]
        public HttpResponseMessage ExtendEwayBillStock(string EwbNo, string FromPlace, string FromState, string RemainingDistance, string FromPincode, string Address)
        {
            string Token = ""; string Msg = string.Empty;
            operation op = new operation();
            string Query = string.Empty, payLoad = string.Empty;
            string resp = string.Empty;
            string reply = "";
            string billNo = string.Empty;
            try
            {
                Token = Common.ApiCall.GetToken();
                op.Trans_Begin();
                if (Token != string.Empty)
                {
                    ExtendEwayBillInstock ex = new ExtendEwayBillInstock();

                   
                    ex.fromPlace = FromPlace.ToString().Trim();
                    ex.fromState = Convert.ToInt32(FromState.ToString().Trim());
                    ex.remainingDistance = Convert.ToInt32(RemainingDistance.ToString().Trim());
                    ex.fromPincode = FromPincode.ToString().Trim();
                 
                    // The one Address argument fills all three address lines.
                    ex.addressLine1 = Address.ToString().Trim();
                    ex.addressLine2 = Address.ToString().Trim();
                    ex.addressLine3 = Address.ToString().Trim();

                    payLoad = new JavaScriptSerializer().Serialize(ex);
                    payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");
                    billNo = EwbNo.ToString().Trim();
                    HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwbNo.ToString().Trim() + "/extend-validity", ex, Token);

                    if (responseMessage.IsSuccessStatusCode)
                    {

                        using (HttpContent content = responseMessage.Content)
                        {
                            Task<string> result = content.ReadAsStringAsync();
                            ExtendEway valid = new JavaScriptSerializer().Deserialize<ExtendEway>(result.Result);
                            resp = result.Result;
                            DateTime dt = Convert.ToDateTime(valid.data.validUpto.ToString().Split('/')[1] + "/" + valid.data.validUpto.ToString().Split('/')[0] +
                                "/" + valid.data.validUpto.ToString().Split('/')[2]);
                            string format = "";
                            if (dt.ToString().Split(' ')[2] == "PM")
                            {
                               
                                format = "MM/dd/yyyy hh:MI:ssPM";
                            }
                            else
                            {
                               
                                format = "MM/dd/yyyy hh:MI:ssAM";
                            }

                            // The history copy runs before the update, so CT_EWB_EDI_HIS keeps the
                            // previous EWB_VALID_DATE. It uses the same row filter as the update
                            // that follows.
                            Query = @"INSERT INTO CT_EWB_EDI_HIS(DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, 
                                    EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC)  
                                    SELECT DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, 
                                    REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC FROM CT_EWB_EDI 
                                    WHERE EWB_NO='" + SqlSafe(EwbNo.ToString().Trim()) + @"' AND EWB_GENERATED_BY 
                                    IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                            op.sqinsert(Query);

                            // Unlike ExtendEwayBillSingle, this update names CT_EWB_EDI without
                            // the CORER schema prefix.
                            Query = @"UPDATE CT_EWB_EDI SET UPD_BRANCH='SYS', UPD_USER='CX',UPD_DATE=sysdate, 
                                    EWB_VALID_DATE=to_date('" + dt.ToString() + "','" + format + @"') 
                                    WHERE EWB_NO='" + SqlSafe(EwbNo.ToString().Trim()) + @"' 
                                    AND EWB_GENERATED_BY IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                            op.sqinsert(Query);

                            // The UPD_DATE IS NULL filter stamps only rows not yet handled. A
                            // second extension of the same bill leaves an already stamped row
                            // unchanged.
                            Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate 
                                    WHERE EWB_NO='" + SqlSafe(EwbNo.ToString().Trim()) + @"' and  UPD_DATE IS NULL";
                            op.sqinsert(Query);
                            Msg= " Eway Bill No "+ billNo + " Extend " + valid.data.validUpto.ToString();
                        }
                    }
                    else
                    {
                        using (HttpContent content = responseMessage.Content)
                        {
                            try
                            {

                                Task<string> result = content.ReadAsStringAsync();
                                resp = result.Result;
                                ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);
                                //used for save exception message for extend

                                Msg = valid.error.message.Trim();
                                // The API's error text is stored in STATUS_MESSAGE. Rows with both
                                // UPD_DATE and STATUS_MESSAGE set are the ones SendMailTPT later
                                // reports.
                                Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate,STATUS_MESSAGE='" + SqlSafe(Msg) + @"' WHERE EWB_NO='" + SqlSafe(EwbNo.ToString().Trim()) + @"' and  UPD_DATE IS NULL";
                                op.sqedit(Query);
                            }
                            finally
                            {
                                if (content != null)
                                    content.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    Common.Base.ErrorMail("Error Found In Extend Validity", "api/CxInterface", "ExtendEwayBill", "", "Token Not Generated", "");
                }
                
               
                // The commit also covers the failure-path stamp, because the API error is handled
                // here instead of being thrown.
                op.Trans_Commit();
                reply = Msg;
                Msg = string.Empty;

            }
            catch (Exception ex)
            {
                op.Trans_Rollback();
                Common.Base.ErrorMail("Error Found In Extend Validity  Of Eway No ", "api/CxInterface", "ExtendEwayBill", "", ex.Message, "");             
                reply = ex.Message;
            }
            return new HttpResponseMessage()
            {
                Content = new StringContent(reply, Encoding.UTF8, "text/plain")
            };           
        }
        /// <summary>
        /// Fetches one e-way bill with forceSync=true and returns it as a CreateEwayBill. Any
        /// failure, whether a non-success status or an exception, returns a CreateEwayBill whose
        /// data.rejectStatus is "ERROR", still with status 200. OnDemandEwayBill calls this route
        /// over HTTP, so the marker reaches it inside a normal response.
        /// </summary>
        [HttpGet]
        [Route("EwayBillOnDemandATLOG")]
        public CreateEwayBill OnDemandEwayBillAtlog(string Ewayno, string GstinNo)
        {
            try
            {
                // The bill number is trimmed. GstinNo goes into the query string as given.
                HttpResponseMessage responseMessage = Common.ApiCall.GetRequestCargoEx("/v2/eway-bill/" + Ewayno.Trim() + "?forceSync=true&" + "gstin=" + GstinNo, Common.ApiCall.GetToken());

                if (responseMessage.IsSuccessStatusCode)
                {

                    using (HttpContent content = responseMessage.Content)
                    {
                        Task<string> result = content.ReadAsStringAsync();
                        CreateEwayBill valid = new JavaScriptSerializer().Deserialize<CreateEwayBill>(result.Result);

                        return valid;

                    }
                }
                else
                {

                    // The marker object carries no bill number and no dates. OnDemandEwayBill
                    // fills in the bill number, but the other fields stay as the model leaves
                    // them.
                    CreateEwayBill uerror = new CreateEwayBill();
                    uerror.data.rejectStatus = "ERROR";
                    return uerror;
                }
            }
            catch (Exception)
            {
                CreateEwayBill uerror = new CreateEwayBill();
                uerror.data.rejectStatus = "ERROR";
                return uerror;
            }
        }

        /// <summary>
        /// Loads one e-way bill into the local tables. It calls EwayBillOnDemandATLOG on this same
        /// service, then hands the parsed bill to SaveDataEway with type "CXC". Missing arguments
        /// get 400. A remote error status gets 400 with the error text. Any exception, including
        /// one from SaveDataEway, gets 500 with its message.
        /// </summary>
        [HttpGet]
        [Route("EwayBillOnDemand")]
        public HttpResponseMessage OnDemandEwayBill(string Ewayno, string GstinNo)
        {
            // Only null is checked, so empty strings pass. The GSTIN check below runs separately
            // and is reached only after this one passes.
            if (Ewayno == null)
            {
                Validation valid = new Validation();
                Message h = new Message();
                h.message = "Enter Eway Bill Number";
                h.code = 404;
                valid.status = false;
                valid.message = h;
                return Request.CreateResponse(HttpStatusCode.BadRequest, valid);
            }
            if (GstinNo == null)
            {
                Validation valid = new Validation();
                Message h = new Message();
                h.message = "Enter Valid GSTIN Number";
                h.code = 404;
                valid.status = false;
                valid.message = h;
                return Request.CreateResponse(HttpStatusCode.BadRequest, valid);
            }
            else
            {
                try
                {
                    // The values go unencoded into a URL for the ATLOG route. That route is
                    // reached through the shared client, and the call blocks.
                    string baseUrl = ConfigurationManager.AppSettings["CxInterfaceUrl"] + "EwayBillOnDemandATLOG?Ewayno=" + Ewayno + "&GstinNo=" + GstinNo;
                    
                    HttpResponseMessage responseMessage = _HttpClient.GetAsync(baseUrl).Result;
                    if (responseMessage.IsSuccessStatusCode)
                    {

                        using (HttpContent content = responseMessage.Content)
                        {
                            Task<string> result = content.ReadAsStringAsync();
                            CreateEwayBill valid = new JavaScriptSerializer().Deserialize<CreateEwayBill>(result.Result);
                            // The bill number from the request replaces the one in the response.
                            // The "ERROR" marker object from ATLOG therefore also gets a bill
                            // number before it is saved.
                            valid.data.ewbNo = Ewayno.Trim();

                            // SaveDataEway rethrows after rolling back its own transaction, so a
                            // save failure ends in the catch block below as a 500.
                            SaveDataEway(valid, "CXC");

                            UserError uerror = new UserError();
                            UserMessage h = new UserMessage();
                            h.message = "Success";
                            h.code = 200;
                            uerror.status = true;
                            uerror.message = h;
                            return Request.CreateResponse(HttpStatusCode.OK, uerror);

                        }
                    }
                    else
                    {
                        // A non-success status here comes from the self-call. ATLOG itself answers
                        // 200 even when the remote call fails.
                        UserError uerror = new UserError();
                        using (HttpContent content = responseMessage.Content)
                        {
                            try
                            {

                                Task<string> result = content.ReadAsStringAsync();
                                ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);
                                UserMessage h = new UserMessage();
                                h.message = valid.error.message.Trim();
                               

                                h.code = 404;
                                uerror.status = false;
                                uerror.message = h;
                                return Request.CreateResponse(HttpStatusCode.BadRequest, uerror);
                            }
                            finally
                            {
                                if (content != null)
                                    content.Dispose();
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // The inner code is 404 while the HTTP status is 500. This matches the other
                    // error bodies in this class, where the inner code is always 404.
                    UserError uerror = new UserError();
                    UserMessage h = new UserMessage();
                    h.message = ex.Message;
                    h.code = 404;
                    uerror.status = false;
                    uerror.message = h;
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, uerror);
                }
            }
        }

        #region save data in Tfos database (GetEway Data)
        /// <summary>
        /// Writes one fetched e-way bill into CORER.CT_EWB_EDI (header) and CORER.CT_EWB_EDI_DTL
        /// (items) in one transaction. For each bill, one header row counts as active: the row
        /// whose REJ_STATUS is not T-TRF or TRF. When the transporter GSTIN differs from that row's
        /// BRANCH_GSTIN, all rows of the bill are marked transferred and a new header is inserted
        /// for the new transporter. Detail rows are inserted once. Later calls only refresh their
        /// vehicle columns. Any failure rolls back, mails and rethrows.
        /// </summary>
        [NonAction]
        public void SaveDataEway(CreateEwayBill c, string Type)
        {
            string qr = string.Empty;
            operation oper = new operation();

            try
            {
                oper.Trans_Begin();
                // Each nullable field becomes an empty string, so the SQL built later gets ''
                // instead of the text null. Fields placed in quoted literals go through SqlSafe or
                // the character filter below.
                string Rej_Status = c.data.rejectStatus == null ? string.Empty : c.data.rejectStatus;
                string status = c.data.status == null ? string.Empty : c.data.status;
                string branchGstin = c.data.userGstin == null ? string.Empty : SqlSafe(c.data.userGstin);
                string docNo = c.data.docNo == null ? string.Empty : SqlSafe(c.data.docNo.ToString());
                string fromGSTIN = c.data.fromGstin == null ? string.Empty : SqlSafe(c.data.fromGstin.ToString());
                // In the pattern, )-, is read as a range from ')' to ','. The kept set is
                // therefore digits, letters, '(', ')', '*', '+', ',' and space, and hyphens,
                // slashes, dots and quotes are removed. Example: "A-1, B/2 (X)" becomes "A1, B2
                // (X)".
                string fromPlace = c.data.fromPlace == null ? string.Empty :
                    System.Text.RegularExpressions.Regex.Replace(c.data.fromPlace.ToString(), "[^0-9a-zA-Z()-, ]+", "");
                var fromPinCode = c.data.fromPincode == null ? string.Empty : Convert.ToString(c.data.fromPincode);
                var fromstateCode = c.data.fromStateCode == null ? string.Empty : Convert.ToString(c.data.fromStateCode);
                // The GSTINs of the receiving party and the transporter are upper-cased before
                // quoting. The later comparison with the stored BRANCH_GSTIN uses this
                // upper-cased, quote-doubled form.
                string toGstin = c.data.toGstin == null ? string.Empty : SqlSafe(c.data.toGstin.ToUpper());
                string toPlace = c.data.toPlace == null ? string.Empty :
                    System.Text.RegularExpressions.Regex.Replace(c.data.toPlace.ToString(), "[^0-9a-zA-Z()-, ]+", "");
                var toPinCode = c.data.toPincode == null ? string.Empty : Convert.ToString(c.data.toPincode);
                var toStateCode = c.data.toStateCode == null ? string.Empty : Convert.ToString(c.data.toStateCode);
                var totval = c.data.totalValue == null ? string.Empty : Convert.ToString(c.data.totalValue);
                var totinvval = c.data.totInvValue == null ? string.Empty : Convert.ToString(c.data.totInvValue);
                var cgst = c.data.cgstValue == null ? string.Empty : Convert.ToString(c.data.cgstValue);
                var sgst = c.data.sgstValue == null ? string.Empty : Convert.ToString(c.data.sgstValue);
                var igst = c.data.igstValue == null ? string.Empty : Convert.ToString(c.data.igstValue);
                string transGSTIN = c.data.transporterId == null ? string.Empty : SqlSafe(c.data.transporterId.ToUpper());
                var actualDist = c.data.actualDist == null ? string.Empty : Convert.ToString(c.data.actualDist);
                var vdate = c.data.validUpto == null ? string.Empty : c.data.validUpto.ToString();
                // REJ_STATUS is stored as the reject status and the status joined by a hyphen.
                // Example: "N" and "ACT" give "N-ACT", and two nulls give "-".
                string doc_con_no = SqlSafe(Rej_Status + "-" + status);



                // The two address parts are joined with a comma and then filtered. When both are
                // null, the stored address is a lone ",".
                string fromAddr1 = c.data.fromAddr1 == null ? string.Empty : c.data.fromAddr1.ToString();
                string fromaddr2 = c.data.fromAddr2 == null ? string.Empty : c.data.fromAddr2.ToString();
                string fromaddress = System.Text.RegularExpressions.Regex.Replace((fromAddr1 + "," + fromaddr2).ToString(), "[^0-9a-zA-Z()-, ]+", "");
                string toAddr1 = c.data.toAddr1 == null ? string.Empty : c.data.toAddr1.ToString();
                string toaddr2 = c.data.toAddr2 == null ? string.Empty : c.data.toAddr2.ToString();
                string toaddress = System.Text.RegularExpressions.Regex.Replace((toAddr1 + "," + toaddr2).ToString(), "[^0-9a-zA-Z()-, ]+", "");
                string fromTrdName = c.data.fromTrdName == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(c.data.fromTrdName.ToString(), "[^0-9a-zA-Z()-, ]+", "");
                string toTrdName = c.data.toTrdName == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(c.data.toTrdName.ToString(), "[^0-9a-zA-Z()-, ]+", "");

                string format = string.Empty;

                string DiviCode = string.Empty;
                string formatvdate = string.Empty;


                // The division comes from CORER.CM_GSTIN for the transporter GSTIN. When the GSTIN
                // has no row there, including when it is empty, DiviCode defaults to "1".
                qr = @"SELECT DIVISION_CODE FROM CORER.CM_GSTIN WHERE  GSTIN='" + transGSTIN + "'";

                DataSet division = oper.DTSET(qr);

                if (division.Tables[0].Rows.Count > 0)
                {

                    DiviCode = division.Tables[0].Rows[0]["DIVISION_CODE"].ToString();
                }
                else
                    DiviCode = "1";

                // The bill date gets the same day/month swap as validUpto in the extend actions.
                // Convert.ToDateTime then parses it with the current culture, and the PM/AM check
                // that follows picks the SQL mask used with dt in every insert.
                string date1 = c.data.ewayBillDate.ToString().Split('/')[1] + "/" + c.data.ewayBillDate.ToString().Split('/')[0]
                + "/" + c.data.ewayBillDate.ToString().Split('/')[2];

                // format1 is used for docDate and for each vehicle's enteredDate. The text AM and
                // PM is removed from those values first, so the 24-hour mask receives the bare
                // clock time.
                string format1 = "dd/mm/yyyy hh24:MI:ss";
                DateTime dt = Convert.ToDateTime(date1);

                if (dt.ToString().Split(' ')[2] == "PM")
                {
                    format = "MM/dd/yyyy hh:MI:ssPM";
                }
                else
                {
                    format = "MM/dd/yyyy hh:MI:ssAM";
                }
                string savedBranchGstin = "";

                // Looks for the active header. COALESCE makes a null REJ_STATUS count as 'N', so
                // rows that have never been transferred are included.
                qr = @"SELECT * FROM CORER.CT_EWB_EDI WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + @"' AND COALESCE(REJ_STATUS,'N') NOT IN('T-TRF','TRF')";
                DataSet savedBill = oper.DTSET(qr);

                // Only the first active row's BRANCH_GSTIN is used, so with several active rows
                // the first one returned decides the branch below.
                if (savedBill.Tables[0].Rows.Count > 0)
                {
                    savedBranchGstin = savedBill.Tables[0].Rows[0]["BRANCH_GSTIN"].ToString();

                    savedBill.Clear();


                    // An empty vdate means the fetched bill has no valid-until date. The updates
                    // and inserts in this branch then leave EWB_VALID_DATE untouched.
                    if (vdate == string.Empty)
                    {
                        // Same transporter as the stored row: only the status text is refreshed,
                        // and no new row is added.
                        if (transGSTIN == savedBranchGstin)
                        {
                            //extend only rec_stat update
                            qr = @"UPDATE CORER.CT_EWB_EDI SET REJ_STATUS='" + doc_con_no + "'  WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + @"' AND COALESCE(REJ_STATUS,'N') NOT IN('T-TRF','TRF')";
                            oper.sqedit(qr);
                        }
                        else if (transGSTIN != string.Empty)
                        {
                            //status update T_TRF for Source

                            qr = "UPDATE CORER.CT_EWB_EDI SET REJ_STATUS='T-TRF' ,ewb_extend_loc='TRF' WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + "'";
                            // This update has no REJ_STATUS filter, so every header of the bill,
                            // including rows already transferred, is set to T-TRF/TRF. The insert
                            // that follows then becomes the only active row.
                            oper.sqedit(qr);

                            // The new header takes the transporter GSTIN as BRANCH_GSTIN and the
                            // bill's userGstin as EWB_GENERATED_BY. The Type argument goes into
                            // ewb_extend_loc. AUD_DATE is the database's now() formatted and cast
                            // back to a timestamp.
                            qr = @"INSERT INTO CORER.CT_EWB_EDI (DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE,ewb_extend_loc,TOTAL_INV_VALUE, SGST_VALUE, CGST_VALUE, IGST_VALUE, BASE_VALUE) VALUES('" +
                                DiviCode + @"','" + transGSTIN + @"','" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + branchGstin + @"','" + docNo + @"'
                         ,cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + doc_con_no + @"',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + Type + @"',
                                '" + totinvval + @"','" + sgst + @"','" + cgst + @"','" + igst + @"','" + totval + @"')";
                            oper.sqinsert(qr);
                        }

                    }
                    else
                    {

                        // The valid-until date gets the same swap, parse and AM/PM mask as the
                        // bill date, kept separately in dt1 and formatvdate.
                        string date2 = c.data.validUpto.ToString().Split('/')[1] + "/" + c.data.validUpto.ToString().Split('/')[0]
                       + "/" + c.data.validUpto.ToString().Split('/')[2];

                        DateTime dt1 = Convert.ToDateTime(date2);

                        if (dt1.ToString().Split(' ')[2] == "PM")
                        {
                            formatvdate = "MM/dd/yyyy hh:MI:ssPM";
                        }
                        else
                        {
                            formatvdate = "MM/dd/yyyy hh:MI:ssAM";
                        }
                        // Same transporter: the status and the new valid date are written to the
                        // active row.
                        if (transGSTIN == savedBranchGstin)
                        {
                            //extend only rec_stat update
                            qr = @"UPDATE CORER.CT_EWB_EDI SET REJ_STATUS='" + doc_con_no + "',EWB_VALID_DATE=cast(to_char(to_date('" + dt1.ToString() + @"','" + formatvdate + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP)  WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + @"' AND COALESCE(REJ_STATUS,'N') NOT IN('T-TRF','TRF')";
                            oper.sqedit(qr);
                        }
                        else if (transGSTIN != string.Empty)
                        {
                            //status update T_TRF for Source
                            qr = "UPDATE CORER.CT_EWB_EDI SET REJ_STATUS='T-TRF',EWB_VALID_DATE=cast(to_char(to_date('" + dt1.ToString()
                                 + @"','" + formatvdate + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),ewb_extend_loc='TRF'  WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + "'";
                            // A transfer with a valid date also writes that date onto the retired
                            // rows before the new row is inserted.
                            oper.sqedit(qr);

                            qr = @"INSERT INTO CORER.CT_EWB_EDI (EWB_VALID_DATE,DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE,ewb_extend_loc,TOTAL_INV_VALUE, SGST_VALUE, CGST_VALUE, IGST_VALUE, BASE_VALUE) VALUES(cast(to_char(to_date('" + dt1.ToString() + @"','" + formatvdate + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" +
                              DiviCode + @"','" + transGSTIN + @"','" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + branchGstin + @"','" + docNo + @"'
                         ,cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + doc_con_no + @"',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + Type + @"',
                                '" + totinvval + @"','" + sgst + @"','" + cgst + @"','" + igst + @"','" + totval + @"')";
                            oper.sqinsert(qr);

                        }

                    }
                }
                else
                {
                    // No active header exists, which covers both a first fetch and a bill whose
                    // headers were all transferred. A header is inserted only when the transporter
                    // GSTIN is not empty.
                    savedBill.Clear();

                    if (vdate == string.Empty)
                    {

                        // An empty transporter GSTIN writes no header at all. The detail step
                        // below still runs.
                        if (transGSTIN != string.Empty)
                        {

                            qr = @"INSERT INTO CORER.CT_EWB_EDI (DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE,ewb_extend_loc,TOTAL_INV_VALUE, SGST_VALUE, CGST_VALUE, IGST_VALUE, BASE_VALUE) VALUES('" +
                              DiviCode + @"','" + transGSTIN + @"','" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + branchGstin + @"','" + docNo + @"'
                         ,cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + doc_con_no + @"',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + Type + @"',
                                '" + totinvval + @"','" + sgst + @"','" + cgst + @"','" + igst + @"','" + totval + @"')";
                            oper.sqinsert(qr);

                        }
                    }
                    else
                    {

                        string date2 = c.data.validUpto.ToString().Split('/')[1] + "/" + c.data.validUpto.ToString().Split('/')[0]
                       + "/" + c.data.validUpto.ToString().Split('/')[2];

                        DateTime dt1 = Convert.ToDateTime(date2);

                        if (dt1.ToString().Split(' ')[2] == "PM")
                        {
                            formatvdate = "MM/dd/yyyy hh:MI:ssPM";
                        }
                        else
                        {
                            formatvdate = "MM/dd/yyyy hh:MI:ssAM";
                        }

                        if (transGSTIN != string.Empty)
                        {
                            qr = @"INSERT INTO CORER.CT_EWB_EDI (EWB_VALID_DATE,DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE,ewb_extend_loc,TOTAL_INV_VALUE, SGST_VALUE, CGST_VALUE, IGST_VALUE, BASE_VALUE) VALUES(cast(to_char(to_date('" + dt1.ToString() + @"','" + formatvdate + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" +
                              DiviCode + @"','" + transGSTIN + @"','" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + branchGstin + @"','" + docNo + @"'
                         ,cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + doc_con_no + @"',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + Type + @"',
                                '" + totinvval + @"','" + sgst + @"','" + cgst + @"','" + igst + @"','" + totval + @"')";
                            oper.sqinsert(qr);
                        }
                    }
                }

                // The detail check is keyed only on EWB_NO. Any existing detail rows, whichever
                // transporter they came from, switch this call to update mode.
                qr = @"SELECT * FROM CORER.CT_EWB_EDI_DTL WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + @"'";
                DataSet chkdata = oper.DTSET(qr);

                if (chkdata.Tables[0].Rows.Count > 0)
                {

                    chkdata.Clear();
                    // Only the first entry of the vehicle list is used. Every existing detail row
                    // of the bill gets that vehicle number, entry date and update mode.
                    if (c.data.VehiclListDetails.Count > 0)
                    {
                        var vehiclno = c.data.VehiclListDetails[0].vehicleNo == null ? string.Empty : SqlSafe(c.data.VehiclListDetails[0].vehicleNo.ToString());
                        var vehicle_upd_Mode = c.data.VehiclListDetails[0].updMode == null ? string.Empty : SqlSafe(c.data.VehiclListDetails[0].updMode.ToString());
                        qr = @"UPDATE CORER.CT_EWB_EDI_DTL SET VEHICLE_NO='" + vehiclno + @"',VEHICLE_upd_date=cast(to_char(to_date('"
                              + c.data.VehiclListDetails[0].enteredDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                                  UPD_MODE='" + vehicle_upd_Mode + "' WHERE EWB_NO='" + SqlSafe(c.data.ewbNo) + "'";
                        oper.sqinsert(qr);
                    }
                }
                else
                {
                    // Bills with no item list take the else branch, which can insert a single
                    // vehicle-only row.
                    if (c.data.itemList != null)
                    {
                        chkdata.Clear();
                        // One detail row is inserted per item. The bill-level values such as
                        // parties, places, invoice and total value are repeated on each row.
                        foreach (itemList i in c.data.itemList)
                        {
                            var taxvalue = i.taxableAmount == null ? string.Empty : i.taxableAmount.ToString();
                            var igstrate = i.igstRate == null ? string.Empty : i.igstRate.ToString();
                            var sgstrate = i.sgstRate == null ? string.Empty : i.sgstRate.ToString();
                            var cgstrate = i.cgstRate == null ? string.Empty : i.cgstRate.ToString();
                            var cessrate = i.cessRate == null ? string.Empty : i.cessRate.ToString();
                            var prodname = i.productDesc == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(i.productDesc.ToString(), "[^0-9a-zA-Z()-, ]+", "");
                            var hsnCode = i.hsnCode == null ? string.Empty : i.hsnCode.ToString();
                            var quantity = i.quantity == null ? string.Empty : i.quantity.ToString();
                            // With vehicle details, FROM_PLACE comes from the first vehicle entry,
                            // upper-cased and filtered. Without them, the bill's own fromPlace is
                            // used.
                            if (c.data.VehiclListDetails.Count > 0)
                            {
                                var vehiclno = c.data.VehiclListDetails[0].vehicleNo == null ? string.Empty : SqlSafe(c.data.VehiclListDetails[0].vehicleNo.ToString());
                                var vehicle_upd_Mode = c.data.VehiclListDetails[0].updMode == null ? string.Empty : SqlSafe(c.data.VehiclListDetails[0].updMode.ToString());
                                var vehfromPlace = c.data.VehiclListDetails[0].fromPlace == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(c.data.VehiclListDetails[0].fromPlace.ToUpper().ToString(), "[^0-9a-zA-Z()-, ]+", "");


                                // INV_VALUE takes totval, the bill's totalValue. The item's
                                // taxable amount and rates go into TAX_VALUE, IGST, SGST, CGST and
                                // CESS.
                                qr = @"INSERT INTO CORER.CT_EWB_EDI_DTL (EWB_NO, EWB_DATE, CNOR_GSTIN, FROM_PLACE, FROM_STATE, FROM_PINCODE, 
                              CNEE_GSTIN, TO_PLACE, TO_STATE, TO_PINCODE, INV_NO, INV_DATE, INV_VALUE,
                              TRANS_GSTIN, ACT_DIST,AUD_DATE,ITEM_HSN_CODE,ITEM_QTY,VEHICLE_NO,VEHICLE_upd_date,UPD_MODE,
                              TAX_VALUE,IGST,SGST,CGST,CESS,PRODUCT_NAME,FROM_ADDRESS,FROM_CUST_NAME,TO_ADDRESS,TO_CUST_NAME)
                              VALUES('" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                              '" + fromGSTIN + @"','" + vehfromPlace
                              + @"','" + fromstateCode + @"','" + fromPinCode + @"',
                              '" + toGstin + @"','" + toPlace + @"',
                              '" + toStateCode + @"','" + toPinCode + @"','" + docNo + @"', 
                              cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                              '" + totval + @"','" + transGSTIN + @"','" + actualDist + "',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),\r\n                              '" + hsnCode + "','" + quantity + @"','" + vehiclno
                              + "',\r\n                              cast(to_char(to_date('" + c.data.VehiclListDetails[0].enteredDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + "'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),\r\n                              '" + vehicle_upd_Mode + @"','" + taxvalue + "',\r\n                              '" + igstrate + @"','" + sgstrate + @"','" + cgstrate + @"','" + cessrate + @"','" + prodname + "',\r\n                               '" + fromaddress + @"','" + fromTrdName + @"','" + toaddress + @"','" + toTrdName + @"' )";
                                oper.sqinsert(qr);
                            }
                            else
                            {
                                qr = @"INSERT INTO CORER.CT_EWB_EDI_DTL (EWB_NO, EWB_DATE, CNOR_GSTIN, FROM_PLACE, FROM_STATE, FROM_PINCODE, 
                                CNEE_GSTIN, TO_PLACE, TO_STATE, TO_PINCODE, INV_NO, INV_DATE, INV_VALUE, TRANS_GSTIN, ACT_DIST,AUD_DATE,
                                ITEM_HSN_CODE,ITEM_QTY,TAX_VALUE,IGST,SGST,CGST,CESS,PRODUCT_NAME,FROM_ADDRESS,FROM_CUST_NAME,TO_ADDRESS,TO_CUST_NAME) 
                               VALUES('" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + fromGSTIN + @"',
                                '" + fromPlace + "','" + fromstateCode + "','" + fromPinCode + "','" + toGstin + @"',
                                '" + toPlace + "','" + toStateCode + "','" + toPinCode + "','" + docNo + @"',
                                cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                                '" + totval + @"','" + transGSTIN + @"','" + actualDist + "',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),\r\n                                '" + hsnCode + @"','" + quantity + @"','" + taxvalue + @"','" + igstrate + @"','" + sgstrate + @"',
                                '" + cgstrate + @"','" + cessrate + @"','" + prodname + @"',
                               '" + fromaddress + @"','" + fromTrdName + @"','" + toaddress + @"','" + toTrdName + @"' )";
                                oper.sqinsert(qr);
                            }
                        }
                    }
                    else
                    {
                        // With no items, a row is written only when a vehicle entry exists. That
                        // row leaves FROM_PLACE and all item and tax columns unset.
                        if (c.data.VehiclListDetails != null && c.data.VehiclListDetails.Count > 0)
                        {
                            qr = @"INSERT INTO CORER.CT_EWB_EDI_DTL (EWB_NO, EWB_DATE, CNOR_GSTIN, FROM_STATE, FROM_PINCODE, 
                              CNEE_GSTIN, TO_PLACE, TO_STATE, TO_PINCODE, INV_NO, INV_DATE, INV_VALUE,
                              TRANS_GSTIN, ACT_DIST,AUD_DATE,VEHICLE_upd_date,
                              FROM_ADDRESS,FROM_CUST_NAME,TO_ADDRESS,TO_CUST_NAME)
                              VALUES('" + SqlSafe(c.data.ewbNo) + @"',cast(to_char(to_date('" + dt.ToString() + @"','" + format + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                              '" + fromGSTIN + @"','" + fromstateCode
                              + @"','" + fromPinCode + @"',
                              '" + toGstin + @"','" + toPlace + @"',
                              '" + toStateCode + @"','" + toPinCode + @"','" + docNo + @"', 
                              cast(to_char(to_date('" + c.data.docDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),
                              '" + totval + @"','" + transGSTIN + @"','" + actualDist + "',cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),\r\n                              cast(to_char(to_date('" + c.data.VehiclListDetails[0].enteredDate.ToString().Replace("AM", "").Replace("PM", "").Trim() + @"','" + format1 + @"'),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP),'" + fromaddress
                              + @"','" + fromTrdName + @"','" + toaddress + @"','" + toTrdName + @"' )";
                            oper.sqinsert(qr);
                        }

                    }
                }
                // The connection is closed only after the commit. The catch block closes it as
                // well, so the method leaves it closed on both paths.
                oper.Trans_Commit();
                oper.closecon();
            }
            catch (Exception ex)
            {
                // The rollback undoes both the header and the detail writes. The bare throw keeps
                // the original exception for OnDemandEwayBill, which turns it into a 500.
                oper.Trans_Rollback();
                oper.closecon();
                Common.Base.ErrorMail("Error Found In Save data from Web Hook  Of Eway No Obmevan ",
                 "api/CxInterface", "GetEwayDetails", c.data.ewbNo, ex.Message, Type);
                throw;
            }
        }
        #endregion
        #region auto extend validity
        /// <summary>
        /// Batch pass that extends pending e-way bills for every configured GSTIN, using the oper
        /// connection passed in. Each bill's remote call and its database writes run in a separate
        /// transaction. One exception stops the whole pass: bills handled before it stay committed,
        /// it is logged, and ExtendFallBack is triggered.
        /// </summary>
        [NonAction]
        public void ExtendEwayBillValidity(operation oper)
        {
            DataSet pendingBills = new DataSet();
            string Token = "";
            Int32 gstinCount = 0;
            string payLoad = string.Empty;
            string resp = string.Empty;
            string Query = string.Empty;
            string EwbNoBInd = string.Empty;
            try
            {

                // GetValidityGSTIN and GetEwayBill_PARTB_Data are given the caller's oper, so
                // their reads share the connection used for the per-bill transactions.
                DataSet _DsGstin = Common.Base.GetValidityGSTIN("1", "1",oper);

                foreach (DataRow gstinRow in _DsGstin.Tables[0].Rows)
                {
                    // The token is requested once, before the first GSTIN, and reused for all of
                    // them. If it comes back empty, every bill in the pass takes the no-token
                    // branch.
                    if (gstinCount == 0)
                    {
                        Token = Common.ApiCall.GetToken();
                    }
                    gstinCount++;
                    // Only the text before the first '>' of GSTIN_DESCP is used, trimmed. Example:
                    // "G1 > Branch" gives "G1", and a value without '>' is used whole.
                    pendingBills = Common.Base.GetEwayBill_PARTB_Data(gstinRow["GSTIN_DESCP"].ToString().Split('>')[0].Trim(),oper);

                    for (int i = 0; i < pendingBills.Tables[0].Rows.Count; i++)
                    {
                        // Each bill gets its own transaction, committed at the end of the loop
                        // body. A failure on a later bill does not undo earlier bills.
                        oper.Trans_Begin();
                        if (Token != string.Empty)
                        {
                            Models.ExtendEwayBill ex = new Models.ExtendEwayBill();
                            // No mode, document number or extension reason is set here. Each
                            // request carries only the vehicle, place, state, remaining distance
                            // and pincode from the pending row.
                            ex.vehicleNo = pendingBills.Tables[0].Rows[i]["LORRY_REGIS_NO"].ToString();
                            ex.fromPlace = pendingBills.Tables[0].Rows[i]["FROM_LOCATION"].ToString();
                            // Non-numeric FROM_STATE_CODE or KM makes Convert.ToInt32 throw, and
                            // that ends the whole pass through the catch block.
                            ex.fromState = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["FROM_STATE_CODE"].ToString());
                            ex.remainingDistance = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["KM"].ToString());
                            ex.fromPincode = pendingBills.Tables[0].Rows[i]["FROM_PINCODE"].ToString();


                            payLoad = new JavaScriptSerializer().Serialize(ex);
                            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");
                            // EwbNoBInd, payLoad, Query and resp keep the current bill's state, so
                            // the catch block can report which bill and which step failed.
                            EwbNoBInd = pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim();

                            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + "/extend-validity", ex, Token);

                            if (responseMessage.IsSuccessStatusCode)
                            {

                                using (HttpContent content = responseMessage.Content)
                                {
                                    Task<string> result = content.ReadAsStringAsync();
                                    Models.ExtendEway valid = new JavaScriptSerializer().Deserialize<Models.ExtendEway>(result.Result);
                                    resp = result.Result;
                                    DateTime dt = Convert.ToDateTime(valid.data.validUpto.ToString().Split('/')[1] + "/" + valid.data.validUpto.ToString().Split('/')[0] +
                                        "/" + valid.data.validUpto.ToString().Split('/')[2]);
                                    string format = "";
                                    if (dt.ToString().Split(' ')[2] == "PM")
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssPM";
                                    }
                                    else
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssAM";
                                    }

                                    // Unlike the single extenders, this history copy and update do
                                    // not require EWB_VALID_DATE to be set. They need only
                                    // EWB_GENERATED_BY.
                                    Query = @"INSERT INTO CT_EWB_EDI_HIS(DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, 
                                    EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC)  
                                    SELECT DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, 
                                    REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC FROM CT_EWB_EDI 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' AND EWB_GENERATED_BY 
                                    IS NOT NULL ";
                                    oper.sqinsert(Query);

                                    // UPD_DATE is set from now() formatted and cast to a
                                    // timestamp. The other extenders in this class use sysdate.
                                    Query = @"UPDATE CT_EWB_EDI SET UPD_BRANCH='SYS', UPD_USER='CX',UPD_DATE=cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP), 
                                    EWB_VALID_DATE=to_date('" + dt.ToString() + "','" + format + @"') 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' 
                                    AND EWB_GENERATED_BY IS NOT NULL ";
                                    oper.sqinsert(Query);

                                    // Stamping UPD_DATE with no STATUS_MESSAGE marks the bill as
                                    // extended, and SendMailTPT's query leaves such rows out.
                                    Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=cast(to_char(now(),'dd-MON-yyyy hh:mi:ss') as TIMESTAMP) 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                    oper.sqinsert(Query);
                                }
                            }
                            else
                            {
                                using (HttpContent content = responseMessage.Content)
                                {
                                    try
                                    {

                                        Task<string> result = content.ReadAsStringAsync();
                                        resp = result.Result;
                                        Models.ResponseError valid = new JavaScriptSerializer().Deserialize<Models.ResponseError>(result.Result);
                                        string Msg = valid.error.message.Trim();
                                        // A refused extension is recorded and the loop moves on.
                                        // Only exceptions, not API errors, stop the pass.
                                        Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate,STATUS_MESSAGE='" + SqlSafe(Msg) + @"' WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                        oper.sqedit(Query);
                                    }
                                    finally
                                    {
                                        if (content != null)
                                            content.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Common.Base.ErrorMail("Error Found In Extend Validity", "api/CxInterface", "ExtendEwayBill", "", "Token Not Generated", "");

                        }
                        // The fields are cleared after each handled bill. If the next bill fails
                        // before it sets them, the error mail and the exception row do not show
                        // the previous bill's data.
                        EwbNoBInd = string.Empty;
                        Query = string.Empty;
                        resp = string.Empty;
                        // The commit also covers the no-token branch, where nothing was written.
                        oper.Trans_Commit();


                    }
                }
            }
            catch (Exception ex)
            {

                // The mail carries the bill number, the request payload, the last SQL text and the
                // raw API response at the time of the failure.
                Common.Base.ErrorMail("Error Found In Extend Validity  Of Eway No " + EwbNoBInd + " ",
                "api/CxInterface", "ExtendEwayBill", payLoad + "  Query "
                + Query, ex.Message, resp);
                // The failed bill's transaction is rolled back. The exception row is then written
                // in a fresh transaction, so it is kept.
                oper.Trans_Rollback();
                oper.Trans_Begin();
                // Only the first 500 characters of the raw response are stored. When the failure
                // came before any response, resp is empty and so is the stored text.
                Query = @"INSERT INTO CT_CX_EXCEPTION(EWB_NO,API_NAME, EXCEPTION_NAME, AUD_DATE)
                VALUES('" + EwbNoBInd + @"','EXTENDEWAYBILL',SUBSTR('" + SqlSafe(resp) + @"',0,500),SYSDATE)";
                oper.sqinsert(Query);
                oper.Trans_Commit();
                int maxRetryAttempts = 3;
                TimeSpan delayOnRetry = TimeSpan.FromSeconds(5);
                // Calls the ExtendFallBack route with up to 3 attempts, 5 seconds apart. That
                // route runs a full new pass over all GSTINs, not only the bill that failed.
                Common.Base.RetryOnException(maxRetryAttempts, delayOnRetry, ConfigurationManager.AppSettings["CxInterfaceUrl"] + "ExtendFallBack");

            }
        }
        #endregion
        #region auto extend validity[stock]
        /// <summary>
        /// In-stock variant of ExtendEwayBillValidity: the same GSTIN and bill loop, per-bill
        /// transactions, exception logging and fallback call. Each request sends the row's ADDRESS
        /// instead of a vehicle number.
        /// </summary>
        [NonAction]
        public void ExtendEwayBillValidityInstock(operation oper)
        {

            DataSet pendingBills = new DataSet();
            string Token = "";
            Int32 gstinCount = 0;
            string payLoad = string.Empty;
            string resp = string.Empty;
            string Query = string.Empty;
            string EwbNoBInd = string.Empty;
            try
            {
                DataSet _DsGstin = Common.Base.GetValidityGSTIN("1", "1", oper);

                foreach (DataRow gstinRow in _DsGstin.Tables[0].Rows)
                {
                    if (gstinCount == 0)
                    {
                        Token = Common.ApiCall.GetToken();
                    }
                    gstinCount++;
                    pendingBills = Common.Base.GetEwayBill_PARTB_Data(gstinRow["GSTIN_DESCP"].ToString().Split('>')[0].Trim(), oper);

                    for (int i = 0; i < pendingBills.Tables[0].Rows.Count; i++)
                    {
                        oper.Trans_Begin();
                        if (Token != string.Empty)
                        {
                            Models.ExtendEwayBillInstock ex = new Models.ExtendEwayBillInstock();

                            ex.fromPlace = pendingBills.Tables[0].Rows[i]["FROM_LOCATION"].ToString();
                            ex.fromState = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["FROM_STATE_CODE"].ToString());
                            ex.remainingDistance = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["KM"].ToString());
                            ex.fromPincode = pendingBills.Tables[0].Rows[i]["FROM_PINCODE"].ToString();
                            // The single ADDRESS column fills all three address lines.
                            ex.addressLine1 = pendingBills.Tables[0].Rows[i]["ADDRESS"].ToString();
                            ex.addressLine2 = pendingBills.Tables[0].Rows[i]["ADDRESS"].ToString();
                            ex.addressLine3 = pendingBills.Tables[0].Rows[i]["ADDRESS"].ToString();

                            payLoad = new JavaScriptSerializer().Serialize(ex);
                            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");
                            EwbNoBInd = pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim();

                            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + "/extend-validity", ex, Token);

                            if (responseMessage.IsSuccessStatusCode)
                            {

                                using (HttpContent content = responseMessage.Content)
                                {
                                    Task<string> result = content.ReadAsStringAsync();
                                    Models.ExtendEway valid = new JavaScriptSerializer().Deserialize<Models.ExtendEway>(result.Result);
                                    resp = result.Result;
                                    DateTime dt = Convert.ToDateTime(valid.data.validUpto.ToString().Split('/')[1] + "/" + valid.data.validUpto.ToString().Split('/')[0] +
                                        "/" + valid.data.validUpto.ToString().Split('/')[2]);
                                    string format = "";
                                    if (dt.ToString().Split(' ')[2] == "PM")
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssPM";
                                    }
                                    else
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssAM";
                                    }

                                    // This history copy requires EWB_VALID_DATE to be set, while
                                    // the update after it does not. A bill with no valid date is
                                    // therefore updated without a history row.
                                    Query = @"INSERT INTO CT_EWB_EDI_HIS(DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, 
                                    EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC)  
                                    SELECT DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, 
                                    REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC FROM CT_EWB_EDI 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' AND EWB_GENERATED_BY 
                                    IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                                    oper.sqinsert(Query);

                                    // UPD_DATE uses sysdate here, where ExtendEwayBillValidity
                                    // uses now().
                                    Query = @"UPDATE CT_EWB_EDI SET UPD_BRANCH='SYS', UPD_USER='CX',UPD_DATE=sysdate, 
                                    EWB_VALID_DATE=to_date('" + dt.ToString() + "','" + format + @"') 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' 
                                    AND EWB_GENERATED_BY IS NOT NULL";
                                    oper.sqinsert(Query);

                                    Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                    oper.sqinsert(Query);
                                }
                            }
                            else
                            {
                                using (HttpContent content = responseMessage.Content)
                                {
                                    try
                                    {

                                        Task<string> result = content.ReadAsStringAsync();
                                        resp = result.Result;
                                        Models.ResponseError valid = new JavaScriptSerializer().Deserialize<Models.ResponseError>(result.Result);
                                        string Msg = valid.error.message.Trim();
                                       
                                        Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate,STATUS_MESSAGE='" + SqlSafe(Msg) + @"' WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                        oper.sqedit(Query);
                                    }
                                    finally
                                    {
                                        if (content != null)
                                            content.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Common.Base.ErrorMail("Error Found In Extend Validity", "api/CxInterface", "ExtendEwayBill", "", "Token Not Generated", "");

                        }
                        EwbNoBInd = string.Empty;
                        Query = string.Empty;
                        resp = string.Empty;
                        oper.Trans_Commit();


                    }
                }
            }
            catch (Exception ex)
            {

                Common.Base.ErrorMail("Error Found In Extend Validity  Of Eway No " + EwbNoBInd + " ",
                "api/CxInterface", "ExtendEwayBill", payLoad + "  Query "
                + Query, ex.Message, resp);
                oper.Trans_Rollback();
                oper.Trans_Begin();
                Query = @"INSERT INTO CT_CX_EXCEPTION(EWB_NO,API_NAME, EXCEPTION_NAME, AUD_DATE)
                VALUES('" + EwbNoBInd + @"','EXTENDEWAYBILL',SUBSTR('" + SqlSafe(resp) + @"',0,500),SYSDATE)";
                oper.sqinsert(Query);
                oper.Trans_Commit();
                int maxRetryAttempts = 3;
                TimeSpan delayOnRetry = TimeSpan.FromSeconds(5);
                Common.Base.RetryOnException(maxRetryAttempts, delayOnRetry, ConfigurationManager.AppSettings["CxInterfaceUrl"] + "ExtendFallBack");

            }
        }
        #endregion

        #region retry execution for extend
        /// <summary>
        /// POST route that reruns the vehicle-based extension pass and then mails the bills still
        /// unextended today. The batch extenders call it after a failure. A failing run calls
        /// itself once more with retry=true. A failing run with retry=true does not call again, so
        /// the chain stops after one extra run. The reply is always the text "done" with status
        /// 200.
        /// </summary>
        [Route("ExtendFallBack")]
        [HttpPost]
        public HttpResponseMessage Extendfallback(bool retry = false)
        {
            // This run opens its own operation instead of reusing the caller's connection.
            operation oper = new operation();
            DataSet pendingBills = new DataSet();
            string Token = "";
            Int32 gstinCount = 0;
            string payLoad = string.Empty;
            string resp = string.Empty;
            string Query = string.Empty;
            string EwbNoBInd = string.Empty;
            try
            {

                DataSet _DsGstin = Common.Base.GetValidityGSTIN("1", "1", oper);

                foreach (DataRow gstinRow in _DsGstin.Tables[0].Rows)
                {
                    if (gstinCount == 0)
                    {
                        Token = Common.ApiCall.GetToken();
                    }
                    gstinCount++;
                    // The same GSTIN split as the batch passes: the text before the first '>'.
                    pendingBills = Common.Base.GetEwayBill_PARTB_Data(gstinRow["GSTIN_DESCP"].ToString().Split('>')[0].Trim(), oper);

                    for (int i = 0; i < pendingBills.Tables[0].Rows.Count; i++)
                    {
                        oper.Trans_Begin();
                        if (Token != string.Empty)
                        {
                            Models.ExtendEwayBill ex = new Models.ExtendEwayBill();
                            ex.vehicleNo = pendingBills.Tables[0].Rows[i]["LORRY_REGIS_NO"].ToString();
                            ex.fromPlace = pendingBills.Tables[0].Rows[i]["FROM_LOCATION"].ToString();
                            ex.fromState = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["FROM_STATE_CODE"].ToString());
                            ex.remainingDistance = Convert.ToInt32(pendingBills.Tables[0].Rows[i]["KM"].ToString());
                            ex.fromPincode = pendingBills.Tables[0].Rows[i]["FROM_PINCODE"].ToString();


                            payLoad = new JavaScriptSerializer().Serialize(ex);
                            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");
                            EwbNoBInd = pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim();

                            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + "/extend-validity", ex, Token);

                            if (responseMessage.IsSuccessStatusCode)
                            {

                                using (HttpContent content = responseMessage.Content)
                                {
                                    Task<string> result = content.ReadAsStringAsync();
                                    Models.ExtendEway valid = new JavaScriptSerializer().Deserialize<Models.ExtendEway>(result.Result);
                                    resp = result.Result;
                                    DateTime dt = Convert.ToDateTime(valid.data.validUpto.ToString().Split('/')[1] + "/" + valid.data.validUpto.ToString().Split('/')[0] +
                                        "/" + valid.data.validUpto.ToString().Split('/')[2]);
                                    string format = "";
                                    if (dt.ToString().Split(' ')[2] == "PM")
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssPM";
                                    }
                                    else
                                    {

                                        format = "MM/dd/yyyy hh:MI:ssAM";
                                    }

                                    // Unlike ExtendEwayBillValidity, the history copy and the
                                    // update here both require EWB_VALID_DATE to be set.
                                    Query = @"INSERT INTO CT_EWB_EDI_HIS(DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, 
                                    EWB_GENERATED_BY, INV_NO, INV_DATE, REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC)  
                                    SELECT DIV_CODE, BRANCH_GSTIN, EWB_NO, EWB_DATE, EWB_VALID_DATE, EWB_GENERATED_BY, INV_NO, INV_DATE, 
                                    REJ_STATUS, AUD_DATE, UPD_USER, UPD_DATE,UPD_BRANCH,EWB_EXTEND_LOC FROM CT_EWB_EDI 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' AND EWB_GENERATED_BY 
                                    IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                                    oper.sqinsert(Query);

                                    Query = @"UPDATE CT_EWB_EDI SET UPD_BRANCH='SYS', UPD_USER='CX',UPD_DATE=sysdate, 
                                    EWB_VALID_DATE=to_date('" + dt.ToString() + "','" + format + @"') 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' 
                                    AND EWB_GENERATED_BY IS NOT NULL AND EWB_VALID_DATE IS NOT NULL";
                                    oper.sqinsert(Query);

                                    Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate 
                                    WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                    oper.sqinsert(Query);
                                }
                            }
                            else
                            {
                                using (HttpContent content = responseMessage.Content)
                                {
                                    try
                                    {

                                        Task<string> result = content.ReadAsStringAsync();
                                        resp = result.Result;
                                        Models.ResponseError valid = new JavaScriptSerializer().Deserialize<Models.ResponseError>(result.Result);
                                        string Msg = valid.error.message.Trim();
                                        Query = @"UPDATE CT_EXTEND_EWB_SYS SET UPD_DATE=sysdate,STATUS_MESSAGE='" + SqlSafe(Msg) + @"' WHERE EWB_NO='" + pendingBills.Tables[0].Rows[i]["EWB_NO"].ToString().Trim() + @"' and  UPD_DATE IS NULL";
                                        oper.sqedit(Query);
                                    }
                                    finally
                                    {
                                        if (content != null)
                                            content.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Common.Base.ErrorMail("Error Found In Extend Validity", "api/CxInterface", "ExtendEwayBill", "", "Token Not Generated", "");

                        }
                        EwbNoBInd = string.Empty;
                        Query = string.Empty;
                        resp = string.Empty;
                        oper.Trans_Commit();


                    }
                }
                // The alert mail is sent only when the whole pass finishes without an exception. A
                // failing fallback run sends no mail.
                SendMailTPT(oper);

            }
            catch (Exception ex)
            {

                Common.Base.ErrorMail("Error Found In Extend Validity(FALL-BACK)  Of Eway No " + EwbNoBInd + " ",
                "api/CxInterface", "ExtendEwayBill", payLoad + "  Query "
                + Query, ex.Message, resp);
                oper.Trans_Rollback();
                oper.Trans_Begin();
                // API_NAME is recorded as ExtendEwayBill(FALLBACK), so these rows can be told
                // apart from those of the batch passes.
                Query = @"INSERT INTO CT_CX_EXCEPTION(EWB_NO,API_NAME, EXCEPTION_NAME, AUD_DATE)
                VALUES('" + EwbNoBInd + @"','ExtendEwayBill(FALLBACK)',SUBSTR('" + SqlSafe(resp) + @"',0,500),SYSDATE)";
                oper.sqinsert(Query);
                oper.Trans_Commit();
                // A single attempt with a 5-second delay, aimed at this same route with
                // retry=true. The retried run sees retry=true and makes no further call.
                int maxRetryAttempts = 1;
                TimeSpan delayOnRetry = TimeSpan.FromSeconds(5);
                if (!retry)
                {
                    Common.Base.RetryOnException(maxRetryAttempts, delayOnRetry, ConfigurationManager.AppSettings["CxInterfaceUrl"] + "ExtendFallBack?retry=true");
                }
            }

            // The caller gets "done" with status 200 whether the pass succeeded or failed.
            return new HttpResponseMessage()
            {
                Content = new StringContent("done", Encoding.UTF8, "text/plain")
            };

        }
        #endregion
        //mail function call
        [NonAction]
        public void SendMailTPT(operation oper)
        {
            //query for mail
            string Query = @"SELECT 
                DISTINCT STATUS, EWB_GSTIN, EWB_NO, EWB_DATE, BRANCH_CODE, FROM_LOCATION, FROM_STATE, FROM_STATE_CODE, 
                LORRY_REGIS_NO, TO_BRANCH, KM, EWB_VALID_DATE, TYP, DOOR_DLY, CNS_NO, STATUS_MESSAGE, FROM_PINCODE, ADDRESS
                FROM CT_EXTEND_EWB_SYS A WHERE TRUNC(EWB_VALID_DATE)=trunc(sysdate)
                AND UPD_DATE IS NOT NULL AND STATUS_MESSAGE IS NOT NULL
                AND EXISTS(SELECT 'X' FROM CT_EWB_EDI B WHERE A.EWB_NO=B.EWB_NO AND TRUNC(B.EWB_VALID_DATE)=trunc(sysdate))";
            // Selects CT_EXTEND_EWB_SYS rows due today that were stamped with an error message and
            // whose CT_EWB_EDI bill is still valid only until today, then mails them as an HTML
            // table to fixed recipients. The mail is sent even when no rows match, and then holds
            // only the header row.
            DataSet _dataset = oper.DTSET(Query);
            string subject = string.Empty;
            string content = string.Empty;
            subject = "Details Of EwayBill which is not extened today. ";




            // The header has 16 columns. The cells added per row below must keep the same order,
            // or the values move under the wrong headings.
            content = "<table style='FONT-SIZE: 12pt;font-family:Calibri;' class='TableBrdr' cellspacing='0' cellpadding='7'>\r\n" +
                            "                            <tr>\r\n" +
                            "                                <td>\r\n" +
                            "                                    &nbsp;</td>\r\n" +
                            "                            </tr>\r\n                            <tr>\r\n" +
                            "                                <td colspan='16'>\r\n" +
                            "                                    Dear Sir,</td>\r\n" +
                            "                            </tr>\r\n" +
                            "                        </table>\r\n" +
                            "                        <br />\r\n" +
                            "                       \r\n" +
                            "                        <table style='FONT-SIZE: 12pt;font-family:Calibri;' class='TableBrdr' cellspacing='0' cellpadding='7'>\r\n" +
                            "                            <tr>\r\n" +
                            "                                <td colspan='16'>\r\n" +
                            "                                   Please find the details of e-way bill those are not extended today.\r\n" +
                            "                                   Kindly log in in ERP and update it urgently .\r\n" +
                            "                                </td>\r\n" +
                            "                            </tr>\r\n" +
                            "                        </table>\r\n" +
                            "                        <br />\r\n" +
                            "                       <table border='1' style='Border:solid 1px #B6B5B4; background-color: #F1F2F3; FONT-SIZE: 10pt;font-family:Calibri;' cellSpacing='0' cellPadding='3' width='100%'>\r\n" +
                            "                            <tr>\r\n                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>TYPE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB GSTIN</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB NO</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB DATE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>BRANCH</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM LOCATION</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM STATE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM STATE CODE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>LORRY REGIS NO</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>TO BRN</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>REMAINING KM</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB VALID DATE</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>CNS NO</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>DOOR DLY</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM PINCODE</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>STATUS</b></td>\r\n" +
                            "                        </tr>";

            // Values are written into the cells as their text form, with no HTML encoding.
            for (var i = 0; i < _dataset.Tables[0].Rows.Count; i++)
            {
                content += "<tr> ";
                // The column headed TYPE shows STATUS, and the last column, headed STATUS, shows
                // STATUS_MESSAGE.
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["STATUS"].ToString() + @"</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_GSTIN"].ToString() + @"</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_DATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["BRANCH_CODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_LOCATION"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_STATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_STATE_CODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["LORRY_REGIS_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["TO_BRANCH"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["KM"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_VALID_DATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["CNS_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["DOOR_DLY"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_PINCODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["STATUS_MESSAGE"].ToString() + "</td>";
                content = content + "</tr>";
            }
            // The closing text and sign-off are added only after the table is closed.
            content = content + "</table>";
            content = content + "<br /><br />\r\n" +
               "                            <table cellspacing='0' cellpadding='5' >\r\n" +
               "                                <tr>\r\n" +
               "                                    <td style='font-size:14px;font-family:Verdana;color:#666699;color:red'><br/><br/>Please Extend it from TFOS as under<br/><br/>Core Transaction ->Ewaybill-> Extend Ewaybill Validity</td>\r\n" +
               "                                </tr>\r\n" +
               "                                <tr>\r\n" +
               "                                    <td style='font-size:14px;font-family:Verdana;color:#666699;'><br/>--<br/><br/>--<br/>Thanks & Regards<br/>do not reply this is a auto generated mail</td>\r\n" +
               "                                </tr>\r\n" +
               "                            </table>";
            // Recipients and subject are fixed here and shared with SendMailTPTFourAM. A change
            // must be made in both places.
            string drop = "ewaybill.support@logistics.example";
            string cc = "ops.lead1@logistics.example,ops.lead2@logistics.example";
            string to = "manager1@logistics.example,manager2@logistics.example";
            // The subject text is passed as the body argument, and the HTML table goes in the last
            // argument.
            string body = subject;
            string subjet = "Details Of E-WAY Bill Not Extended Today  Alert<donotreply@logistics.example>";

            Mail_WebServices mail = new Mail_WebServices();
            mail.MailSend(subjet, drop, cc, to, body, content);


            // Clearing empties the rows of the local DataSet after sending.
            _dataset.Clear();
        }

        /// <summary>
        /// Same mail as SendMailTPT, but for bills whose validity ended the previous day. Rows
        /// carrying the one STATUS_MESSAGE compared in the query are left out, and the rest are
        /// ordered by GSTIN and bill number. SELECT * must still return every column the cell loop
        /// reads.
        /// </summary>
        [NonAction]
        public void SendMailTPTFourAM(operation oper)
        {
          
            //query for mail
            string Query = @"SELECT * FROM CT_EXTEND_EWB_SYS WHERE TRUNC(EWB_VALID_DATE)=TRUNC(SYSDATE)-1
                      AND STATUS_MESSAGE<>'You Cannot Extend as EWB can be Extended only 8 hour before or after w.r.t Validity of EWB..!!'
                      order by EWB_GSTIN,EWB_NO";
            // Unlike SendMailTPT, this query does not check UPD_DATE or CT_EWB_EDI, so it also
            // lists rows that were never stamped, whose STATUS_MESSAGE is null.
            DataSet _dataset = oper.DTSET(Query);
            string subject = string.Empty;
            string content = string.Empty;
            subject = "Details Of EwayBill which is not extened today. ";




            content = "<table style='FONT-SIZE: 12pt;font-family:Calibri;' class='TableBrdr' cellspacing='0' cellpadding='7'>\r\n" +
                            "                            <tr>\r\n" +
                            "                                <td>\r\n" +
                            "                                    &nbsp;</td>\r\n" +
                            "                            </tr>\r\n                            <tr>\r\n" +
                            "                                <td colspan='16'>\r\n" +
                            "                                    Dear Sir,</td>\r\n" +
                            "                            </tr>\r\n" +
                            "                        </table>\r\n" +
                            "                        <br />\r\n" +
                            "                       \r\n" +
                            "                        <table style='FONT-SIZE: 12pt;font-family:Calibri;' class='TableBrdr' cellspacing='0' cellpadding='7'>\r\n" +
                            "                            <tr>\r\n" +
                            "                                <td colspan='16'>\r\n" +
                            "                                   Please find the details of e-way bill those are not extended today.\r\n" +
                            "                                   Kindly log in in ERP and update it urgently .\r\n" +
                            "                                </td>\r\n" +
                            "                            </tr>\r\n" +
                            "                        </table>\r\n" +
                            "                        <br />\r\n" +
                            "                       <table border='1' style='Border:solid 1px #B6B5B4; background-color: #F1F2F3; FONT-SIZE: 10pt;font-family:Calibri;' cellSpacing='0' cellPadding='3' width='100%'>\r\n" +
                            "                            <tr>\r\n                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>TYPE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB GSTIN</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB NO</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB DATE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>BRANCH</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM LOCATION</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM STATE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM STATE CODE</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>LORRY REGIS NO</b></td>\r\n" +
                            "                                <td style='background-color: SteelBlue'>\r\n" +
                            "                                    <b>TO BRN</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>REMAINING KM</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>EWB VALID DATE</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>CNS NO</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>DOOR DLY</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>FROM PINCODE</b></td>\r\n" +
                            "                                <td style=' background-color: SteelBlue'>\r\n" +
                            "                                    <b>STATUS</b></td>\r\n" +
                            "                        </tr>";

            // The cells are built the same way and in the same order as in SendMailTPT, so the 16
            // headings line up.
            for (var i = 0; i < _dataset.Tables[0].Rows.Count; i++)
            {
                content += "<tr> ";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["STATUS"].ToString() + @"</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_GSTIN"].ToString() + @"</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_DATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["BRANCH_CODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_LOCATION"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_STATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_STATE_CODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["LORRY_REGIS_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["TO_BRANCH"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["KM"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["EWB_VALID_DATE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["CNS_NO"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["DOOR_DLY"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["FROM_PINCODE"].ToString() + "</td>";
                content = content + "<td >" + _dataset.Tables[0].Rows[i]["STATUS_MESSAGE"].ToString() + "</td>";
                content = content + "</tr>";
            }
            content = content + "</table>";
            content = content + "<br /><br />\r\n" +
               "                            <table cellspacing='0' cellpadding='5' >\r\n" +
               "                                <tr>\r\n" +
               "                                    <td style='font-size:14px;font-family:Verdana;color:#666699;color:red'><br/><br/>Please Extend it from TFOS as under<br/><br/>Core Transaction ->Ewaybill-> Extend Ewaybill Validity</td>\r\n" +
               "                                </tr>\r\n" +
               "                                <tr>\r\n" +
               "                                    <td style='font-size:14px;font-family:Verdana;color:#666699;'><br/>--<br/><br/>--<br/>Thanks & Regards<br/>do not reply this is a auto generated mail</td>\r\n" +
               "                                </tr>\r\n" +
               "                            </table>";
            string drop = "ewaybill.support@logistics.example";
            string cc = "ops.lead1@logistics.example,ops.lead2@logistics.example";
            string to = "manager1@logistics.example,manager2@logistics.example";
            string body = subject;
            string subjet = "Details Of E-WAY Bill Not Extended Today  Alert<donotreply@logistics.example>";

            Mail_WebServices mail = new Mail_WebServices();
            mail.MailSend(subjet, drop, cc, to, body, content);


            _dataset.Clear();
        }
        #region update vheicle part B
        /// <summary>
        /// Updates the vehicle (Part B) of an e-way bill on the remote API without touching local
        /// tables. Success returns the parsed response with 200. A failure status not listed in
        /// Common.Base.GetStatusCode returns the parsed error with 417, and a listed status returns
        /// a generic "Server Error" with 417.
        /// </summary>
        [Route("EwayBillPartB")]
        [HttpGet]
        public HttpResponseMessage EwayBillPartB(string EwbNo, string VehicleNo, string FromPlace, string FromState, string cnsdate, string Reason)
        {
            string payLoad = string.Empty;
            string Token = Common.ApiCall.GetToken();
            string resp = string.Empty;
            PartBUpd ex = new PartBUpd();
            // Vehicle type "R", transport mode 1, the reason remark and an empty transport
            // document number are fixed. Only the vehicle, place, state, document date and reason
            // code come from the request.
            ex.vehicleType = "R";
            ex.transMode = 1;
            ex.vehicleNo = VehicleNo.Trim();
            ex.fromPlace = FromPlace;
            // Non-numeric FromState or Reason makes Convert.ToInt32 throw. This action has no
            // try/catch, so the exception leaves it unhandled by this method.
            ex.fromState = Convert.ToInt32(FromState);
            ex.reasonRem = "Due To Break Down";
            ex.transDocNo = "";
            ex.transDocDate = cnsdate;
            ex.reasonCode = Convert.ToInt32(Reason);
            payLoad = new JavaScriptSerializer().Serialize(ex);
            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");

            // The bill number is trimmed. The Part B object is passed to PutRequestCargoEx, not
            // the serialized payLoad string.
            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwbNo.Trim() + "/update-partb", ex, Token);

            if (responseMessage.IsSuccessStatusCode)
            {

                using (HttpContent content = responseMessage.Content)
                {
                    Task<string> result = content.ReadAsStringAsync();
                    // The success body is parsed as ExtendEway, the same model used for validity
                    // extension responses.
                    ExtendEway valid = new JavaScriptSerializer().Deserialize<ExtendEway>(result.Result);
                    resp = result.Result;
                    return Request.CreateResponse(HttpStatusCode.OK, valid);
                }
            }
            else
            {
                // Statuses on the GetStatusCode list are not parsed and get a fixed message
                // instead. Any other failure status has its body parsed as ResponseError.
                if (!Common.Base.GetStatusCode().Contains((int)responseMessage.StatusCode))
                {

                    using (HttpContent content = responseMessage.Content)
                    {

                        Task<string> result = content.ReadAsStringAsync();
                        resp = result.Result;
                        ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);

                        return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                    }

                }
                else
                {
                    // The generic reply relies on error already existing on a new ResponseError,
                    // because only error.message and success are set here.
                    ResponseError valid = new ResponseError();
                    valid.error.message = "Server Error";
                    valid.success = false;
                    return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                }
            }

        }
        #endregion update vheicle part B
        /// <summary>
        /// Extends one e-way bill on the remote API and returns the result, without writing to any
        /// table. It builds the same request as ExtendEwayBillSingle. Success returns the parsed
        /// ExtendEway with 200, and failures return 417 under the same status-list rule as
        /// EwayBillPartB.
        /// </summary>
        [HttpPost]
        [Route("EwayBillExtend")]
        public HttpResponseMessage EwayBillExtend(string EwbNo, string VehicleNo, string FromPlace, string FromState, string RemainingDistance, string FromPincode, string Mode, string DocNo, string ExtnRsnCode, string ExtnRemarks)
        {
            // The token is used even when empty. There is no token check here, unlike
            // ExtendEwayBillSingle.
            string Token = Common.ApiCall.GetToken();
            string payLoad = string.Empty;
            string resp = string.Empty;
            Models.ExtendEwayBill ex = new Models.ExtendEwayBill();

            // As in ExtendEwayBillSingle, the document number is sent only when Mode is not "1".
            if (Mode != "1")
            {
                ex.transDocNo = DocNo.Trim();
            }
            ex.vehicleNo = VehicleNo.ToString().Trim();
            ex.fromPlace = FromPlace.ToString().Trim();
            // Conversion failures throw out of the action, because it has no try/catch.
            ex.fromState = Convert.ToInt32(FromState.ToString().Trim());
            ex.remainingDistance = Convert.ToInt32(RemainingDistance.ToString().Trim());
            ex.fromPincode = FromPincode.ToString().Trim();
            ex.transMode = Convert.ToInt32(Mode.Trim());
            ex.extnRsnCode = Convert.ToInt32(ExtnRsnCode.Trim());
            ex.extnRemarks = ExtnRemarks.Trim();
            
            payLoad = new JavaScriptSerializer().Serialize(ex);
            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");

            // Only the remote bill is changed. Any local record of the new date has to come from
            // another call, such as the on-demand save.
            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwbNo.Trim() + "/extend-validity", ex, Token);

            if (responseMessage.IsSuccessStatusCode)
            {

                using (HttpContent content = responseMessage.Content)
                {
                    Task<string> result = content.ReadAsStringAsync();
                    Models.ExtendEway valid = new JavaScriptSerializer().Deserialize<Models.ExtendEway>(result.Result);
                    resp= result.Result;
                    return Request.CreateResponse(HttpStatusCode.OK, valid);
                }
            }
            else
            {
                // Same split as in EwayBillPartB: statuses on the GetStatusCode list get the fixed
                // "Server Error" reply, and other failures return the API's parsed error body.
                // Both replies use 417.
                if (!Common.Base.GetStatusCode().Contains((int)responseMessage.StatusCode))
                {

                    using (HttpContent content = responseMessage.Content)
                    {

                        Task<string> result = content.ReadAsStringAsync();
                        resp = result.Result;
                        ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);

                        return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                    }

                }
                else
                {
                    ResponseError valid = new ResponseError();
                    valid.error.message = "Server Error";
                    valid.success = false;
                    return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                }
            }
        }

        /// <summary>
        /// In-stock counterpart of EwayBillExtend: it extends by address, returns the parsed result
        /// or error, and writes nothing locally.
        /// </summary>
        [HttpPost]
        [Route("EwayBillExtendStock")]
        public HttpResponseMessage EwayBillExtendStock( string EwbNo,  string FromPlace, string FromState, string RemainingDistance, string FromPincode, string Address)
        {
            string Token = Common.ApiCall.GetToken();
            string payLoad = string.Empty;
            string resp = string.Empty;
            Models.ExtendEwayBillInstock ex = new Models.ExtendEwayBillInstock();

            // FromPlace, FromState, RemainingDistance, FromPincode and Address are all required,
            // because each is trimmed or converted without a null check.
            ex.fromPlace = FromPlace.ToString().Trim();
            ex.fromState = Convert.ToInt32(FromState.ToString().Trim());
            ex.remainingDistance = Convert.ToInt32(RemainingDistance.ToString().Trim());
            ex.fromPincode = FromPincode.ToString().Trim();           
            ex.addressLine1 = Address.ToString().Trim();
            ex.addressLine2 = Address.ToString().Trim();
            ex.addressLine3 = Address.ToString().Trim();

            payLoad = new JavaScriptSerializer().Serialize(ex);
            payLoad = payLoad.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},");

            // The same extend-validity endpoint as the vehicle-based call. Only the body model
            // differs.
            HttpResponseMessage responseMessage = Common.ApiCall.PutRequestCargoEx("/v2/eway-bill/" + EwbNo.Trim() + "/extend-validity", ex, Token);

            if (responseMessage.IsSuccessStatusCode)
            {

                using (HttpContent content = responseMessage.Content)
                {
                    Task<string> result = content.ReadAsStringAsync();
                    Models.ExtendEway valid = new JavaScriptSerializer().Deserialize<Models.ExtendEway>(result.Result);
                    resp = result.Result;
                    return Request.CreateResponse(HttpStatusCode.OK, valid);
                }
            }
            else
            {
                if (!Common.Base.GetStatusCode().Contains((int)responseMessage.StatusCode))
                {

                    using (HttpContent content = responseMessage.Content)
                    {

                        Task<string> result = content.ReadAsStringAsync();
                        resp = result.Result;
                        ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);

                        return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                    }

                }
                else
                {
                    ResponseError valid = new ResponseError();
                    valid.error.message = "Server Error";
                    valid.success = false;
                    return Request.CreateResponse(HttpStatusCode.ExpectationFailed, valid);
                }
            }
        }
        /// <summary>
        /// Checks the consolidation request and forwards it to the remote consolidated endpoint.
        /// Every validation failure, and every remote error, returns a ResponseError with 200 OK
        /// and success false. Callers must read success instead of the status code.
        /// </summary>
        [HttpPost]
        [Route("ConsolidateEway")]
        public HttpResponseMessage ConsolidateEway(Consolidate consi)
        {
            try
            {
                // Null and empty strings are both rejected for fromPlace, gstNumber and
                // transDocNo.
                if (consi.fromPlace == null || consi.fromPlace == string.Empty)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "From Place Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }
                // fromState is checked by its string form. It is rejected only when that form is
                // empty.
                if (consi.fromState.ToString() == string.Empty)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "From State Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }
                if (consi.gstNumber == null || consi.gstNumber == string.Empty)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "Gst  Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }
                if (consi.transDocNo == null || consi.transDocNo == string.Empty)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "Trans Doc  Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }
                // vehicleNo is rejected only when null, so an empty vehicle number is sent on.
                if (consi.vehicleNo == null)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "Vehicle No  Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }
                // A null list throws here. A missing body makes consi null, so the first check
                // throws instead. In both cases the catch block rethrows the message.
                if (consi.tripSheetEwbBills.Count == 0)
                {
                    ResponseError.Error n = new ResponseError.Error();
                    ResponseError m = new ResponseError();
                    n.message = "Atleast One EwayBill  Is Required";
                    m.success = false;
                    m.error = n;
                    return Request.CreateResponse(m);
                }

                // The whole request object is posted as received, including fields that were not
                // checked.
                HttpResponseMessage responseMessage = Common.ApiCall.PostRequestCargoEx("/v2/eway-bill/consolidated", consi, Common.ApiCall.GetToken());

                if (responseMessage.IsSuccessStatusCode)
                {
                    using (HttpContent content = responseMessage.Content)
                    {
                        Task<string> result = content.ReadAsStringAsync();
                        // The success body is flattened like the other responses and returned as
                        // raw application/json text.
                        return new HttpResponseMessage(System.Net.HttpStatusCode.OK)
                        {
                            Content = new StringContent(result.Result.Replace(@"\", "").Replace(":\"{", ":{").Replace("}\",", "},"), Encoding.UTF8, "application/json")
                        };
                    }
                }
                else

                {
                    using (HttpContent content = responseMessage.Content)
                    {
                        try
                        {

                            Task<string> result = content.ReadAsStringAsync();
                            ResponseError valid = new JavaScriptSerializer().Deserialize<ResponseError>(result.Result);
                            // A remote failure is passed back as its parsed ResponseError with 200
                            // OK.
                            return Request.CreateResponse(HttpStatusCode.OK, valid);
                        }
                        finally
                        {
                            if (content != null)
                                content.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in getgstindetails, only the message is carried into the new exception.
                throw new Exception(ex.Message);
            }
        }

    }
}
