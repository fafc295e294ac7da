// Stand-in for the consignment tracking service: POST {base}/Get_ConsignmentTracking with the headers App_AuthToken,
// App_Ip_Address and PAN_NO and the body {"Request":{DivisionCode, CNS_No, GPS_Track_Flag, POD_Image,
// Full_Status_Flag}}. It answers the consignment of tracking-data.json as a TrackDetailDataResult: the whole status
// history when Full_Status_Flag is Y, else the latest status; the GPS detail and the POD image only when their flags
// are Y. An unknown token, or a consignment that it does not hold or that is of another PAN, is refused.
using System.Net;
using System.Text.Json.Nodes;

namespace StandIn;

class TrackingService(string dataFile)
{
    readonly JsonObject data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();

    public async Task Handle(HttpListenerContext context)
    {
        if (!context.Request.Url.AbsolutePath.EndsWith("/Get_ConsignmentTracking") || context.Request.HttpMethod != "POST")
        {
            await Refuse(context, 404, "No such operation");
            return;
        }
        string token = context.Request.Headers["App_AuthToken"], pan = context.Request.Headers["PAN_NO"];
        if (token == null || !data["authTokens"].AsArray().Any(t => (string)t == token) || context.Request.Headers["App_Ip_Address"] == null)
        {
            await Refuse(context, 401, "Invalid auth token or IP address");
            return;
        }
        JsonNode request = JsonNode.Parse(await Http.Body(context))?["Request"];
        string cnsNo = (string)request?["CNS_No"] ?? "";
        JsonObject consignment = data["consignments"][cnsNo]?.AsObject();
        if (consignment == null || (string)consignment["PAN_NO"] != pan)
        {
            await Refuse(context, 404, "Invalid Consignment Number !");
            return;
        }

        var detail = (JsonObject)consignment["detail"].DeepClone();
        detail["CNS_No"] = cnsNo;
        var statuses = detail["Status"].AsArray();
        if (Flag(request, "Full_Status_Flag") != "Y")
        {
            detail["Status"] = new JsonArray(statuses[^1].DeepClone());
        }
        if (Flag(request, "GPS_Track_Flag") != "Y")
        {
            detail["GPS_TRACK_DETAIL"] = null;
        }
        if (Flag(request, "POD_Image") != "Y")
        {
            detail["POD_Image"] = null;
        }
        detail["Flag"] = "Y";
        detail["Msg"] = "Success";
        await Http.Json(context, 200, new JsonObject
        {
            ["Response"] = new JsonObject { ["STATUS"] = "SUCCESS", ["MESSAGE"] = "Consignment found", ["PROPERTY_NAME"] = "CNS_No", ["PROPERTY_VALUE"] = cnsNo },
            ["objCNS_TrackDetail"] = detail,
        });
    }

    static string Flag(JsonNode request, string name) => ((string)request[name] ?? "N").Trim().ToUpperInvariant();

    static Task Refuse(HttpListenerContext context, int status, string message)
    {
        return Http.Json(context, status, new JsonObject
        {
            ["Response"] = new JsonObject { ["STATUS"] = "ERROR", ["MESSAGE"] = message },
        });
    }
}
