// Stand-in for the Android platform used to run the app off-phone: the phone's shared storage
// (one folder of this machine, StandIn.Phone.StorageRoot) as the Storage Access Framework shows it:
// Android.Net.Uri, content URIs of the external storage provider, DocumentFile, ContentResolver
// streams and file descriptors, persisted URI permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Content;
using StandIn;

namespace Android.Net
  {
  public class Uri
    {
    readonly string text;

    Uri (string text)
      {
      this.text = text;
      int colon = text.IndexOf(':');
      int slash = text.IndexOf('/');
      string rest = text;
      if (colon > 0 && (slash < 0 || colon < slash))
        rest = text.Substring(colon + 1);
      if (rest.StartsWith("//"))
        {
        int end = rest.IndexOfAny(new[] { '/', '?', '#' }, 2);
        Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
        rest = end < 0 ? "" : rest.Substring(end);
        }
      int query = rest.IndexOfAny(new[] { '?', '#' });
      EncodedPath = query < 0 ? rest : rest.Substring(0, query);
      }

    public static Uri Parse (string uriString)
      {
      if (uriString == null)
        throw new ArgumentNullException(nameof(uriString));
      return new Uri(uriString);
      }

    public string Authority { get; }
    internal string EncodedPath { get; }

    // The path's segments, each decoded.
    internal string[] PathSegments
      {
      get
        {
        string[] parts = EncodedPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
          parts[i] = Decode(parts[i]);
        return parts;
        }
      }

    public override string ToString ()
      {
      return text;
      }

    public override bool Equals (object obj)
      {
      return obj is Uri other && other.text == text;
      }

    public override int GetHashCode ()
      {
      return text.GetHashCode();
      }

    // Android's Uri.encode: all but letters, digits and _-!.~'()* are percent-encoded as UTF-8.
    internal static string Encode (string s)
      {
      StringBuilder sb = new StringBuilder();
      foreach (byte b in Encoding.UTF8.GetBytes(s))
        {
        char c = (char)b;
        if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "_-!.~'()*".IndexOf(c) >= 0)
          sb.Append(c);
        else
          sb.Append('%').Append(b.ToString("X2"));
        }
      return sb.ToString();
      }

    internal static string Decode (string s)
      {
      return System.Uri.UnescapeDataString(s);
      }
    }
  }

namespace StandIn
  {
  // Document URIs of the external storage provider and the files they name under Phone.StorageRoot.
  // A document id is "primary:" followed by the path under the storage root ("primary:Documents/PlantRecorder").
  internal static class Storage
    {
    internal const string Authority = "com.android.externalstorage.documents";
    const string PrimaryRoot = "primary";

    static string Segment (Android.Net.Uri uri, int index)
      {
      string[] segments = uri.PathSegments;
      return segments.Length > index ? segments[index] : null;
      }

    // Tree document id of a tree URI (content://.../tree/ID[/document/ID2]); null for other URIs.
    internal static string TreeId (Android.Net.Uri uri)
      {
      return uri.Authority == Authority && Segment(uri, 0) == "tree" ? Segment(uri, 1) : null;
      }

    // Document id of a document URI (.../tree/ID/document/ID2 or .../document/ID2); null for other URIs.
    internal static string DocumentId (Android.Net.Uri uri)
      {
      if (uri.Authority != Authority)
        return null;
      if (Segment(uri, 0) == "tree")
        return Segment(uri, 2) == "document" ? Segment(uri, 3) : null;
      return Segment(uri, 0) == "document" ? Segment(uri, 1) : null;
      }

    internal static Android.Net.Uri DocumentUriUsingTree (string treeId, string documentId)
      {
      return Android.Net.Uri.Parse("content://" + Authority + "/tree/" + Android.Net.Uri.Encode(treeId)
                                   + "/document/" + Android.Net.Uri.Encode(documentId));
      }

    internal static string ChildId (string parentId, string name)
      {
      return parentId.EndsWith(":") ? parentId + name : parentId + "/" + name;
      }

    internal static bool IsWithin (string documentId, string treeId)
      {
      return documentId == treeId || documentId.StartsWith(ChildId(treeId, ""));
      }

    // The file or folder a document id names.
    internal static string FilePath (string documentId)
      {
      int colon = documentId.IndexOf(':');
      if (colon < 0 || documentId.Substring(0, colon) != PrimaryRoot || Phone.StorageRoot == null)
        throw new FileNotFoundException("No root for " + documentId);
      string relative = documentId.Substring(colon + 1).Trim('/');
      string root = System.IO.Path.GetFullPath(Phone.StorageRoot);
      string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relative));
      if (path != root && !path.StartsWith(root.TrimEnd('/') + "/"))
        throw new FileNotFoundException("Not under the storage root: " + documentId);
      return path;
      }

    internal static List<UriPermission> Persisted { get { return Phone.Keep<List<UriPermission>>("PersistedUriPermissions"); } }

    // True when a persisted permission of the URI's tree allows reading (or writing).
    internal static bool Granted (Android.Net.Uri uri, bool write)
      {
      string treeId = TreeId(uri);
      if (treeId == null)
        return false;
      // Only persisted grants count, so a URI the picker returned cannot be opened until
      // TakePersistableUriPermission is called, unlike the phone, where the result intent's
      // temporary grant already allows access.
      foreach (UriPermission permission in Persisted)
        if (TreeId(permission.Uri) == treeId && (write ? permission.IsWritePermission : permission.IsReadPermission))
          return true;
      return false;
      }

    // The file a content URI names, after the checks the provider makes; throws as the phone does.
    internal static string Resolve (Android.Net.Uri uri, bool write)
      {
      string treeId = TreeId(uri);
      string documentId = DocumentId(uri) ?? treeId;
      if (treeId == null || documentId == null)
        throw new FileNotFoundException("No content provider for " + uri);
      if (!IsWithin(documentId, treeId))
        throw new System.Security.SecurityException("Document " + documentId + " is not a descendant of " + treeId);
      if (!Granted(uri, write))
        throw new System.Security.SecurityException("Permission Denial: no " + (write ? "write" : "read") + " permission for " + uri);
      return FilePath(documentId);
      }
    }
  }

