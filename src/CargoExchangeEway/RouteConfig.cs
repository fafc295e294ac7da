/*
 * Registers MVC routing so that requests for .axd resources go to their handlers, and every other
 * URL maps to controller/action/id, defaulting to Home/Index with id optional.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace CargoExchangeEway
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
