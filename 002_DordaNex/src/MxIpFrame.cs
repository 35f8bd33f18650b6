using System;
using System.Text;

namespace DordaNex
{
    public class MxIpFrame
    {
        public const byte SERIALNO_GROUP = 0x01;
        public const byte SERIALNO_VAR = 0x05;

        public const byte ARTCODE_GROUP = 0x01;
        public const byte ARTCODE_VAR = 0x01;
        public const byte MID_GROUP = 0x01;
        public const byte MID_VAR = 0x02;

        public const byte PARENTMODADDR_GROUP = 0x01;
        public const byte PARENTMODADDR_VAR = 0x0B;

        public const byte SLOT_GROUP = 0x02;
        public const byte SLOT_VAR = 0x02;
        public const byte MODSTATUS_GROUP = 0x02;
        public const byte MODSTATUS_VAR = 0x01;

        public const byte LABEL_GROUP = 0x01;
        public const byte LABEL1_VAR = 0x07;
        public const byte LABEL2_VAR = 0x08;

        public const byte NETMASK_GROUP = 0x09;
        public const byte NETMASK_VAR = 0x04;
        public const byte GATEWAY_GROUP = 0x09;
        public const byte GATEWAY_VAR = 0x05;
        public const byte IPADDRESS_GROUP = 0x09;
        public const byte IPADDRESS_VAR = 0x03;

        public const byte DEVTYPE_GROUP = 0x01;
        public const byte DEVTYPE_VAR = 0x03;

        public const byte FW_GROUP = 0x01;
        public const byte FW_VAR = 0x06;

        public const byte MAC_GROUP = 0x09;
        public const byte MAC_VAR = 0x01;

        public const byte DHCP_GROUP = 0x09;
        public const byte DHCP_VAR = 0x02;

        public const byte NUM_PROBE_VARIABLES = 10;


        /// <summary>
        /// Header layout: byte 0 is the group, 1 the variable, 2 the action and 3 the data length.
        /// The data follows from byte 4.
        /// </summary>
        private const byte FRAME_HEADER_LENGTH = 4; //Length of header information in frame buffer in bytes
        public enum ACTION { UNKNOWN = 0000,
                             SET = 0001,
                             GET = 0002,
                             SETGET = 0003,
                             VALUE = 0004,
                             TRAP = 0005,
                             GETTYPE = 0006,
                             TYPE = 0007,
                             IDENTIFY = 0008};

        private byte[] buffer;

        /// <summary>
        /// Gets or sets the GROUP portion of the frame buffer.
        /// </summary>
        public byte GRP
        {
            get { return buffer[0]; }
            set { buffer[0] = value; }
        }
        /// <summary>
        /// Gets or sets the VARIABLE portion of the frame buffer.
        /// </summary>
        public byte VAR
        {
            get { return buffer[1]; }
            set { buffer[1] = value; }
        }

        /// <summary>
        /// Gets or sets the ACTION portion of the frame buffer.
        /// </summary>
        public ACTION Action
        {
            get {
                ACTION action;
                // Any byte outside 0x01 to 0x08 reads back as UNKNOWN.
                switch (buffer[2])
                {
                    case 0x01:
                        action = ACTION.SET;
                        break;
                    case 0x02:
                        action = ACTION.GET;
                        break;
                    case 0x03:
                        action = ACTION.SETGET;
                        break;
                    case 0x04:
                        action = ACTION.VALUE;
                        break;
                    case 0x05:
                        action = ACTION.TRAP;
                        break;
                    case 0x06:
                        action = ACTION.GETTYPE;
                        break;
                    case 0x07:
                        action = ACTION.TYPE;
                        break;
                    case 0x08:
                        action = ACTION.IDENTIFY;
                        break;
                    default:
                        action = ACTION.UNKNOWN;
                        break;
                }

                return action;
            }
            set {
                // UNKNOWN, or any value not listed below, is written as 0x00.
                byte action = 0x00;
                switch (value)
                {
                    case ACTION.SET:
                        action = 0x01;
                        break;
                    case ACTION.GET:
                        action = 0x02;
                        break;
                    case ACTION.SETGET:
                        action = 0x03;
                        break;
                    case ACTION.VALUE:
                        action = 0x04;
                        break;
                    case ACTION.TRAP:
                        action = 0x05;
                        break;
                    case ACTION.GETTYPE:
                        action = 0x06;
                        break;
                    case ACTION.TYPE:
                        action = 0x07;
                        break;
                    case ACTION.IDENTIFY:
                        action = 0x08;
                        break;
                    default:
                        action = 0x00;
                        break;
                }
                buffer[2] = action;
            }
        }
     
        /// <summary>
        /// Gets or sets the Length of the Data portion of the frame buffer.
        /// </summary>
        public byte LEN
        {
            get{ return buffer[3];}
            set{buffer[3] = value;}
        }



        /// <summary>
        /// Constructor for MxIpFrame
        /// </summary>
        public MxIpFrame()
        {
            // The field is always null on entry to a constructor, so this check always allocates a
            // header-only buffer with LEN 0.
            if (buffer == null)
                buffer = new byte[FRAME_HEADER_LENGTH];
        }


