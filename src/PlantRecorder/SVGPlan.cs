/*
 * Loads a garden plan from an SVG file inside a folder opened through Android's Storage Access
 * Framework, then draws it on a SkiaSharp canvas. The constructor finds the named file in the
 * folder and opens it through the activity's content resolver. loadPlan parses the file, and the
 * constructor keeps the parsed picture and uses its canvas size as the plan's drawing size. A
 * failed lookup, open or parse is logged and rethrown as FileNotFoundException. drawPlan replays
 * the picture under the base plan's current translation and scale, and saves and restores the
 * canvas so that this transform does not carry over to later drawing.
 */
using System;
using System.IO;
using Android.Content;
using SkiaSharp;
using SkiaSharp.Views.Android;
using SkiaSharp.Extended.Svg;
using AndroidX.AppCompat.App;
using AndroidX.DocumentFile.Provider;

using PlantRecorder.Utils;


namespace PlantRecorder
{
    class SVGPlan : Plan
    {
        /// <summary>
        /// Set only when the SVG parses to a picture. Otherwise it stays null and the drawing size
        /// is set to zero.
        /// </summary>
        private SKPicture planPicture;

        // -----------------------------------------------

        // Opens the SVG plan file within the directory of the
        // Android Storage Access Framework
        internal SVGPlan(AppCompatActivity activity, SKCanvasView canvasView, AndroidX.DocumentFile.Provider.DocumentFile dirDoc, String name)
            : base(activity, canvasView)
        {
            DocumentFile srcFile = null;
            try
            {
                srcFile = dirDoc.FindFile(name);
            }
            catch (Exception ex)
            {
                String msg = "File " + name + " does not exist. " + ex.Message;
                LogFile.WriteError(msg);
                throw new FileNotFoundException(msg);
            }

            // FindFile gives null when the folder holds no file of that name, and the else branch
            // below reports that case.
            if (srcFile != null)
            {
                SKSvg svg = null;
                try
                { // to open the file within the directory
                    // The using block closes the stream once loading ends, whether or not loadPlan
                    // throws.
                    using (Stream planStream = activity.ContentResolver.OpenInputStream(srcFile.Uri))
                    {
                        svg = loadPlan(planStream);
                    }
                }
                catch (Exception e)
                {
                    // This also catches the exception that loadPlan rethrows, so a parse error
                    // reaches the caller as a FileNotFoundException as well.
                    String msg = "Error opening SVG file. " + e.Message;
                    LogFile.WriteError(msg);
                    throw new FileNotFoundException(msg);
                }
                // the plan's size is the size of the SVG canvas
                if (svg != null && svg.Picture != null)
                {
                    planPicture = svg.Picture;
                    drawingWidth = svg.CanvasSize.Width;
                    drawingHeight = svg.CanvasSize.Height;
                }
                else
                {
                    drawingWidth = 0;
                    drawingHeight = 0;
                }
            }
            else
            {
                String msg = "SVG file " + name + " does not exist. ";
                LogFile.WriteError(msg);
                throw new FileNotFoundException(msg);
            }
        }

        // ------------

        // Routine for loading a plan stored in a file
        // loadPlan is called by the constructor
        public SKSvg loadPlan(Stream planStream)
        {
            SKSvg svg = new SKSvg();
            try
            {
                svg.Load(planStream);
            }
            catch (Exception e)
            {
                String msg = "Error loading SVG plan! ";
                LogFile.WriteError(msg + e.Message);
                throw new Exception(msg, e);
            }
            return svg;
        }

        // -----------

        // drawPlan draws the plan onto the given canvas,
        // scaled and translated to the desired location
        public override void drawPlan(SKCanvas canvas)
        {
            float scale = getCurrentScaleFactor();

            try
            {
                canvas.Save();
                // Translation comes before scaling, so the offset is in canvas pixels and only the
                // picture's own units are scaled. For example, with scale 2 and translation (10,
                // 0), the SVG point (5, 5) lands at (20, 10).
                canvas.Translate(getTranslationX(), getTranslationY());
                canvas.Scale(scale);
                canvas.DrawPicture(planPicture);
                canvas.Restore();
            }
            catch (Exception e)
            {
                String msg = "Cannot draw SVG plan: ";
                LogFile.WriteError(msg + e.Message);
                throw new Exception(msg, e);
            }
        }

    }
}
