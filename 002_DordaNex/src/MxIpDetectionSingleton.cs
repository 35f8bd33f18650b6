/*
 * Hands out one shared MxIpDetection object through a static read-only property.
 */
namespace DordaNex
{
    public class MxIpDetectionSingleton
    {
        /// <summary>
        /// Every Instance call returns this same object.
        /// </summary>
        private static MxIpDetection s_instance = new MxIpDetection();

        public static MxIpDetection Instance
        {
            get
            {
                return s_instance;
            }
        }
    }
}
