/*
 * Starts the Web API application and schedules three daily jobs on CargoController, each at a time
 * of day read from appSettings.
 */
using CargoExchangeEway.Controllers;
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace CargoExchangeEway
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Static fields keep the timers referenced, because an unreferenced System.Threading.Timer
        /// can be collected and stop firing.
        /// </summary>
        private static Timer extendTimer, extendInstockTimer, mailTimer;

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // Mono reads Web.config's applicationSettings only inside a request: they are read here, before the daily jobs.
            _ = Properties.Settings.Default.CargoExchangeEway_com_evlatec_Mail_Mail_WebServices;
            // Each run builds a fresh controller and a fresh operation.
            extendTimer = Daily("ExtendEwayBillValidityTime", () => new CargoController().ExtendEwayBillValidity(new operation()));
            extendInstockTimer = Daily("ExtendEwayBillValidityInstockTime", () => new CargoController().ExtendEwayBillValidityInstock(new operation()));
            mailTimer = Daily("SendMailTPTFourAMTime", () => new CargoController().SendMailTPTFourAM(new operation()));
        }

        /// <summary>
        /// Runs job every day at the time of day (HH:mm) that the setting holds.
        /// </summary>
        private static Timer Daily(string setting, Action job)
        {
            // With a setting of 04:00 and the time now 10:30, due is -6:30, so the first run waits
            // 17:30 and then repeats every 24 hours. A missing or malformed setting throws from
            // TimeSpan.Parse during startup.
            TimeSpan due = TimeSpan.Parse(ConfigurationManager.AppSettings[setting]) - DateTime.Now.TimeOfDay;
            return new Timer(state => job(), null, due < TimeSpan.Zero ? due + TimeSpan.FromDays(1) : due, TimeSpan.FromDays(1));
        }
    }
}