namespace Android.Content
  {
  public class UriPermission
    {
    internal UriPermission (Android.Net.Uri uri, bool read, bool write)
      {
      Uri = uri;
      IsReadPermission = read;
      IsWritePermission = write;
      }

    public Android.Net.Uri Uri { get; }
    public bool IsReadPermission { get; internal set; }
    public bool IsWritePermission { get; internal set; }
    }

  public class ContentResolver
    {
    // Persisted permissions last for the device's run (StandIn.Phone.Reset forgets them).
    public IList<UriPermission> PersistedUriPermissions { get { return new List<UriPermission>(Storage.Persisted); } }

    /// <summary>
    /// Any URI is accepted here, unlike Android, which throws SecurityException when no persistable
    /// grant was given for that URI.
    /// </summary>
    public void TakePersistableUriPermission (Android.Net.Uri uri, ActivityFlags modeFlags)
      {
      bool read = modeFlags.HasFlag(ActivityFlags.GrantReadUriPermission);
      bool write = modeFlags.HasFlag(ActivityFlags.GrantWriteUriPermission);
      if (!read && !write)
        throw new ArgumentException("Requested flags 0x" + ((int)modeFlags).ToString("x") + ", but only read and write are allowed");
      foreach (UriPermission permission in Storage.Persisted)
        {
        if (permission.Uri.Equals(uri))
          {
          permission.IsReadPermission |= read;
          permission.IsWritePermission |= write;
          return;
          }
        }
      Storage.Persisted.Add(new UriPermission(uri, read, write));
      }

    public Stream OpenInputStream (Android.Net.Uri uri)
      {
      string path = Storage.Resolve(uri, false);
      return new FileStream(path, FileMode.Open, FileAccess.Read);
      }

    public Stream OpenOutputStream (Android.Net.Uri uri, string mode)
      {
      return Open(uri, mode, 4096);
      }

    public Android.OS.ParcelFileDescriptor OpenFileDescriptor (Android.Net.Uri uri, string mode)
      {
      return new Android.OS.ParcelFileDescriptor(new Java.IO.FileDescriptor(Open(uri, mode, 0)));
      }

    // Modes as ParcelFileDescriptor.parseMode reads them: r, w, wt, wa, rw, rwt. The document must exist.
    static FileStream Open (Android.Net.Uri uri, string mode, int bufferSize)
      {
      bool write = mode != "r";
      string path = Storage.Resolve(uri, write);
      if (!File.Exists(path))
        throw new FileNotFoundException("Missing file for " + uri + " at " + path);
      switch (mode)
        {
        case "r":
          return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize);
        case "w":
        case "wt":
          return new FileStream(path, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite, bufferSize);
        case "wa":
          return new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, bufferSize);
        case "rw":
          return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, bufferSize);
        case "rwt":
          return new FileStream(path, FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite, bufferSize);
        default:
          throw new ArgumentException("Bad mode: " + mode);
        }
      }
    }
  }

