/*
 * Splits a proxy setting of the form host:port into a host string and an integer port. It throws
 * an Exception whose message starts with one of the public constants when the input is empty, has
 * no colon, has more than one colon or has a port that isn't a number.
 */
using System;
using System.Runtime.CompilerServices;

namespace Studio.Application.Utility
{
    public static class ProxyServerSettingUtility
    {
        public const string EmptyHostStringMessage = "Proxy Server host string is empty.";
        public const string FailedParseMessage = "Failed to parse proxy address";
        public const string FailedParsingPortMessage = "Failed to parse proxy server port:";
        
        public static void ParseProxyServerHostString(string proxyServerHostString, out string ipAddress, out int port)
        {
            // Outputs start as '' and 0. If only the port fails to parse, ipAddress already holds
            // the host and port is 0.
            ipAddress = "";
            port = 0;

            if (string.IsNullOrEmpty(proxyServerHostString))
            {
                throw new Exception(EmptyHostStringMessage);
            }
            proxyServerHostString = proxyServerHostString.Trim();
            var hostStringSplit = proxyServerHostString.Split(':');
            if (hostStringSplit.Length == 1)
            {
                throw new Exception($"{FailedParsingPortMessage} {proxyServerHostString}");
            }
            // More than one colon is rejected, so an IPv6 form such as '::1:8080' fails here.
            if (hostStringSplit.Length > 2)
            {
                throw new Exception($"{FailedParseMessage} {proxyServerHostString}");
            }
            ipAddress = hostStringSplit[0];
            if (!int.TryParse(hostStringSplit[1], out port))
            {
                throw new Exception($"{FailedParsingPortMessage} {proxyServerHostString}");
            }
        }
    }
}
