/*
 * An immutable record of one digital input. The constructor sets its own ID, the owning device ID,
 * its index on that device and its name once, and get-only properties expose them.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsDigitalInput
    {

        #region Variables
        Guid m_id;
        Guid m_deviceID;
        int m_inputIndex;
        String m_name;
        #endregion Variables



        #region Properties
        public Guid ID
        {
            get { return m_id; }
        }

        public Guid DeviceID
        {
            get { return m_deviceID; }
        }

        public int InputIndex
        {
            get { return m_inputIndex; }
        }

        public String Name
        {
            get { return m_name; }
        }

        #endregion Properties

        #region Constructor

        public ArcsDigitalInput(Guid id, Guid deviceID,
                                           int inputIndex, String name)
        {
            m_id = id;
            m_deviceID = deviceID;
            m_inputIndex = inputIndex;
            // The name is stored as passed, so a null name stays null.
            m_name = name;
        }
        #endregion Constructor
    }
}