        /// <summary>
        /// Constructor for MxIpFrame
        /// </summary>
        /// <param name="DataLength">Length of the data buffer</param>
        public MxIpFrame(int DataLength)
        {
           // Only the size is fixed here. GRP, VAR, Action and LEN all stay zero until set, and
           // AddData does not update LEN.
           if (buffer == null) buffer = 
                   new byte[RoundNumberTo4BytesLength(FRAME_HEADER_LENGTH + DataLength)];
        }

        /// <summary>
        /// Constructor for MxIpFrame
        /// </summary>
        /// <param name="Grp">Group portion of MxIp Frame.</param>
        /// <param name="Var">Variable part of MxIp Frame</param>
        /// <param name="mAction">Action to perform</param>
        /// <param name="Data">Data portion of MxIp Frame</param>
        public MxIpFrame(byte Grp, byte Var, ACTION mAction, byte[] Data)
        {
            if(Data != null)
            {
                // The buffer is rounded up to whole four-byte blocks, so for 5 data bytes it holds
                // 4 + 5 = 9 bytes rounded to 12. The trailing padding bytes stay zero and are not
                // counted in LEN.
                buffer = new byte[RoundNumberTo4BytesLength(FRAME_HEADER_LENGTH + Data.Length)];
                LEN = (byte)Data.Length;
                for (int i = 0; i < LEN; i++)
                {
                    buffer[FRAME_HEADER_LENGTH +i] = Data[i];
                }
            }
            else
            {
                // With no data, the frame is just the four header bytes.
                buffer = new byte[FRAME_HEADER_LENGTH];
                LEN = 0;
            }
            GRP = Grp;
            VAR = Var;
            // The header properties write straight into the buffer, so they can only be set after
            // the buffer has been allocated above.
            Action = mAction;

            return;
        }

        /// <summary>
        /// Constructor for MxIpFrame without data, e.g. a GET request.
        /// </summary>
        /// <param name="Grp">Group portion of MxIp Frame.</param>
        /// <param name="Var">Variable part of MxIp Frame</param>
        /// <param name="mAction">Action to perform</param>
        public MxIpFrame(byte Grp, byte Var, ACTION mAction)
            : this(Grp, Var, mAction, null)
        {
        }

        /// <summary>
        /// Adds a data array to the end of the frame, the frame MxIpFrame must have been constructed with a big enough buffer
        /// to contain the complete data array.
        /// </summary>
        /// <param name="data">Data to be added to the frame</param>
        public void AddData(ref byte[] data)
        {
            // Data that does not fit in the existing buffer is ignored without any signal, and LEN
            // is never changed here. The caller must set LEN itself.
            if((data.Length + FRAME_HEADER_LENGTH) <= (buffer.Length))
            {
                for (int i = 0; i < data.Length; i++)
                {
                    buffer[FRAME_HEADER_LENGTH + i] = data[i];
                }
            }
            return;
        }



        /// <summary>
        /// Returns a reference to MxIpFrame internal buffer
        /// </summary>
        /// <returns>buffer</returns>
        public byte[] GetFrameBuffer()
        {
            // The returned array is the live buffer, not a copy, so writes to it change this
            // frame.
            return buffer;
        }

        /// <summary>
        /// Copies a frame into MxIpFrame internal buffer
        /// </summary>
        /// <param name="Source">Source byte array</param>
        /// <param name="SourceIndex">Start index of Source</param>
        /// <param name="FrameLength">Length of the frame</param>
        public void PutFrameBuffer(byte[] Source, int SourceIndex, int FrameLength)
        {
            // FrameLength counts data bytes only. The four header bytes are copied as well, so
            // FrameLength + 4 bytes must fit in both this buffer and the source after SourceIndex.
            // If any check fails, the method returns and leaves the buffer untouched. The buffer
            // is never resized, so the frame must already be big enough.
            if (SourceIndex < 0 || FrameLength < 0 ||
                (FrameLength + FRAME_HEADER_LENGTH) > buffer.Length ||
                (FrameLength + FRAME_HEADER_LENGTH) > (Source.Length - SourceIndex))
            {
                return;
            }
            for (int i = 0; i < (FrameLength + FRAME_HEADER_LENGTH); i++)
            {
                buffer[i] = Source[i + SourceIndex];
            }
            return;
        }

        /// <summary>
        /// Translates a normal number into a new number which is a multiple for 4
        /// </summary>
        /// <param name="Number">The length in bytes to be translated into a length in 4 byte blocks</param>
        /// <returns></returns>
        public static int RoundNumberTo4BytesLength(int Number)
        {
            // Lengths are rounded up to a multiple of 4: 9 becomes 12, 8 stays 8 and 0 stays 0.
            // For a negative input such as -3, integer division and the remainder give 0.
            int count = Number / 4;
            if (Number % 4 > 0) count++;
            return count * 4;
        }

        public string GetDataString()
        {
            try
            {
                // The data is read as Latin-1, starting right after the header and taking LEN
                // bytes, so padding is never included. If LEN runs past the end of the buffer, the
                // exception is caught and an empty string is returned.
                byte[] tmp = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding("iso-8859-1"),
                                                             System.Text.Encoding.UTF8,
                                                             buffer, 4, LEN);
                //tmp has no zero termination
                return System.Text.Encoding.UTF8.GetString(tmp, 0, tmp.Length);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }//- MxIpFrame
}
