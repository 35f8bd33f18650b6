// Stand-in devices (not product code): starts every protocol a device family answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DeviceStandIn
{
    /// <summary>
    /// A protocol the stand-in answers (HTTP families, SSDP, OEM broadcast, MXIP, SADP). Every
    /// non-abstract implementation in this assembly is started with the devices.
    /// </summary>
    public interface IStandInService : IDisposable
    {
        /// <summary>Gives a new device of a family this service plays its default parameters.</summary>
        void Initialize(StandInDevice device);
        void Start(StandIn standIn);
    }

    /// <summary>
    /// The devices and the services that answer for them.
    /// </summary>
    public class StandIn : IDisposable
    {
        readonly List<IStandInService> m_services;

        /// <summary>Devices given as family@address[@model], e.g. lantedor@127.0.0.2, oem@127.0.0.4@FD62.</summary>
        public StandIn(IEnumerable<string> specs)
        {
            m_services = typeof(StandIn).Assembly.GetTypes()
                .Where(t => typeof(IStandInService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IStandInService)Activator.CreateInstance(t)).ToList();
            Devices = specs.Select(spec => spec.Split('@'))
                .Select(p => new StandInDevice(p[0].ToLowerInvariant(), IPAddress.Parse(p[1])) { Model = p.Length > 2 ? p[2] : null }).ToList();
            foreach (StandInDevice device in Devices)
            {
                m_services.ForEach(s => s.Initialize(device));
            }
        }

        public List<StandInDevice> Devices { get; private set; }

        /// <summary>HTTP port of every device (80 unless set).</summary>
        public int HttpPort = 80;

        /// <summary>Devices change their event states (motion, inputs) by themselves every few seconds; the program sets it.</summary>
        public bool ToggleEvents;

        public IEnumerable<StandInDevice> Of(string family)
        {
            return Devices.Where(d => d.Family == family);
        }

        public StandIn Start()
        {
            m_services.ForEach(s => s.Start(this));
            return this;
        }

        public void Dispose()
        {
            m_services.ForEach(s => s.Dispose());
        }
    }
}
