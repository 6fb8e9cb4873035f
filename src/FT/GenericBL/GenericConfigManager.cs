/*
 * Reads the payment-gateway connection string from appSettings on each access.
 */
using System.Configuration;

namespace FT.GenericBL
{
    public class GenericConfigManager
    {
        public static string PG_CONN_STRING
        {
            get { return ConfigurationManager.AppSettings["PG_CONN_STRING"]; }
        }
    }
}
