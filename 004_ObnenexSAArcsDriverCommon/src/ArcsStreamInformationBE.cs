/*
 * Field-only stream descriptions. The base holds connection parameters; the audio subclass adds a
 * sub type, and the video subclass adds a sub type, frame rate and resolution text. Nothing is
 * initialized, so ConnectionParameters and Resolution start null.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsStreamInformationBE
    {
        #region // Variables //
        public ArcsConnectionParamsBE ConnectionParameters;
        #endregion // Variables //

        #region // Constructor // de-constructor //

        public ArcsStreamInformationBE()
        {

        }

        #endregion // Constructor // de-constructor //
    }

    public class ArcsAudioStreamInformationBE : ArcsStreamInformationBE
    {
        #region // variables //
        public ArcsAudioMediaSubType SubType;

        #endregion // variables //

    }


    public class ArcsVideoStreamInformationBE : ArcsStreamInformationBE
    {
        #region // variables //
        public ArcsVideoMediaSubType SubType;
        public Decimal FrameRate;
        public String Resolution;
        #endregion // variables //
    }
}
