/*
 * Splits and formats host:port text and answers DNS questions about hosts, keeping no state
 * between calls. SplitAddressPort separates address and port, ParseHybridAddress reduces an IPv6
 * form with a dotted IPv4 tail to that tail, and ParseNetworkAddress runs the two in that order.
 * ToNetworkString produces text that SplitAddressPort reads back, and ToDelimitedString joins
 * values without letting the delimiter leak out of any one of them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;


namespace Assets.Standard_Assets.Scripts.Utility_Scripts
{

    /// <summary>
    /// Network utilities for use with the LLAPI.
    /// </summary>
    public class NetworkUtils
    {
        public static void ParseHybridAddress(ref string ipAddress)
        {
            MatchCollection hybridMatches = Regex.Matches(ipAddress, @"(.*):(\d*\.\d*\.\d*\.\d*)");
            if (hybridMatches.Count > 0 && hybridMatches[0].Groups.Count > 2)
            {
                ipAddress = hybridMatches[0].Groups[2].Value;
            }
        }
        /// <summary>
        /// Separate an address or address:port pair that might also be inside [brackets] into an ip address and port.
        /// This method also handles strings with colons that aren't network addresses.
        /// </summary>
        public static void ParseNetworkAddress(string address, out string ipAddress, out int port, int defaultPort)
        {
            SplitAddressPort(address, out ipAddress, out port, defaultPort);
            ParseHybridAddress(ref ipAddress);
        }


        /// <summary>
        /// Separate an address or address:port pair that might also be inside [brackets] into an ip address and port.
        /// This method also handles strings with colons that aren't network addresses.
        /// </summary>
        public static void SplitAddressPort(string address, out string ipAddress, out int port, int defaultPort)
        {
            // The bracketed form is tried first because an IPv6 address's own colons would mislead
            // the plain split: "[fe80::1]:7777" gives "fe80::1" and 7777. The port text must start
            // with a digit and goes to int.Parse, which throws on any trailing non-digit.
            MatchCollection bracketPortMatches = Regex.Matches(address, @"\[(.*)\]\:(\d.*)");
            if (bracketPortMatches.Count > 0 && bracketPortMatches[0].Groups.Count > 2)
            {
                ipAddress = bracketPortMatches[0].Groups[1].Value;
                port = int.Parse(bracketPortMatches[0].Groups[2].Value);
                return;
            }

            // The split is at the last colon, and it is kept only when the text after it parses as
            // an int: "host:80" gives "host" and 80, while "abc:def" falls through and is returned
            // whole with the default port.
            MatchCollection portMatches = Regex.Matches(address, @"(.*)\:(.*)");
            int parsedPort;
            if (portMatches.Count > 0 && portMatches[0].Groups.Count > 2
                && int.TryParse(portMatches[0].Groups[2].Value, out parsedPort))
            {
                ipAddress = portMatches[0].Groups[1].Value;
                port = parsedPort;
                return;
            }

            MatchCollection bracketMatches = Regex.Matches(address, @"\[(.*)\]");
            if (bracketMatches.Count > 0 && bracketMatches[0].Groups.Count > 1)
            {
                ipAddress = bracketMatches[0].Groups[1].Value;
                port = defaultPort;
                return;
            }

            ipAddress = address;
            port = defaultPort;
        }

        public static string ToNetworkString(string ipAddress, int port)
        {
            if (ipAddress.Contains(":"))
                return string.Format("[{0}]:{1}", ipAddress, port);
            return string.Format("{0}:{1}", ipAddress, port);
        }

        public static string GetLocalIpAddress()
        {

            // The first IPv4 entry for this machine's own name wins; with none, an error is logged
            // and "localhost" is returned in place of an address.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            Debug.LogError("Could not determine local ip address");
            return "localhost";
        }

        public static string ToDelimitedString(char delim, char delimReplacement, params string[] values)
        {
            return ToDelimitedString<string>(delim, delimReplacement, values);
        }

        public static string ToDelimitedString<T>(char delim, char delimReplacement, T[] values)
        {
            var sb = new StringBuilder();
            bool first = true;
            foreach (T item in values)
            {
                // Null items become empty fields, and a delimiter inside an item is replaced with
                // a warning: ',' and ';' over {"a", "b,c", null} give "a,b;c,". An empty array
                // gives an empty string.
                string itemString = (item == null ? string.Empty : item.ToString());
                string itemStringSanitized = itemString.Replace(delim, delimReplacement);
                if (!itemStringSanitized.Equals(itemString))
                {
                    Debug.LogWarningFormat("{0} contains invalid character. Replacing {1} with {2}", itemString, delim,
                                           delimReplacement);
                }
                if (!first)
                    sb.Append(delim);
                first = false;
                sb.Append(itemStringSanitized);
            }
            return sb.ToString();
        }

        public static bool SameAddress(string _a1, string _a2)
        {
            // Only the resolved HostName values are compared, so two spellings of one host match;
            // a failed lookup throws instead of returning false.
            IPHostEntry hostEntry1 = Dns.GetHostEntry(_a1);
            IPHostEntry hostEntry2 = Dns.GetHostEntry(_a2);
            return hostEntry1.HostName == hostEntry2.HostName;
        }
    }

}
