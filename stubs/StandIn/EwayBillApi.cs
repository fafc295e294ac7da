// Stand-in for the outside e-way bill API. Its users, GSTINs and bills come from ewaybill-data.json, and it keeps
// what calls change while it runs. Routes:
//   POST /v2/auth/token {username, password} -> {status_cd:"1", authtoken}; every other route wants "Bearer <token>"
//   GET  /v2/eway-bill/gstin?gstin=                        the GSTIN's details
//   GET  /v2/eway-bill/{no}?forceSync=true&gstin=          the bill
//   PUT  /v2/eway-bill/{no}/update-transporter             {transporterId, transporterName}
//   PUT  /v2/eway-bill/{no}/extend-validity                new validity: one day for every 200 km remaining, to 11:59:59 PM
//   PUT  /v2/eway-bill/{no}/update-partb                   a new vehicle
//   POST /v2/eway-bill/consolidated                        a consolidated bill for the bills given
// A refusal is 4xx {"success":false,"error":{"message":...}}.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn;

class EwayBillApi(string dataFile)
{
    readonly JsonObject data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
    readonly HashSet<string> tokens = [];
    long lastConsolidated = 4810000000;

    class Refusal(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    public async Task Handle(HttpListenerContext context)
    {
        string method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath;
        JsonNode body = method == "GET" ? null : JsonNode.Parse(await Http.Body(context));
        try
        {
            JsonNode reply;
            lock (data)
            {
                reply = path == "/v2/auth/token" ? Login(body) : Route(context.Request, method, path, body);
            }
            await Http.Json(context, 200, reply);
        }
        catch (Refusal refusal)
        {
            await Http.Json(context, refusal.Status, new JsonObject
            {
                ["success"] = false,
                ["status_cd"] = "0",
                ["error"] = new JsonObject { ["message"] = refusal.Message },
            });
        }
    }

    JsonNode Login(JsonNode body)
    {
        bool known = data["users"].AsArray().Any(u => (string)u["username"] == (string)body?["username"] && (string)u["password"] == (string)body?["password"]);
        if (!known)
        {
            throw new Refusal(401, "Invalid username or password");
        }
        string token = Guid.NewGuid().ToString("N");
        tokens.Add(token);
        return new JsonObject { ["status_cd"] = "1", ["authtoken"] = token };
    }

    JsonNode Route(HttpListenerRequest request, string method, string path, JsonNode body)
    {
        string authorization = request.Headers["Authorization"] ?? "";
        if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization["Bearer ".Length..]))
        {
            throw new Refusal(401, "Invalid or missing auth token");
        }
        if (method == "GET" && path == "/v2/eway-bill/gstin")
        {
            return Success(Gstin(request.QueryString["gstin"]).DeepClone());
        }
        if (method == "POST" && path == "/v2/eway-bill/consolidated")
        {
            return Consolidate(body);
        }
        Match match = Regex.Match(path, @"^/v2/eway-bill/(\d+)(/[a-z-]+)?$");
        if (!match.Success)
        {
            throw new Refusal(404, "No such route: " + method + " " + path);
        }
        JsonObject bill = Bill(match.Groups[1].Value);
        switch (method + " " + match.Groups[2].Value)
        {
            case "GET ":
                Gstin(request.QueryString["gstin"]);
                return Success(bill.DeepClone());
            case "PUT /update-transporter":
                return UpdateTransporter(bill, body);
            case "PUT /extend-validity":
                return ExtendValidity(bill, body);
            case "PUT /update-partb":
                return UpdatePartB(bill, body);
            default:
                throw new Refusal(404, "No such route: " + method + " " + path);
        }
    }

    JsonNode UpdateTransporter(JsonObject bill, JsonNode body)
    {
        string transporterId = Required(body, "transporterId");
        JsonNode transporter = Gstin(transporterId);
        bill["transporterId"] = transporterId;
        bill["transporterName"] = string.IsNullOrWhiteSpace((string)body["transporterName"]) ? (string)transporter["tradeName"] : (string)body["transporterName"];
        return Success(new JsonObject
        {
            ["EwayBillNo"] = (string)bill["ewbNo"],
            ["transporterId"] = transporterId,
            ["transporterName"] = (string)bill["transporterName"],
            ["transUpdateDate"] = Format(DateTime.Now),
        });
    }

    JsonNode ExtendValidity(JsonObject bill, JsonNode body)
    {
        Active(bill);
        Required(body, "fromPlace");
        Positive(body, "fromState");
        int remainingDistance = Positive(body, "remainingDistance");
        if ((string)body["consignmentStatus"] == "T")
        {
            Required(body, "addressLine1");
        }
        else if ((int?)body["transMode"] == 1)
        {
            Required(body, "vehicleNo");
        }
        DateTime validUpto = DateTime.Today.AddDays((remainingDistance + 199) / 200).AddSeconds(-1);
        bill["validUpto"] = Format(validUpto);
        return Success(new JsonObject { ["vehicleUpdateDate"] = Format(DateTime.Now), ["validUpto"] = Format(validUpto) });
    }

    JsonNode UpdatePartB(JsonObject bill, JsonNode body)
    {
        Active(bill);
        string vehicleNo = Required(body, "vehicleNo");
        string fromPlace = Required(body, "fromPlace");
        int fromState = Positive(body, "fromState");
        Positive(body, "reasonCode");
        string now = Format(DateTime.Now);
        bill["VehiclListDetails"].AsArray().Insert(0, new JsonObject
        {
            ["updMode"] = "API",
            ["vehicleNo"] = vehicleNo,
            ["fromPlace"] = fromPlace,
            ["fromState"] = fromState,
            ["tripshtNo"] = 0,
            ["userGSTINTransin"] = (string)bill["transporterId"],
            ["enteredDate"] = now,
            ["transMode"] = ((int?)body["transMode"] ?? 1).ToString(),
            ["transDocNo"] = (string)body["transDocNo"] ?? "",
            ["transDocDate"] = (string)body["transDocDate"],
            ["groupNo"] = "0",
        });
        return Success(new JsonObject { ["vehicleUpdateDate"] = now, ["validUpto"] = (string)bill["validUpto"] });
    }

    JsonNode Consolidate(JsonNode body)
    {
        Required(body, "fromPlace");
        Positive(body, "fromState");
        Required(body, "vehicleNo");
        JsonArray bills = body["tripSheetEwbBills"]?.AsArray();
        if (bills == null || bills.Count == 0)
        {
            throw new Refusal(400, "tripSheetEwbBills: at least one e-way bill is required");
        }
        foreach (JsonNode entry in bills)
        {
            Active(Bill((string)entry["ewbNo"]));
        }
        return Success(new JsonObject { ["cEwbNo"] = (++lastConsolidated).ToString(), ["cEwbDate"] = Format(DateTime.Now) });
    }

    JsonNode Gstin(string gstin)
    {
        return data["gstins"][gstin ?? ""] ?? throw new Refusal(404, "Invalid GSTIN " + gstin);
    }

    JsonObject Bill(string ewbNo)
    {
        return data["bills"][ewbNo ?? ""]?.AsObject() ?? throw new Refusal(404, "Invalid E-way bill number " + ewbNo);
    }

    static void Active(JsonObject bill)
    {
        if ((string)bill["status"] != "ACT")
        {
            throw new Refusal(400, "E-way bill " + (string)bill["ewbNo"] + " is cancelled and cannot be updated");
        }
    }

    static string Required(JsonNode body, string field)
    {
        string value = body?[field]?.ToString();
        return string.IsNullOrWhiteSpace(value) ? throw new Refusal(400, field + " is required") : value;
    }

    static int Positive(JsonNode body, string field)
    {
        return int.TryParse(body?[field]?.ToString(), out int value) && value > 0 ? value : throw new Refusal(400, field + " must be a positive number");
    }

    static JsonObject Success(JsonNode data) => new() { ["success"] = true, ["data"] = data };

    static string Format(DateTime date) => date.ToString("dd/MM/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
}
