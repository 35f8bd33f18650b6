using System;
using System.Collections.Generic;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.Lantedor.Properties;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    /// Reads a unit's identity, network settings, PTZ support, video inputs and digital inputs
    /// with the unit's parameter API (/api/param.cgi).
    /// </summary>
    public class LantedorDeviceInformation : ILantedorDeviceInformation
    {
        /// <summary>
        /// Initialize must run before FillDeviceInformation. Both fields are used unchecked, in the
        /// catch as well.
        /// </summary>
        private ArcsSettings m_settings;
        private IArcsHTTP m_arcsHttp;

        public void Initialize(ArcsSettings settings, IArcsHTTP arcsHttp)
        {
            m_settings = settings;
            m_arcsHttp = arcsHttp;
        }

        /// <summary>
        /// Fills name, brand, model, firmware, serial number, slot, MAC address, subnet mask,
        /// gateway and PTZ support, and replaces the video inputs and digital inputs.
        /// </summary>
        /// <param name="device">IN the device with address and credentials, OUT filled.</param>
        /// <returns>OK, or the error the request failed with.</returns>
        public ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device)
        {
            try
            {
                string videoInputCount = String.Format(ConstValues.PROPERTY_NUMBER_OF, ConstValues.PROPERTY_VIDEO_INPUT);
                string inputPinCount = String.Format(ConstValues.PROPERTY_NUMBER_OF, ConstValues.PROPERTY_INPUT_PIN);
                // All properties are read in one request, with their names joined by
                // URI_HTTP_GET_MULTIPLE. A failed request throws, and no field is set.
                Dictionary<string, string> values = m_arcsHttp.GetHTTPVars(
                    String.Join(ConstValues.URI_HTTP_GET_MULTIPLE, new[]
                    {
                        ConstValues.PROPERTY_USER_LABEL1, ConstValues.PROPERTY_PRODUCT_BRAND, ConstValues.PROPERTY_PRODUCT_NAME,
                        ConstValues.PROPERTY_FIRMWARE, ConstValues.PROPERTY_SERIALNUMBER, ConstValues.PROPERTY_SLOTNUMBER,
                        ConstValues.PROPERTY_MAC_ADDRESS, ConstValues.PROPERTY_STATIC_SUBNET_MASK,
                        ConstValues.PROPERTY_STATIC_DEFAULT_GATEWAY, videoInputCount, inputPinCount
                    }),
                    ConstValues.URI_HTTP_GET, device.IPAddress, device.UserName, device.Password);

                // A property absent from the reply becomes an empty string. An unparsable address
                // becomes null, and an unparsable count becomes 0.
                device.Brand = Value(values, ConstValues.PROPERTY_PRODUCT_BRAND);
                device.Model = Value(values, ConstValues.PROPERTY_PRODUCT_NAME);
                device.Firmware = Value(values, ConstValues.PROPERTY_FIRMWARE);
                device.SerialNumber = Value(values, ConstValues.PROPERTY_SERIALNUMBER);
                device.Slot = Value(values, ConstValues.PROPERTY_SLOTNUMBER);
                device.MACAddress = Value(values, ConstValues.PROPERTY_MAC_ADDRESS);
                device.Subnet = Address(values, ConstValues.PROPERTY_STATIC_SUBNET_MASK);
                device.Gateway = Address(values, ConstValues.PROPERTY_STATIC_DEFAULT_GATEWAY);
                // A unit without a name is named after its brand, model and address.
                string name = Value(values, ConstValues.PROPERTY_USER_LABEL1);
                device.Name = String.IsNullOrEmpty(name) ?
                    String.Format(ConstValues.DEVICE_NAME_FORMAT, device.Brand, device.Model, device.IPAddress) : name;

                // This step sends its own requests, so a failure there lands in the catch below
                // after the fields above are already set.
                ArcsInformation.FillPTZCapabilities(m_arcsHttp, m_settings, ref device);

                // Physical inputs count from 1, as in the parameter names.
                int cameras = Count(values, videoInputCount);
                // The lists are replaced rather than appended, so a second fill does not duplicate
                // inputs. Each fill gives new Guids. A count of 0 or below leaves the list empty,
                // and 2 gives inputs 1 and 2.
                device.VideoInputs = new List<ArcsVideoInputBE>();
                for (int physicalInput = 1; physicalInput <= cameras; physicalInput++)
                {
                    ArcsVideoInputBE camera = new ArcsVideoInputBE(Guid.NewGuid());
                    camera.DeviceID = device.ID;
                    camera.PhysicalInput = physicalInput;
                    // A single camera gets a name without a number. With several, each name
                    // carries its input number.
                    camera.Name = (1 == cameras) ?
                        String.Format(ConstValues.CAMERA_NAME_FORMAT_SINGLE, device.Brand, device.Model, Resources.Camera) :
                        String.Format(ConstValues.CAMERA_NAME_FORMAT_MULTI, device.Brand, device.Model, Resources.Camera, physicalInput);
                    device.VideoInputs.Add(camera);
                }

                int pins = Count(values, inputPinCount);
                device.DigitalInputs = new List<ArcsDigitalInput>();
                for (int inputIndex = 1; inputIndex <= pins; inputIndex++)
                {
                    // Digital inputs always use the numbered format, even when there is only one
                    // pin.
                    device.DigitalInputs.Add(new ArcsDigitalInput(Guid.NewGuid(), device.ID, inputIndex,
                        String.Format(ConstValues.DIGITAL_INPUT_FORMAT_MULTI, device.Brand, device.Model, Resources.Input, inputIndex)));
                }

                return ArcsErrorCode.OK;
            }
            catch (Exception e)
            {
                m_settings.Log.Error("Arcs Lantedor driver - FillDeviceInformation; ({0}) got exception: {1}.", device.IPAddress, e.Message);
                // The exception is logged and turned into an error code. Fields filled before the
                // failure keep their new values.
                return CommonErrorConvert.Convert(e, m_settings.Log, device);
            }
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static IPAddress Address(Dictionary<string, string> values, string key)
        {
            IPAddress address;
            return IPAddress.TryParse(Value(values, key), out address) ? address : null;
        }

        private static int Count(Dictionary<string, string> values, string key)
        {
            int count;
            // A negative reply parses and is returned as is. The loops then add no inputs.
            return int.TryParse(Value(values, key), out count) ? count : 0;
        }
    }
}
