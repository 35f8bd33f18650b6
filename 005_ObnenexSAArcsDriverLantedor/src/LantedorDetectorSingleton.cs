#region


#endregion

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Singleton class that can be used used to access the ArcsDetector class.
    /// </summary>
	public class LantedorDetectorSingleton
    {    
		/// <summary>
		///		Public Property to return the one and only instance of the ArcsDetector class.
		/// </summary>
		public static LantedorDetector Instance
		{
			// There is a single shared detector, so StartDetecting and StopDetecting calls from
			// every user add to one subscriber count.
			get { return s_instance; }
		}

        #region Private fields

		/// <summary>
		///		The object being wrapped.
		/// </summary>
		private static LantedorDetector s_instance = new LantedorDetector();

        #endregion
    }
}