namespace Android.OS
  {
  public sealed class ParcelFileDescriptor : Java.Lang.Object
    {
    internal ParcelFileDescriptor (Java.IO.FileDescriptor fd)
      {
      FileDescriptor = fd;
      }

    public Java.IO.FileDescriptor FileDescriptor { get; }

    public void Close ()
      {
      FileDescriptor.Dispose();
      }

    protected override void Dispose (bool disposing)
      {
      Close();
      }
    }
  }

namespace AndroidX.DocumentFile.Provider
  {
  // A document of a tree the user picked: a folder or a file under Phone.StorageRoot.
  public class DocumentFile
    {
    readonly string treeId;
    string documentId;

    DocumentFile (string treeId, string documentId)
      {
      this.treeId = treeId;
      this.documentId = documentId;
      }

    public static DocumentFile FromTreeUri (Context context, Android.Net.Uri treeUri)
      {
      string treeId = Storage.TreeId(treeUri);
      if (treeId == null)
        throw new ArgumentException("Invalid URI: " + treeUri);
      string documentId = Storage.DocumentId(treeUri) ?? treeId;
      return new DocumentFile(treeId, documentId);
      }

    public Android.Net.Uri Uri { get { return Storage.DocumentUriUsingTree(treeId, documentId); } }

    public string Name
      {
      get
        {
        string path = PathOrNull(false);
        return path != null && Exists(path) ? System.IO.Path.GetFileName(path.TrimEnd('/')) : null;
        }
      }

    static bool Exists (string path)
      {
      return File.Exists(path) || Directory.Exists(path);
      }

    // The file behind this document, or null when the provider refuses (no permission, outside the tree).
    string PathOrNull (bool write)
      {
      try
        {
        return Storage.Resolve(Uri, write);
        }
      catch (Exception)
        {
        return null;
        }
      }

    string FolderPath ()
      {
      string path = Storage.Resolve(Uri, false);
      if (!Directory.Exists(path))
        throw new FileNotFoundException("Not a folder: " + Uri);
      return path;
      }

    public bool CanRead ()
      {
      string path = PathOrNull(false);
      return path != null && Exists(path);
      }

    public bool CanWrite ()
      {
      string path = PathOrNull(true);
      return path != null && Exists(path);
      }

    public DocumentFile[] ListFiles ()
      {
      // This throws when the document is not a readable folder; Android's DocumentFile.listFiles
      // catches such failures and returns an empty array.
      string folder = FolderPath();
      List<DocumentFile> children = new List<DocumentFile>();
      foreach (string entry in Directory.GetFileSystemEntries(folder))
        children.Add(new DocumentFile(treeId, Storage.ChildId(documentId, System.IO.Path.GetFileName(entry))));
      return children.ToArray();
      }

    public DocumentFile FindFile (string displayName)
      {
      foreach (DocumentFile child in ListFiles())
        if (child.Name == displayName)
          return child;
      return null;
      }

    // Creates an empty file; a name already taken becomes "name (1).ext", "name (2).ext"... as the provider does.
    public DocumentFile CreateFile (string mimeType, string displayName)
      {
      // A refused permission throws here, where Android's DocumentFile.createFile returns null;
      // mimeType is not used.
      string folder = Storage.Resolve(Uri, true);
      if (!Directory.Exists(folder))
        return null;
      string name = displayName;
      string stem = System.IO.Path.GetFileNameWithoutExtension(displayName);
      string extension = System.IO.Path.GetExtension(displayName);
      for (int n = 1; Exists(System.IO.Path.Combine(folder, name)); n++)
        {
        if (n > 32)
          return null;
        name = stem + " (" + n + ")" + extension;
        }
      File.WriteAllBytes(System.IO.Path.Combine(folder, name), new byte[0]);
      return new DocumentFile(treeId, Storage.ChildId(documentId, name));
      }

    public bool Delete ()
      {
      string path = PathOrNull(true);
      if (path == null)
        return false;
      if (File.Exists(path))
        File.Delete(path);
      else if (Directory.Exists(path))
        Directory.Delete(path, true);
      else
        return false;
      return true;
      }

    public bool RenameTo (string displayName)
      {
      string path = PathOrNull(true);
      if (path == null || !Exists(path) || documentId == treeId)
        return false;
      string target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), displayName);
      if (Exists(target))
        return false;
      if (File.Exists(path))
        File.Move(path, target);
      else
        Directory.Move(path, target);
      documentId = documentId.Substring(0, documentId.Length - System.IO.Path.GetFileName(path).Length) + displayName;
      return true;
      }
    }
  }
