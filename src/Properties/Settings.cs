/*
 * Per-user settings kept by ApplicationSettingsBase. Each property reads and writes the indexer
 * under its own name, and until a value is stored, the default string is converted to the property
 * type. The address fields hold each octet as a separate string, and changes outlive the program
 * only after Save is called on the settings object.
 */
using System.Configuration;

namespace WPF_smartprinter.Properties
{
    /// <summary>
    /// User settings: the Setup menu switches and the values of the IP settings dialog.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The indexer key must equal the property name, or the lookup throws
        /// SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Autosensing { get { return (bool)this["Autosensing"]; } set { this["Autosensing"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Favorit { get { return (bool)this["Favorit"]; } set { this["Favorit"] = value; } }

        /// <summary>
        /// DHCP is the only switch here that starts as true.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DHCP { get { return (bool)this["DHCP"]; } set { this["DHCP"] = value; } }

        /// <summary>
        /// No range or format check is made here: any string is kept as the octet.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public string IP1 { get { return (string)this["IP1"]; } set { this["IP1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string IP2 { get { return (string)this["IP2"]; } set { this["IP2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string IP3 { get { return (string)this["IP3"]; } set { this["IP3"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string IP4 { get { return (string)this["IP4"]; } set { this["IP4"] = value; } }

        /// <summary>
        /// Together with Subnet4, the default mask reads 255.255.255.0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("255")]
        public string Subnet1 { get { return (string)this["Subnet1"]; } set { this["Subnet1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("255")]
        public string Subnet2 { get { return (string)this["Subnet2"]; } set { this["Subnet2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("255")]
        public string Subnet3 { get { return (string)this["Subnet3"]; } set { this["Subnet3"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string Subnet4 { get { return (string)this["Subnet4"]; } set { this["Subnet4"] = value; } }

        /// <summary>
        /// The gateway, like the IP address, defaults to 0.0.0.0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public string Gateway1 { get { return (string)this["Gateway1"]; } set { this["Gateway1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string Gateway2 { get { return (string)this["Gateway2"]; } set { this["Gateway2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string Gateway3 { get { return (string)this["Gateway3"]; } set { this["Gateway3"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public string Gateway4 { get { return (string)this["Gateway4"]; } set { this["Gateway4"] = value; } }
    }
}
