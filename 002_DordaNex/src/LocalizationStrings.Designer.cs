namespace DordaNex {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalizationStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizationStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DordaNex.LocalizationStrings", typeof(LocalizationStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A change of network settings failed.
        /// </summary>
        internal static string A_change_of_network_settings_failed {
            get {
                return ResourceManager.GetString("A change of network settings failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to About {0}.
        /// </summary>
        internal static string About__0_ {
            get {
                return ResourceManager.GetString("About {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accept new device in list.
        /// </summary>
        internal static string Accept_new_device_in_list {
            get {
                return ResourceManager.GetString("Accept new device in list", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured..
        /// </summary>
        internal static string An_error_occured_ {
            get {
                return ResourceManager.GetString("An error occured.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured: {0}.
        /// </summary>
        internal static string An_error_occured___0_ {
            get {
                return ResourceManager.GetString("An error occured: {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign name:.
        /// </summary>
        internal static string Assign_name_ {
            get {
                return ResourceManager.GetString("Assign name:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup is not possible when the network has not been saved yet. Please save your network first or open an existing network..
        /// </summary>
        internal static string Backup_is_not_possible_when_the_network_has_not_been_saved_yet__Please_save_your_network_first_or_open_an_existing_network_ {
            get {
                return ResourceManager.GetString("Backup is not possible when the network has not been saved yet. Please save your netw" +
                        "ork first or open an existing network.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup Settings....
        /// </summary>
        internal static string Backup_Settings___ {
            get {
                return ResourceManager.GetString("Backup Settings...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Boot device:.
        /// </summary>
        internal static string Boot_device_ {
            get {
                return ResourceManager.GetString("Boot device:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Both passwords are not equal, please try again.
        /// </summary>
        internal static string Both_passwords_are_not_equal__please_try_again {
            get {
                return ResourceManager.GetString("Both passwords are not equal, please try again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Broadcast detection is not possible..
        /// </summary>
        internal static string Broadcast_detection_is_not_possible_ {
            get {
                return ResourceManager.GetString("Broadcast detection is not possible.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Capabilities....
        /// </summary>
        internal static string Capabilities___ {
            get {
                return ResourceManager.GetString("Capabilities...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Capability tree can not be viewed for the combination of devices. BC/FD devices are mutually exclusive with other devices..
        /// </summary>
        internal static string Capability_tree_can_not_be_viewed_for_the_combination_of_devices__BC_FD_devices_are_mutually_exclusive_with_other_devices_ {
            get {
                return ResourceManager.GetString("Capability tree can not be viewed for the combination of devices. BC/FD devices are mut" +
                        "ually exclusive with other devices.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Credentials in device {0} {1}.
        /// </summary>
        internal static string Change_Credentials_in_device__0___1_ {
            get {
                return ResourceManager.GetString("Change Credentials in device {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change credentials in device {0} of {1}.
        /// </summary>
        internal static string Change_credentials_in_device__0__of__1_ {
            get {
                return ResourceManager.GetString("Change credentials in device {0} of {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Credentials in devices.
        /// </summary>
        internal static string Change_Credentials_in_devices {
            get {
                return ResourceManager.GetString("Change Credentials in devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Name....
        /// </summary>
        internal static string Change_Name___ {
            get {
                return ResourceManager.GetString("Change Name...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change name {0} {1}.
        /// </summary>
        internal static string Change_name__0___1_ {
            get {
                return ResourceManager.GetString("Change name {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Network Settings....
        /// </summary>
        internal static string Change_Network_Settings___ {
            get {
                return ResourceManager.GetString("Change Network Settings...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Network Settings {0} {1}.
        /// </summary>
        internal static string Change_Network_Settings__0___1_ {
            get {
                return ResourceManager.GetString("Change Network Settings {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change setting for device.
        /// </summary>
        internal static string Change_setting_for_device {
            get {
                return ResourceManager.GetString("Change setting for device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change setting for device {0} of {1}.
        /// </summary>
        internal static string Change_setting_for_device__0__of__1_ {
            get {
                return ResourceManager.GetString("Change setting for device {0} of {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Subnet Mask.
        /// </summary>
        internal static string Change_Subnet_Mask {
            get {
                return ResourceManager.GetString("Change Subnet Mask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Time Settings....
        /// </summary>
        internal static string Change_Time_Settings___ {
            get {
                return ResourceManager.GetString("Change Time Settings...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Unit Name.
        /// </summary>
        internal static string Change_Unit_Name {
            get {
                return ResourceManager.GetString("Change Unit Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing credentials is not supported on this device ({0}).
        /// </summary>
        internal static string Changing_credentials_is_not_supported_on_this_device___0___ {
            get {
                return ResourceManager.GetString("Changing credentials is not supported on this device ({0}).", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continuous scanning is disabled. Click button to enable..
        /// </summary>
        internal static string Continuous_scanning_is_disabled__Click_button_to_enable_ {
            get {
                return ResourceManager.GetString("Continuous scanning is disabled. Click button to enable.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continuous scanning is enabled. Click button to disable..
        /// </summary>
        internal static string Continuous_scanning_is_enabled__Click_button_to_disable_ {
            get {
                return ResourceManager.GetString("Continuous scanning is enabled. Click button to disable.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not set time parameters for {0}:.
        /// </summary>
        internal static string Could_not_set_time_parameters_for__0__ {
            get {
                return ResourceManager.GetString("Could not set time parameters for {0}:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not set time parameters for the device:.
        /// </summary>
        internal static string Could_not_set_time_parameters_for_the_device_ {
            get {
                return ResourceManager.GetString("Could not set time parameters for the device:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not start device identification, device unreachable?.
        /// </summary>
        internal static string Could_not_start_device_identification__device_unreachable_ {
            get {
                return ResourceManager.GetString("Could not start device identification, device unreachable?", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credentials for device {0} {1}.
        /// </summary>
        internal static string Credentials_for_device__0___1_ {
            get {
                return ResourceManager.GetString("Credentials for device {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credentials for devices.
        /// </summary>
        internal static string Credentials_for_devices {
            get {
                return ResourceManager.GetString("Credentials for devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credentials used for Device....
        /// </summary>
        internal static string Credentials_used_for_Device___ {
            get {
                return ResourceManager.GetString("Credentials used for Device...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database read failed: {0}.
        /// </summary>
        internal static string Database_read_failed___0_ {
            get {
                return ResourceManager.GetString("Database read failed: {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database write failed: {0}.
        /// </summary>
        internal static string Database_write_failed___0_ {
            get {
                return ResourceManager.GetString("Database write failed: {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device.
        /// </summary>
        internal static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device detection ports in use.
        /// </summary>
        internal static string Device_detection_ports_in_use {
            get {
                return ResourceManager.GetString("Device detection ports in use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device selection.
        /// </summary>
        internal static string Device_selection {
            get {
                return ResourceManager.GetString("Device selection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entire Network.
        /// </summary>
        internal static string Entire_Network {
            get {
                return ResourceManager.GetString("Entire Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error parsing the BC_FD capabilities. OS Reported : {0}.
        /// </summary>
        internal static string Error_parsing_the_BC_FD_capabilities__OS_Reported____0_ {
            get {
                return ResourceManager.GetString("Error parsing the BC_FD capabilities. OS Reported : {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every day.
        /// </summary>
        internal static string Every_day {
            get {
                return ResourceManager.GetString("Every day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every hour.
        /// </summary>
        internal static string Every_hour {
            get {
                return ResourceManager.GetString("Every hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every month.
        /// </summary>
        internal static string Every_month {
            get {
                return ResourceManager.GetString("Every month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every week.
        /// </summary>
        internal static string Every_week {
            get {
                return ResourceManager.GetString("Every week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to set time parameters.
        /// </summary>
        internal static string Failed_to_set_time_parameters {
            get {
                return ResourceManager.GetString("Failed to set time parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware upgrade {0} {1}.
        /// </summary>
        internal static string Firmware_upgrade__0___1_ {
            get {
                return ResourceManager.GetString("Firmware upgrade {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware upgrade completed!.
        /// </summary>
        internal static string Firmware_upgrade_completed_ {
            get {
                return ResourceManager.GetString("Firmware upgrade completed!", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware upgrade failed: {0}.
        /// </summary>
        internal static string Firmware_upgrade_failed___0_ {
            get {
                return ResourceManager.GetString("Firmware upgrade failed: {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware upgrade for this device is not supported!.
        /// </summary>
        internal static string Firmware_upgrade_for_this_device_is_not_supported_ {
            get {
                return ResourceManager.GetString("Firmware upgrade for this device is not supported!", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware upgrade is not possible for devices of different type. Please select devices of the same type and try again..
        /// </summary>
        internal static string Firmware_upgrade_is_not_possible_for_devices_of_different_type__Please_select_devices_of_the_same_type_and_try_again_ {
            get {
                return ResourceManager.GetString("Firmware upgrade is not possible for devices of different type. Please select devices" +
                        " of the same type and try again.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FW Version.
        /// </summary>
        internal static string FW_Version {
            get {
                return ResourceManager.GetString("FW Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway.
        /// </summary>
        internal static string Gateway {
            get {
                return ResourceManager.GetString("Gateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ICMP request successful.
        /// </summary>
        internal static string ICMP_request_successful {
            get {
                return ResourceManager.GetString("ICMP request successful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ICMP response.
        /// </summary>
        internal static string ICMP_response {
            get {
                return ResourceManager.GetString("ICMP response", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Idenfity of device {0} failed: Cause unknown.
        /// </summary>
        internal static string Idenfity_of_device__0__failed__Cause_unknown {
            get {
                return ResourceManager.GetString("Idenfity of device {0} failed: Cause unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Idenfity of device {0} failed: Device credentials are incorrect.
        /// </summary>
        internal static string Idenfity_of_device__0__failed__Device_credentials_are_incorrect {
            get {
                return ResourceManager.GetString("Idenfity of device {0} failed: Device credentials are incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Idenfity of device {0} succeeded.
        /// </summary>
        internal static string Idenfity_of_device__0__succeeded {
            get {
                return ResourceManager.GetString("Idenfity of device {0} succeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identification of this device is not supported.
        /// </summary>
        internal static string Identification_of_this_device_is_not_supported {
            get {
                return ResourceManager.GetString("Identification of this device is not supported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify....
        /// </summary>
        internal static string Identify___ {
            get {
                return ResourceManager.GetString("Identify...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify {0} {1}.
        /// </summary>
        internal static string Identify__0___1_ {
            get {
                return ResourceManager.GetString("Identify {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify (codec) device:.
        /// </summary>
        internal static string Identify__codec__device_ {
            get {
                return ResourceManager.GetString("Identify (codec) device:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify Device.
        /// </summary>
        internal static string Identify_Device {
            get {
                return ResourceManager.GetString("Identify Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify not supported.
        /// </summary>
        internal static string Identify_not_supported {
            get {
                return ResourceManager.GetString("Identify not supported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance running.
        /// </summary>
        internal static string Instance_running {
            get {
                return ResourceManager.GetString("Instance running", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid IP address.
        /// </summary>
        internal static string Invalid_IP_address {
            get {
                return ResourceManager.GetString("Invalid IP address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Netmask {0}.
        /// </summary>
        internal static string Invalid_Netmask__0_ {
            get {
                return ResourceManager.GetString("Invalid Netmask {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid NTP server.
        /// </summary>
        internal static string Invalid_NTP_server {
            get {
                return ResourceManager.GetString("Invalid NTP server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Subnet.
        /// </summary>
        internal static string Invalid_Subnet {
            get {
                return ResourceManager.GetString("Invalid Subnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid syntax.
        /// </summary>
        internal static string Invalid_syntax {
            get {
                return ResourceManager.GetString("Invalid syntax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP: {0}: Adjusting credentials not supported for Obnenex firmware &lt; 4.x.
        /// </summary>
        internal static string IP___0___Adjusting_credentials_not_supported_for_Obnenex_firmware___4_x {
            get {
                return ResourceManager.GetString("IP: {0}: Adjusting credentials not supported for Obnenex firmware < 4.x", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP Address.
        /// </summary>
        internal static string IP_Address {
            get {
                return ResourceManager.GetString("IP Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address {0} is already present on the network.
        /// </summary>
        internal static string IP_address__0__is_already_present_on_the_network {
            get {
                return ResourceManager.GetString("IP address {0} is already present on the network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address change failed of device {0}: Cause unknown.
        /// </summary>
        internal static string IP_address_change_failed_of_device__0___Cause_unknown {
            get {
                return ResourceManager.GetString("IP address change failed of device {0}: Cause unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address change failed of device {0} because device credentials are incorrect.
        /// </summary>
        internal static string IP_address_change_failed_of_device__0__because_device_credentials_are_incorrect {
            get {
                return ResourceManager.GetString("IP address change failed of device {0} because device credentials are incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address not found.
        /// </summary>
        internal static string IP_address_not_found {
            get {
                return ResourceManager.GetString("IP address not found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP address successfully changed from {0} to {1}.
        /// </summary>
        internal static string IP_address_successfully_changed_from__0__to__1_ {
            get {
                return ResourceManager.GetString("IP address successfully changed from {0} to {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading tree data.
        /// </summary>
        internal static string Loading_tree_data {
            get {
                return ResourceManager.GetString("Loading tree data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MAC.
        /// </summary>
        internal static string MAC {
            get {
                return ResourceManager.GetString("MAC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name change failed of device {0} because device credentials are incorrect.
        /// </summary>
        internal static string Name_change_failed_of_device__0__because_device_credentials_are_incorrect {
            get {
                return ResourceManager.GetString("Name change failed of device {0} because device credentials are incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name changed failed of device {0}: Cause unknown.
        /// </summary>
        internal static string Name_changed_failed_of_device__0___Cause_unknown {
            get {
                return ResourceManager.GetString("Name changed failed of device {0}: Cause unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name changed failed of device {0} because this operation is incompatible with this device.
        /// </summary>
        internal static string Name_changed_failed_of_device__0__because_this_operation_is_incompatible_with_this_device {
            get {
                return ResourceManager.GetString("Name changed failed of device {0} because this operation is incompatible with this de" +
                        "vice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name successfully changed to {0}.
        /// </summary>
        internal static string Name_successfully_changed_to__0_ {
            get {
                return ResourceManager.GetString("Name successfully changed to {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Netmask.
        /// </summary>
        internal static string Netmask {
            get {
                return ResourceManager.GetString("Netmask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network successfully opened.
        /// </summary>
        internal static string Network_successfully_opened {
            get {
                return ResourceManager.GetString("Network successfully opened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network successfully saved.
        /// </summary>
        internal static string Network_successfully_saved {
            get {
                return ResourceManager.GetString("Network successfully saved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No device is selected.
        /// </summary>
        internal static string No_device_is_selected {
            get {
                return ResourceManager.GetString("No device is selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Web Page.
        /// </summary>
        internal static string Open_Web_Page {
            get {
                return ResourceManager.GetString("Open Web Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening Network.
        /// </summary>
        internal static string Opening_Network {
            get {
                return ResourceManager.GetString("Opening Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping returned {0}. Aborting configuration..
        /// </summary>
        internal static string Ping_returned__0___Aborting_configuration_ {
            get {
                return ResourceManager.GetString("Ping returned {0}. Aborting configuration.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pinging new IP address to prevent duplicates..
        /// </summary>
        internal static string Pinging_new_IP_address_to_prevent_duplicates_ {
            get {
                return ResourceManager.GetString("Pinging new IP address to prevent duplicates.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready, devices rebooting, please wait....
        /// </summary>
        internal static string Ready__devices_rebooting__please_wait___ {
            get {
                return ResourceManager.GetString("Ready, devices rebooting, please wait...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove device from list.
        /// </summary>
        internal static string Remove_device_from_list {
            get {
                return ResourceManager.GetString("Remove device from list", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Requesting device info.
        /// </summary>
        internal static string Requesting_device_info {
            get {
                return ResourceManager.GetString("Requesting device info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore for device {0} of {1}.
        /// </summary>
        internal static string Restore_for_device__0__of__1_ {
            get {
                return ResourceManager.GetString("Restore for device {0} of {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore is not possible when the network has not been saved yet. Please save your network first or open an existing network..
        /// </summary>
        internal static string Restore_is_not_possible_when_the_network_has_not_been_saved_yet__Please_save_your_network_first_or_open_an_existing_network_ {
            get {
                return ResourceManager.GetString("Restore is not possible when the network has not been saved yet. Please save your netw" +
                        "ork first or open an existing network.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore is not supported for BC/FD cameras. Please adjust your selection and try again..
        /// </summary>
        internal static string Restore_is_not_supported_for_BC_FD_cameras__Please_adjust_your_selection_and_try_again_ {
            get {
                return ResourceManager.GetString("Restore is not supported for BC/FD cameras. Please adjust your selection and try again" +
                        ".", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore Settings....
        /// </summary>
        internal static string Restore_Settings___ {
            get {
                return ResourceManager.GetString("Restore Settings...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saving Network.
        /// </summary>
        internal static string Saving_Network {
            get {
                return ResourceManager.GetString("Saving Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scanning devices.
        /// </summary>
        internal static string Scanning_devices {
            get {
                return ResourceManager.GetString("Scanning devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Network Interface....
        ///.
        /// </summary>
        internal static string Select_Network_Interface___ {
            get {
                return ResourceManager.GetString("Select Network Interface...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the directory to store the backup files.
        /// </summary>
        internal static string Select_the_directory_to_store_the_backup_files {
            get {
                return ResourceManager.GetString("Select the directory to store the backup files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected action is only valid on a single device.
        /// </summary>
        internal static string Selected_action_is_only_valid_on_a_single_device {
            get {
                return ResourceManager.GetString("Selected action is only valid on a single device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected device {0} does not support this functionality.
        /// </summary>
        internal static string Selected_device__0__does_not_support_this_functionality {
            get {
                return ResourceManager.GetString("Selected device {0} does not support this functionality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Serial no..
        /// </summary>
        internal static string Serial_no_ {
            get {
                return ResourceManager.GetString("Serial no.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Credentials....
        /// </summary>
        internal static string Set_Credentials___ {
            get {
                return ResourceManager.GetString("Set Credentials...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set time of device:.
        /// </summary>
        internal static string Set_time_of_device_ {
            get {
                return ResourceManager.GetString("Set time of device:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Time Settings {0} {1}.
        /// </summary>
        internal static string Set_Time_Settings__0___1_ {
            get {
                return ResourceManager.GetString("Set Time Settings {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings Tree {0} {1}.
        /// </summary>
        internal static string Settings_Tree__0___1_ {
            get {
                return ResourceManager.GetString("Settings Tree {0} {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings Tree: Loaded {0} of {1} devices.
        /// </summary>
        internal static string Settings_Tree__Loaded__0__of__1__devices {
            get {
                return ResourceManager.GetString("Settings Tree: Loaded {0} of {1} devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings Tree for {0} devices.
        /// </summary>
        internal static string Settings_Tree_for__0__devices {
            get {
                return ResourceManager.GetString("Settings Tree for {0} devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DordaNex.
        /// </summary>
        internal static string DordaNex {
            get {
                return ResourceManager.GetString("DordaNex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obnenex proprietary device detection.
        /// </summary>
        internal static string Obnenex_proprietary_device_detection {
            get {
                return ResourceManager.GetString("Obnenex proprietary device detection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slot.
        /// </summary>
        internal static string Slot {
            get {
                return ResourceManager.GetString("Slot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start.
        /// </summary>
        internal static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop.
        /// </summary>
        internal static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String exceeding bounds minimum length: {0} maximum length: {1}.
        /// </summary>
        internal static string String_exceeding_bounds_minimum_length___0__maximum_length___1_ {
            get {
                return ResourceManager.GetString("String exceeding bounds minimum length: {0} maximum length: {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subnet mask change failed of device {0}: Cause unknown.
        /// </summary>
        internal static string Subnet_mask_change_failed_of_device__0___Cause_unknown {
            get {
                return ResourceManager.GetString("Subnet mask change failed of device {0}: Cause unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subnet mask change failed of device {0}: The device credentials are incorrect.
        /// </summary>
        internal static string Subnet_mask_change_failed_of_device__0___The_device_credentials_are_incorrect {
            get {
                return ResourceManager.GetString("Subnet mask change failed of device {0}: The device credentials are incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subnet mask successfully changed to {0}.
        /// </summary>
        internal static string Subnet_mask_successfully_changed_to__0_ {
            get {
                return ResourceManager.GetString("Subnet mask successfully changed to {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success.
        /// </summary>
        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The application is already running.
        /// </summary>
        internal static string The_application_is_already_running {
            get {
                return ResourceManager.GetString("The application is already running", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change of the network settings failed of device {0}: cause unknown.
        /// </summary>
        internal static string The_change_of_the_network_settings_failed_of_device__0___cause_unknown {
            get {
                return ResourceManager.GetString("The change of the network settings failed of device {0}: cause unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change of the network settings failed of device {0} because the device credentials are incorrect.
        /// </summary>
        internal static string The_change_of_the_network_settings_failed_of_device__0__because_the_device_credentials_are_incorrect {
            get {
                return ResourceManager.GetString("The change of the network settings failed of device {0} because the device credential" +
                        "s are incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change of the network settings failed of device {0} because this operation is incompatible with this device.
        /// </summary>
        internal static string The_change_of_the_network_settings_failed_of_device__0__because_this_operation_is_incompatible_with_this_device {
            get {
                return ResourceManager.GetString("The change of the network settings failed of device {0} because this operation is inco" +
                        "mpatible with this device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change of the network settings was successful.
        /// </summary>
        internal static string The_change_of_the_network_settings_was_successful {
            get {
                return ResourceManager.GetString("The change of the network settings was successful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file {0} cannot be found!.
        /// </summary>
        internal static string The_file__0__cannot_be_found_ {
            get {
                return ResourceManager.GetString("The file {0} cannot be found!", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following devices have invalid credentials:.
        /// </summary>
        internal static string The_following_devices_have_invalid_credentials_ {
            get {
                return ResourceManager.GetString("The following devices have invalid credentials:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following devices must still determine their http interface:.
        /// </summary>
        internal static string The_following_devices_must_still_determine_their_http_interface_ {
            get {
                return ResourceManager.GetString("The following devices must still determine their http interface:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following errors have occured:.
        /// </summary>
        internal static string The_following_errors_have_occured_ {
            get {
                return ResourceManager.GetString("The following errors have occured:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The IP address could not be found..
        /// </summary>
        internal static string The_IP_address_could_not_be_found_ {
            get {
                return ResourceManager.GetString("The IP address could not be found.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The IP address is invalid or empty. Please enter a valid IP address..
        /// </summary>
        internal static string The_IP_address_is_invalid_or_empty__Please_enter_a_valid_IP_address_ {
            get {
                return ResourceManager.GetString("The IP address is invalid or empty. Please enter a valid IP address.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The network settings are sent to the device using a broadcast. Check for device availability on the new port in one minute..
        /// </summary>
        internal static string The_network_settings_are_sent_to_the_device_using_a_broadcast__Check_for_device_availability_on_the_new_port_in_one_minute_ {
            get {
                return ResourceManager.GetString("The network settings are sent to the device using a broadcast. Check for device availa" +
                        "bility on the new port in one minute.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The new credentials are sent to the devices..
        /// </summary>
        internal static string The_new_credentials_are_sent_to_the_devices_ {
            get {
                return ResourceManager.GetString("The new credentials are sent to the devices.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The new settings are invalid. Please check your input and try again..
        /// </summary>
        internal static string The_new_settings_are_invalid__Please_check_your_input_and_try_again_ {
            get {
                return ResourceManager.GetString("The new settings are invalid. Please check your input and try again.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The NTP server is invalid or empty. Please enter a valid NTP server.
        /// </summary>
        internal static string The_NTP_server_is_invalid_or_empty__Please_enter_a_valid_NTP_server {
            get {
                return ResourceManager.GetString("The NTP server is invalid or empty. Please enter a valid NTP server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The request timed out.
        /// </summary>
        internal static string The_request_timed_out {
            get {
                return ResourceManager.GetString("The request timed out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The request timed out for {0}.
        /// </summary>
        internal static string The_request_timed_out_for__0_ {
            get {
                return ResourceManager.GetString("The request timed out for {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The service is unavailable.
        /// </summary>
        internal static string The_service_is_unavailable {
            get {
                return ResourceManager.GetString("The service is unavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The service is unavailable for {0}.
        /// </summary>
        internal static string The_service_is_unavailable_for__0_ {
            get {
                return ResourceManager.GetString("The service is unavailable for {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified username ({0}) does not exist on this device ({1})..
        /// </summary>
        internal static string The_specified_username___0___does_not_exist_on_this_device___1___ {
            get {
                return ResourceManager.GetString("The specified username ({0}) does not exist on this device ({1}).", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The subnet mask is invalid or empty. Please enter a valid netmask..
        /// </summary>
        internal static string The_subnet_mask_is_invalid_or_empty__Please_enter_a_valid_netmask_ {
            get {
                return ResourceManager.GetString("The subnet mask is invalid or empty. Please enter a valid netmask.", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The syntax of the date and/or time is invalid.
        /// </summary>
        internal static string The_syntax_of_the_date_and_or_time_is_invalid {
            get {
                return ResourceManager.GetString("The syntax of the date and/or time is invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The syntax of the date and/or time of the Daylight Saving Time is invalid.
        /// </summary>
        internal static string The_syntax_of_the_date_and_or_time_of_the_Daylight_Saving_Time_is_invalid {
            get {
                return ResourceManager.GetString("The syntax of the date and/or time of the Daylight Saving Time is invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The syntax of the Daylight Savings date and/or time is invalid.
        /// </summary>
        internal static string The_syntax_of_the_Daylight_Savings_date_and_or_time_is_invalid {
            get {
                return ResourceManager.GetString("The syntax of the Daylight Savings date and/or time is invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This device does not have an identify LED.
        /// </summary>
        internal static string This_device_does_not_have_an_identify_LED {
            get {
                return ResourceManager.GetString("This device does not have an identify LED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This device does not have identification capabilities.
        /// </summary>
        internal static string This_device_does_not_have_identification_capabilities {
            get {
                return ResourceManager.GetString("This device does not have identification capabilities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to to device:.
        /// </summary>
        internal static string to_device_ {
            get {
                return ResourceManager.GetString("to device:", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unidentified device.
        /// </summary>
        internal static string Unidentified_device {
            get {
                return ResourceManager.GetString("Unidentified device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown operation.
        /// </summary>
        internal static string Unknown_operation {
            get {
                return ResourceManager.GetString("Unknown operation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Subnet.
        /// </summary>
        internal static string Unknown_Subnet {
            get {
                return ResourceManager.GetString("Unknown Subnet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade can take several minutes. Please wait....
        /// </summary>
        internal static string Upgrade_can_take_several_minutes__Please_wait___ {
            get {
                return ResourceManager.GetString("Upgrade can take several minutes. Please wait...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade Firmware....
        /// </summary>
        internal static string Upgrade_Firmware___ {
            get {
                return ResourceManager.GetString("Upgrade Firmware...", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value exceeding bounds minimum: {0} maximum: {1}.
        /// </summary>
        internal static string Value_exceeding_bounds_minimum___0__maximum___1_ {
            get {
                return ResourceManager.GetString("Value exceeding bounds minimum: {0} maximum: {1}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version {0}.
        /// </summary>
        internal static string Version__0_ {
            get {
                return ResourceManager.GetString("Version {0}", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
