using System;

namespace Provisioning_Utils
{
    public class ProvisioningConstants
    {
        public static String ACCOUNTS_SERVER = "ACCOUNTS_SERVER";
        public static String API_SERVER = "API_SERVER";

        public static String HTTP_PROXY_HOST = "HTTP_PROXY_HOST";
        public static String HTTP_PROXY_PORT = "HTTP_PROXY_PORT";
        public static String HTTP_PROXY_USER = "HTTP_PROXY_USER";
        public static String HTTP_PROXY_PASSWORD = "HTTP_PROXY_PASSWORD";

        public static String SAME_PROXY_FOR_HTTPS = "SAME_PROXY_FOR_HTTPS";

        public static String SSL_PROXY_HOST = "SSL_PROXY_HOST";
        public static String SSL_PROXY_PORT = "SSL_PROXY_PORT";
        public static String SSL_PROXY_USER = "SSL_PROXY_USER";
        public static String SSL_PROXY_PASSWORD = "SSL_PROXY_PASSWORD";

        public static String ATOM_API_USER = "users";
        public static String ATOM_NAMESPACE_PREFIX = "atom";

        public static String getBaseURL()
        {
            // If API_SERVER is not set, getStringValue returns null and TrimEnd throws a
            // NullReferenceException.
            return ProvisioningConf.getStringValue(API_SERVER).TrimEnd('/');
        }
    }
}
