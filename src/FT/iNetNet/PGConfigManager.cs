using System.Configuration;

namespace FT.iNetNet
{
    public class PGConfigManager
    {
        public static string PG_UPIHDFC_MERCHANT_KEY
        {
            // Read from appSettings on every access; null when the key is absent.
            get { return ConfigurationManager.AppSettings["PG_UPIHDFC_MERCHANT_KEY"]; }
        }
    }
}
