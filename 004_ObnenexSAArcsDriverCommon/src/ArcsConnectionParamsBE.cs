/*
 * Holds how to reach a stream: a connection URI and a connection type, both freely settable. No
 * constructor is declared, so the URI starts null and the type starts at its enum's zero value.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{

    public class ArcsConnectionParamsBE
    {

        #region Variables
        String m_connectionUri;
        ArcsConnectionType m_connectionType;
        #endregion Variables

        #region Properties
        public String ConnectionUri
        {
            get { return m_connectionUri; }
            set { m_connectionUri = value; }
        }

        public ArcsConnectionType ConnectionType
        {
            get { return m_connectionType; }
            set { m_connectionType = value; }
        }
        #endregion Properties
    }
}
