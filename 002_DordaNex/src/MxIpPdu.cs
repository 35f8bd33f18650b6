using System;
using System.Collections;
using System.Collections.Generic;

namespace DordaNex
{
    /// <summary>
    /// One MXIP datagram: a 12-byte header followed by MxIpFrames up to the end of the datagram.
    /// Header layout (multi-byte fields big-endian): byte 0 Version, 1 PduType, 2 NS, 3 reserved
    /// (0), 4-5 MID, 6-7 ModuleAddress, 8-11 RequestId. The header is a multiple of 4 bytes, so the
    /// frames keep their 4-byte alignment.
    /// </summary>
    public class MxIpPdu : IEnumerable<MxIpFrame>
    {
        /// <summary>
        /// Length of the header in bytes.
        /// </summary>
        public const int HEADER_LENGTH = 12;

        /// <summary>
        /// Kind of PDU: a request to a device, or the device's reply.
        /// </summary>
        public enum PDUTYPE { UNKNOWN = 0, REQUEST = 1, REPLY = 2 };

        private readonly List<MxIpFrame> m_frames = new List<MxIpFrame>();

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// Gets or sets whether this is a request or a reply.
        /// </summary>
        public PDUTYPE PduType { get; set; }

        /// <summary>
        /// Gets or sets the module id (0xFFFF in requests, the module's id in replies).
        /// </summary>
        public ushort MID { get; set; }

        /// <summary>
        /// Gets or sets the request id; a reply carries the id of its request.
        /// </summary>
        public uint RequestId { get; set; }

        /// <summary>
        /// Gets or sets the sender's sequence number.
        /// </summary>
        public byte NS { get; set; }

        /// <summary>
        /// Gets or sets the module address (0xFFFF addresses every module).
        /// </summary>
        public ushort ModuleAddress { get; set; }

        /// <summary>
        /// Gets the number of frames in the PDU.
        /// </summary>
        public int FrameCount
        {
            get { return m_frames.Count; }
        }

        /// <summary>
        /// Appends a frame to the PDU.
        /// </summary>
        /// <param name="frame">Frame to append</param>
        public void AddFrame(MxIpFrame frame)
        {
            m_frames.Add(frame);
        }

        /// <summary>
        /// True when the PDU reports the parent module address (1/11) of a module that has no
        /// parent (address 0), i.e. it comes from the device itself and not from one of its
        /// sub-modules. An IP change reply carries no such frame.
        /// </summary>
        public bool IsTopLevelModule()
        {
            foreach (MxIpFrame frame in m_frames)
            {
                if (frame.Action == MxIpFrame.ACTION.VALUE &&
                    frame.GRP == MxIpFrame.PARENTMODADDR_GROUP && frame.VAR == MxIpFrame.PARENTMODADDR_VAR)
                {
                    return frame.GetDataString() == "0";
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the datagram: the header followed by the frame buffers (each padded to 4 bytes).
        /// </summary>
        public byte[] ToBytes()
        {
            int length = HEADER_LENGTH;
            foreach (MxIpFrame frame in m_frames)
            {
                length += frame.GetFrameBuffer().Length;
            }

            byte[] buffer = new byte[length];
            buffer[0] = Version;
            buffer[1] = (byte)PduType;
            buffer[2] = NS;
            buffer[3] = 0;
            buffer[4] = (byte)(MID >> 8);
            buffer[5] = (byte)MID;
            buffer[6] = (byte)(ModuleAddress >> 8);
            buffer[7] = (byte)ModuleAddress;
            buffer[8] = (byte)(RequestId >> 24);
            buffer[9] = (byte)(RequestId >> 16);
            buffer[10] = (byte)(RequestId >> 8);
            buffer[11] = (byte)RequestId;

            int offset = HEADER_LENGTH;
            foreach (MxIpFrame frame in m_frames)
            {
                byte[] frameBuffer = frame.GetFrameBuffer();
                Buffer.BlockCopy(frameBuffer, 0, buffer, offset, frameBuffer.Length);
                offset += frameBuffer.Length;
            }
            return buffer;
        }

        /// <summary>
        /// Reads a datagram into a PDU.
        /// </summary>
        /// <param name="buffer">Received bytes</param>
        /// <param name="length">Number of received bytes in buffer</param>
        /// <returns>The PDU, or null when the datagram is shorter than the header or a frame runs
        /// past its end.</returns>
        public static MxIpPdu Parse(byte[] buffer, int length)
        {
            if (length < HEADER_LENGTH)
                return null;

            var pdu = new MxIpPdu
            {
                Version = buffer[0],
                PduType = (PDUTYPE)buffer[1],
                NS = buffer[2],
                MID = (ushort)(buffer[4] << 8 | buffer[5]),
                ModuleAddress = (ushort)(buffer[6] << 8 | buffer[7]),
                RequestId = (uint)(buffer[8] << 24 | buffer[9] << 16 | buffer[10] << 8 | buffer[11])
            };

            int offset = HEADER_LENGTH;
            while (offset + 4 <= length)
            {
                int dataLength = buffer[offset + 3];
                if (offset + 4 + dataLength > length)
                    return null;
                var frame = new MxIpFrame(dataLength);
                frame.PutFrameBuffer(buffer, offset, dataLength);
                pdu.AddFrame(frame);
                offset += MxIpFrame.RoundNumberTo4BytesLength(4 + dataLength);
            }
            return pdu;
        }

        /// <summary>
        /// Enumerates the frames in their order.
        /// </summary>
        public IEnumerator<MxIpFrame> GetEnumerator()
        {
            return m_frames.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
