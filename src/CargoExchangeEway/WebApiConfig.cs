/*
 * Configures Web API with CORS for all callers, attribute routes plus the api/{controller}/{id}
 * route, and JSON as the only response format, indented with camel-cased names.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Web.Http.Cors;

namespace CargoExchangeEway
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {

            // The three wildcards allow any origin, any request header and any HTTP method once
            // EnableCors registers the policy below.
            var cors = new EnableCorsAttribute("*", "*", "*");

            var formatter = config.Formatters.JsonFormatter;
            // None writes no $id/$ref markers, so an object reached twice is serialized in full
            // each time.
            formatter.SerializerSettings.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.None;
            config.Formatters.Remove(config.Formatters.XmlFormatter);

            // Web API configuration and services            

            config.EnableCors(cors);
            // Web API routes
            config.MapHttpAttributeRoutes();


            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Formatters.JsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            // With this resolver, a property such as CargoId is sent as cargoId.
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            config.Formatters.Remove(config.Formatters.XmlFormatter);


        }
    }
}
