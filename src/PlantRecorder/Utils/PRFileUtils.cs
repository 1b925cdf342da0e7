/*
 * Copies files into a user-chosen document tree, taking the source either from bundled app assets
 * or from another file in that same tree, and renames or deletes earlier copies using a shared
 * name prefix. A failed copy returns false (an error while copying is also reported through
 * LogFile), while the backup and delete helpers swallow errors silently. The XML helpers run in
 * order: OpenXMLFile builds a tab-indented writer over the caller's stream, then WriteXMLHeader
 * writes the declaration and opens the Root element, which the caller later closes.
 */
using AndroidX.DocumentFile.Provider;
using AndroidX.AppCompat.App;
using Android.Net;
using SkiaSharp;
using Java.IO;
using System.Xml;

namespace PlantRecorder.Utils
{
    class PRFileUtils
    {

        public static bool copyFile(AppCompatActivity activity, Android.Net.Uri targetDirUri, string inFileName, string outFileName, string mimeType, bool fromAssets)
        {
            Android.OS.ParcelFileDescriptor pfd = null;
            try
            {
                DocumentFile targetDir = DocumentFile.FromTreeUri(activity.ApplicationContext, targetDirUri);
                if(targetDir.CanWrite())
                {
                    // Mode "wt" opens the new document for writing with truncation.
                    DocumentFile dstFile = targetDir.CreateFile(mimeType, outFileName);
                    pfd = activity.ContentResolver.OpenFileDescriptor(dstFile.Uri, "wt");
                    using(System.IO.Stream inputStream = getStream(activity, targetDir, inFileName, fromAssets))
                    {
                        using(FileOutputStream outputStream = new FileOutputStream(pfd.FileDescriptor))
                        {
                            byte[] outputBytes = new byte[1024];
                            int inSize;

                            // Read returns how many bytes arrived, at most 1024, and 0 at end of
                            // input, so a 2500-byte source is written as 1024, 1024 and then 452
                            // bytes.
                            while((inSize = inputStream.Read(outputBytes)) > 0)
                                outputStream.Write(outputBytes, 0, inSize);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch(System.Exception e)
            {
                LogFile.WriteError("Unable to copy file " + inFileName + "to " + outFileName + ": " + e.Message);
                return false;
            }
            finally
            {
                // The output stream does not own the descriptor, so it is closed here.
                pfd?.Close();
            }
        }


        /// <summary>
        /// Renames the file to tempPrefix plus its name, so Plants.xml becomes _tempPlants.xml.
        /// It returns true only when the file was found, and false on any exception.
        /// </summary>
        public static bool backupExisting(DocumentFile dirDocFile, string fileName)
        {
            try
            {
                DocumentFile targetFile = dirDocFile.FindFile(fileName);
                if(targetFile != null)
                {
                    string tempFileName = tempPrefix + fileName;
                    targetFile.RenameTo(tempFileName);
                    return true;
                }
            }
            catch {}

            return false;
        }

        public static bool deleteExisting(DocumentFile dirDocFile, string fileName, bool temp)
        {
            try
            {
                // With temp set, this removes the copy that backupExisting renamed rather than the
                // original file.
                string newFileName = temp ? (tempPrefix + fileName) : fileName;
                DocumentFile targetFile = dirDocFile.FindFile(newFileName);
                if(targetFile != null)
                {
                    targetFile.Delete();
                    return true;
                }
            }
            catch {}

            return false;
        }

        private static System.IO.Stream getStream(AppCompatActivity activity, DocumentFile dirDoc, string name, bool fromAssets)
        {
            // Without fromAssets, the source is looked up by name in the same directory that the
            // copy is written to.
            if(fromAssets)
                return activity.Assets.Open(name);
            else
                return activity.ContentResolver.OpenInputStream(dirDoc.FindFile(name).Uri);
        }

        // Open an XML file for writing with indentation.
        public static XmlWriter OpenXMLFile(System.IO.Stream outStream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Async = true;
            settings.Indent = true;
            settings.IndentChars = "\t";
            XmlWriter writer = null;
            try
            {
                writer = XmlWriter.Create(outStream, settings);
            }
            catch (System.Exception e)
            {
                string msg = "Unable to open plant list XML file for writing. ";
                LogFile.WriteError(msg + e.Message);
                throw new System.Exception(msg, e);
            }
            return writer;
        }

        // Write the start of an XML file for the document root and header.
        public static void WriteXMLHeader(XmlWriter writer)
        {
            try
            {
                // Passing true writes standalone="yes" in the XML declaration. The Root element
                // stays open for the caller's content.
                writer.WriteStartDocument(true);
                writer.WriteStartElement(null, "Root", null);
            }
            catch (System.Exception e)
            {
                string msg = "Unable to write XML header to file. ";
                LogFile.WriteError(msg + e.Message);
                throw new System.Exception(msg, e);
            }
        }


        private static string tempPrefix = "_temp";
    }
}
