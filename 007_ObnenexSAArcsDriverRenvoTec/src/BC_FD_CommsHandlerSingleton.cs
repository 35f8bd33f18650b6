/*
 * Holds the single BC_FD_CommsHandler that every auto-detect instance uses, created once when this
 * type is initialized.
 */
namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    public class BC_FD_CommsHandlerSingleton
    {
        public static BC_FD_CommsHandler Instance
        {
            get
            {
                return s_instance;
            }
        }
        private static BC_FD_CommsHandler s_instance = new BC_FD_CommsHandler();

        public BC_FD_CommsHandlerSingleton()
        {
        }
    }
}
