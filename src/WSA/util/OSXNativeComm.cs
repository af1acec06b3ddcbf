/*
 * Sends commands to a native macOS library and turns its callbacks into parsed JSON dictionaries.
 * initOSXListener must run before any message can arrive. It registers a static delegate that
 * reads the native string pointer through a reflected Marshal.PtrToStringAuto, parses it and hands
 * the dictionary to the caller's callback.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using fastJSON;
using WSA;

namespace WSA.util {
  public class OSXNativeComm {
    [DllImport ("OSXNative")]
    private static extern void _uOSXNativeCommand( int component, int command, int reqId, int arg1, int arg2, string data );

    [DllImport("OSXNative")]
    private static extern void _uConnectCallback([MarshalAs(UnmanagedType.FunctionPtr)] UnityCallbackDelegate cb);

    delegate void UnityCallbackDelegate( IntPtr d);
    /// <summary>
    /// Held in a static field so the delegate outlives initOSXListener while native code keeps its
    /// pointer.
    /// </summary>
    static UnityCallbackDelegate cb;
    static GCHandle cbHandle;

    private static MethodInfo ptrToStringAuto; 

    public static void initOSXListener( Action<Dictionary<string,object>> messageCB ) {
      ptrToStringAuto = typeof(Marshal).GetMethod( "PtrToStringAuto", new Type[]{typeof(IntPtr)} );

      cb = new UnityCallbackDelegate( delegate(IntPtr d) {
        string str = (string) ptrToStringAuto.Invoke(null, new object[]{d});
        // The cast assumes the top-level JSON is an object; any other message throws here, inside
        // the native callback.
        Dictionary<string,object> dict = (Dictionary<string,object>) JSON.Instance.Parse( str );
        messageCB( dict );
      } );

      // A delegate cannot be pinned; a normal handle keeps it alive while native code holds it.
      cbHandle = GCHandle.Alloc (cb, GCHandleType.Normal);
      _uConnectCallback( cb );
    }

    public static void sendOSXCommand(int component, int command, int reqId, int arg1, int arg2, string data) {
      _uOSXNativeCommand( component, command, reqId, arg1, arg2, data );
    }
  }
}
