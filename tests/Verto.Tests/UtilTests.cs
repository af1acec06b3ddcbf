/*
 * Crypt must turn a string into different text that decrypts back with the same pass but not with
 * another, in both its legacy and current modes. BGTask must hand back what it last saved, skip a
 * save numbered lower than the one before, and write the file again after it was deleted.
 */
using System;
using System.IO;
using WSA.util;
using Xunit;

public class UtilTests {
  [Fact]
  public void CryptRoundTripsInBothModesAndNeedsTheSamePass() {
    try {
      // Legacy mode is process-wide, so the finally below sets it back to false for later tests
      // even when an assertion throws.
      foreach (bool legacy in new[] { false, true }) {
        Crypt.setLegacyMode(legacy);
        string secret = Crypt.encrypt("stars=500", "pass one");
        Assert.NotEqual("stars=500", secret);
        Assert.Equal("stars=500", Crypt.decrypt(secret, "pass one"));
        string other;
        try {
          other = Crypt.decrypt(secret, "pass two");
        } catch (Exception) {
          // A wrong pass may throw or give other text; null counts as failure too, since it never
          // equals the plain string.
          other = null;
        }
        Assert.NotEqual("stars=500", other);
      }
    } finally {
      Crypt.setLegacyMode(false);
    }
  }

  [Fact]
  public void BGTaskSavesAndReplaces() {
    string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
    Directory.CreateDirectory(dir);
    // Each save and read here uses a new BGTask on the same folder and name, so the data must
    // travel through the file rather than the object.
    new BGTask(dir, "data").saveFileData(1, "first");
    Assert.Equal("first", new BGTask(dir, "data").readFileData());
    new BGTask(dir, "data").saveFileData(2, "second");
    Assert.Equal("second", new BGTask(dir, "data").readFileData());
    BGTask task = new BGTask(dir, "data");
    task.saveFileData(4, "newer");
    // 3 is below the 4 just saved, so "newer" stays.
    task.saveFileData(3, "older");
    Assert.Equal("newer", task.readFileData());
    // A file removed since is written again.
    File.Delete(dir + "data");
    task.saveFileData(5, "again");
    Assert.Equal("again", task.readFileData());
  }
}
