/*
 * Keeps one string in a file and saves new versions of it without letting an older version
 * overwrite a newer one. The constructor looks up the four-argument File.Replace once for all
 * instances and creates an empty file when that lookup succeeds. Each save writes a temp file
 * named after its version, then swaps it in with Replace or moves it over the target. readFileData
 * reads back the single string a save writes.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;

namespace WSA.util {
  /**
   * A background task, with backups, for cross-platform file work.
   */
  public class BGTask {
    private readonly string path;
    private static MethodInfo replaceMethod;

    public BGTask( string p, string name ) {
      // The parts are joined with no separator, so p must end with one if name is meant to sit
      // inside that folder.
      this.path = p + name;
      if(replaceMethod == null) {
        replaceMethod = typeof(File).GetMethod( "Replace", new Type[]{typeof(string), typeof(string), typeof(string), typeof(bool)} );
      }
      if( replaceMethod != null && !File.Exists( path ) ) {
        File.Create(path).Dispose();
      }
    }

    /// <summary>
    /// Starts a new thread for each action and returns at once; nothing here waits for it or
    /// handles its exceptions.
    /// </summary>
    public static void Run( Action a ) {
      new Thread( delegate() {
        a();
      } ).Start();
    }

    public string readFileData() {
      using( FileStream fs = new FileStream( path, FileMode.Open ) ) {
        using( BinaryReader br = new BinaryReader( fs ) ) {
          // Reads one length-prefixed string, the format BinaryWriter.Write(string) produces in
          // saveFileData; an empty file throws at end of stream.
          return br.ReadString();
        }
      }
    }

    private uint savedVersion;

    // Commits run on their own threads: one write at a time, and an older version never
    // replaces a newer one.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void saveFileData( uint v, string stringData) {
      // Equal versions still write, so repeating a save with the same number succeeds;
      // savedVersion starts at 0.
      if( v < savedVersion ) {
        return;
      }
      savedVersion = v;
      // Version 7, for example, writes to the target path plus _tmp_7, so each version has its own
      // temp file.
      string tpath = path + "_tmp_" + v;
      File.Delete( tpath );

      using( FileStream fs = new FileStream( tpath, FileMode.OpenOrCreate ) ) {
        using( BinaryWriter bw = new BinaryWriter( fs ) ) {
          bw.Write( stringData );
        }
      }

      // Replace needs a file to replace; a missing one is written by the move below, which keeps
      // the old file until the new one takes its place. A failure reaches the caller, and the new
      // data stays in the temp file.
      if(replaceMethod != null && File.Exists( path )) {
        string backupPath = tpath + "_b";

        try {
          replaceMethod.Invoke( null, new object[]{tpath, path, backupPath, true} );
        } finally {
          File.Delete( backupPath );
        }
      } else {
        File.Move( tpath, path, true );
      }
    }

    // Keeps a copy of a file with data that could not be read, before a save replaces it; a new,
    // empty file has none, and an earlier copy is not overwritten.
    public void keepUnreadFile() {
      string keepPath = path + "_unread";
      if( File.Exists( path ) && new FileInfo( path ).Length > 0 && !File.Exists( keepPath ) ) {
        File.Copy( path, keepPath );
      }
    }
  }
}
