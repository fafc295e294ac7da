using CargoExchangeEway.Models;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;

namespace CargoExchangeEway.Common
{
    /// <summary>
    /// Calls to the e-way bill API at the EwayApiUrl setting; a token from GetToken goes in the Authorization header.
    /// </summary>
    public static class ApiCall
    {
        private static readonly HttpClient client = new HttpClient();

        public static string GetToken()
        {
            try
            {
                var login = new { username = ConfigurationManager.AppSettings["EwayApiUser"], password = ConfigurationManager.AppSettings["EwayApiPassword"] };
                HttpResponseMessage responseMessage = Send(HttpMethod.Post, "/v2/auth/token", login, string.Empty);
                Auth_Response auth = new JavaScriptSerializer().Deserialize<Auth_Response>(responseMessage.Content.ReadAsStringAsync().Result);
                return responseMessage.IsSuccessStatusCode && auth.status_cd == "1" ? auth.authtoken : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static HttpResponseMessage GetRequestCargoEx(string path, string token)
        {
            return Send(HttpMethod.Get, path, null, token);
        }

        public static HttpResponseMessage PutRequestCargoEx(string path, object body, string token)
        {
            return Send(HttpMethod.Put, path, body, token);
        }

        public static HttpResponseMessage PostRequestCargoEx(string path, object body, string token)
        {
            return Send(HttpMethod.Post, path, body, token);
        }

        private static HttpResponseMessage Send(HttpMethod method, string path, object body, string token)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, ConfigurationManager.AppSettings["EwayApiUrl"] + path);
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return client.SendAsync(request).Result;
        }
    }
}
