/*
 * Picks the first network adapter that is up, is not loopback, has no "virtual" in its description
 * and has a unicast address of the requested family. From that one choice it gives the adapter,
 * the address, the address text and the hardware address text. GetRealNetwork does the search, and
 * each getter runs it again on every call, returning null or an empty string when no adapter
 * qualifies. Two separate parsers turn IP text and MAC text into byte arrays.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace SystemCore
{
    /// <summary>
    /// 網路類別
    /// </summary>
    public static class CNetwork
    {
        /// <summary>
        /// 真實網路結構
        /// </summary>
        public class RealNetwork
        {
            /// <summary>
            /// 取得或設定網路界面
            /// </summary>
            public NetworkInterface NetworkInterface
            {
                get;
                set;
            }

            /// <summary>
            /// 取得或設定網路位址
            /// </summary>
            public IPAddress IPAddress
            {
                get;
                set;
            }
        }

        /// <summary>
        /// 取得真實網路結構
        /// </summary>
        /// <param name="interNetworkV6">是否啟用網際網路第六版標準</param>
        /// <returns>真實網路結構</returns>
        public static RealNetwork GetRealNetwork(bool interNetworkV6 = false)
        {
            // Adapters are checked in the order GetAllNetworkInterfaces returns them, and the
            // first match wins. A false interNetworkV6 matches only InterNetwork addresses, and
            // true matches only InterNetworkV6 addresses. The "virtual" test ignores letter case.
            try
            {
                // 搜尋過濾網路設備
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // 使用中且實體網路設備
                    if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        // 排除非真實設備
                        if ((adapter.Description ?? string.Empty).ToLower().Contains("virtual"))
                        {
                            continue;
                        }

                        // 過濾網域位址
                        foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                        {
                            // 檢查是否匹配網路位址類型
                            if ((interNetworkV6 && address.Address.AddressFamily == AddressFamily.InterNetworkV6) || (!interNetworkV6 && address.Address.AddressFamily == AddressFamily.InterNetwork))
                            {
                                // 返回網路設備與實際 IP 位址
                                return new RealNetwork()
                                {
                                    NetworkInterface = adapter,
                                    IPAddress = address.Address
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while querying an adapter ends the whole search, so later adapters
                // are not tried.
                CLog.Error("Get real network interface and IP address failed.", ex);
            }

            // Reached both when no adapter qualifies and after an exception; callers treat the two
            // cases alike.
            return null;
        }

        /// <summary>
        /// 取得真實網路界面
        /// </summary>
        /// <param name="interNetworkV6">(保留)是否啟用網際網路第六版標準</param>
        /// <returns>真實網路界面</returns>
        public static NetworkInterface GetNetworkInterface(bool interNetworkV6 = false)
        {
            // The search runs with its default IPv4 matching, so the adapter returned has an IPv4
            // unicast address.
            RealNetwork network = GetRealNetwork();

            if (network == null)
            {
                return null;
            }

            return network.NetworkInterface;
        }

        /// <summary>
        /// 取得真實網路位址
        /// </summary>
        /// <param name="interNetworkV6">(保留)是否啟用網際網路第六版標準</param>
        /// <returns>真實網路位址</returns>
        public static IPAddress GetIPAddress(bool interNetworkV6 = false)
        {
            // The search runs with its default IPv4 matching, so the result is an IPv4 address or
            // null.
            RealNetwork network = GetRealNetwork();

            if (network == null)
            {
                return null;
            }

            return network.IPAddress;
        }

        /// <summary>
        /// 取得真實主機名稱
        /// </summary>
        /// <param name="interNetworkV6">是否啟用網際網路第六版標準</param>
        /// <returns>真實主機名稱</returns>
        public static string GetHost(bool interNetworkV6 = false)
        {
            // Returns the text of the chosen IP address, not a resolved name.
            RealNetwork network = GetRealNetwork(interNetworkV6);

            if (network == null || network.IPAddress == null)
            {
                return string.Empty;
            }

            try
            {
                return network.IPAddress.ToString();
            }
            catch (Exception ex)
            {
                CLog.Error("Get host failed.", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// 取得指定網路位址的網路位元組陣列
        /// </summary>
        /// <param name="ipAddress">網路位址</param>
        /// <returns>網路位元組陣列</returns>
        public static byte[] GetIPAddressBytes(string ipAddress)
        {
            // All spaces are removed before parsing, and null becomes empty, which returns null.
            ipAddress = (ipAddress ?? string.Empty).Replace(" ", string.Empty);

            if (string.IsNullOrEmpty(ipAddress))
            {
                return null;
            }

            IPAddress address = null;

            // Text that fails to parse gives null. An IPv4 address yields 4 bytes and an IPv6
            // address 16, in network order.
            if (IPAddress.TryParse(ipAddress, out address))
            {
                return address.GetAddressBytes();
            }

            return null;
        }

        /// <summary>
        /// 取得真實的 MAC 位址
        /// </summary>
        /// <param name="interNetworkV6">是否啟用網際網路第六版標準</param>
        /// <returns>真實的 MAC 位址</returns>
        public static string GetMacAddress(bool interNetworkV6 = false)
        {
            RealNetwork network = GetRealNetwork(interNetworkV6);

            if (network == null || network.NetworkInterface == null)
            {
                return string.Empty;
            }

            try
            {
                // PhysicalAddress.ToString prints uppercase hex pairs without separators, which is
                // the form the unseparated branch of GetMacAddressBytes reads.
                return network.NetworkInterface.GetPhysicalAddress().ToString();
            }
            catch (Exception ex)
            {
                CLog.Error("Get MAC address failed.", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// 取得指定 MAC 位址的網路位元組陣列
        /// </summary>
        /// <param name="macAddress">MAC 位址</param>
        /// <returns>網路位元組陣列</returns>
        public static byte[] GetMacAddressBytes(string macAddress)
        {
            macAddress = (macAddress ?? string.Empty).Replace(" ", string.Empty);

            if (string.IsNullOrEmpty(macAddress))
            {
                return null;
            }

            // 切割每個十六進制字串，格式可為 00-11-22-33-44-55 或 00:11:22:33:44:55 或 001122334455
            string[] hexs = null;

            // Either separator, or a mix of both, splits the text into groups, and each group is
            // parsed as hex on its own.
            if (macAddress.Contains("-") || macAddress.Contains(":"))
            {
                hexs = macAddress.Split(new char[] { '-', ':' });
            }
            else
            {
                // Without separators the text is cut into two-character pairs and an odd trailing
                // character is dropped. For example, 13 characters give 6 pairs, and 1 character
                // gives none.
                hexs = new string[macAddress.Length / 2];

                for (int i = 0; i < hexs.Length; i++)
                {
                    hexs[i] = macAddress.Substring(i * 2, 2);
                }
            }

            // Only the unseparated branch can yield zero groups, for one-character input, and that
            // returns null.
            if (hexs == null || hexs.Length < 1)
            {
                return null;
            }

            // 轉換切割後的十六進制字串為實際的數值
            return Array.ConvertAll(hexs, delegate(string hex)
            {
                byte value = 0;

                // A group that is not valid hex, or is too large for a byte, becomes 0, since
                // TryParse sets value to 0 on failure. The result is not checked, so the array has
                // one byte per group.
                byte.TryParse(hex, NumberStyles.HexNumber, null, out value);

                return value;
            });
        }
    }
}
