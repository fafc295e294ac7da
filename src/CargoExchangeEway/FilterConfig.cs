/*
 * Adds HandleErrorAttribute to every MVC action, so unhandled exceptions render the Error view
 * when custom errors are on.
 */
using System.Web;
using System.Web.Mvc;

namespace CargoExchangeEway
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
