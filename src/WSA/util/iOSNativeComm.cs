/*
 * Forwards a command of five integers and a string to a native function linked into the app binary
 * itself, returning nothing.
 */
using System.Runtime.InteropServices;

using fastJSON;

namespace WSA.util {
  public class iOSNativeComm {
    [DllImport ("__Internal")]
    private static extern void _uNativeCommand( int component, int command, int reqId, int arg1, int arg2, string data );

    public static void sendiOSCommand(int component, int command, int reqId, int arg1, int arg2, string data) {
      _uNativeCommand( component, command, reqId, arg1, arg2, data );
    }
  }
}
