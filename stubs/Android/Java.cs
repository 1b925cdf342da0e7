// Stand-in for the Android platform used to run the app off-phone: the Java types the app names
// (Java.Lang.Object as base of listeners and views, char sequences, Java.IO files and output
// streams over file descriptors, Java.Util.Locale of the phone's language).
using System;

namespace Java.Lang
  {
  public class Object : IDisposable
    {
    public void Dispose ()
      {
      Dispose(true);
      }

    protected virtual void Dispose (bool disposing)
      {
      }
    }

  public interface ICharSequence
    {
    }

  public static class CharSequence
    {
    public static ICharSequence[] ArrayFromStringArray (string[] values)
      {
      if (values == null)
        return null;
      ICharSequence[] sequences = new ICharSequence[values.Length];
      for (int i = 0; i < values.Length; i++)
        sequences[i] = values[i] == null ? null : new TextSequence(values[i]);
      return sequences;
      }
    }

  // A char sequence holding a .NET string; ToString gives the text back.
  internal sealed class TextSequence : Object, ICharSequence
    {
    readonly string text;

    internal TextSequence (string text)
      {
      this.text = text;
      }

    public override string ToString ()
      {
      return text;
      }
    }
  }

namespace Java.IO
  {
  public class File : Java.Lang.Object
    {
    public File (string path)
      {
      Path = path;
      }

    public string Path { get; }
    }

  // An open file of the phone's storage, as ContentResolver.OpenFileDescriptor hands it out.
  public sealed class FileDescriptor : Java.Lang.Object
    {
    internal FileDescriptor (System.IO.FileStream stream)
      {
      Stream = stream;
      }

    internal System.IO.FileStream Stream { get; }

    protected override void Dispose (bool disposing)
      {
      Stream.Dispose();
      }
    }

  // Writes straight through to the descriptor's file (unbuffered, as Java's is); closing it closes the descriptor.
  public class FileOutputStream : Java.Lang.Object
    {
    readonly FileDescriptor fd;

    public FileOutputStream (FileDescriptor fd)
      {
      this.fd = fd ?? throw new ArgumentNullException(nameof(fd));
      }

    public void Write (byte[] buffer)
      {
      Write(buffer, 0, buffer.Length);
      }

    public void Write (byte[] buffer, int offset, int count)
      {
      fd.Stream.Write(buffer, offset, count);
      fd.Stream.Flush();
      }

    public void Close ()
      {
      fd.Dispose();
      }

    protected override void Dispose (bool disposing)
      {
      Close();
      }
    }
  }

namespace Java.Util
  {
  // The phone's language (StandIn.Phone.Locale, e.g. "en-GB").
  public sealed class Locale : Java.Lang.Object
    {
    public enum Category
      {
      Display
      }

    readonly string tag;

    Locale (string tag)
      {
      this.tag = tag;
      }

    public static Locale GetDefault (Category category)
      {
      return new Locale(StandIn.Phone.Locale);
      }

    public string ToLanguageTag ()
      {
      return tag;
      }
    }
  }
