using System;
using System.IO;
using Android.Content;
using SkiaSharp;
using SkiaSharp.Views.Android;
using AndroidX.AppCompat.App;
using AndroidX.DocumentFile.Provider;

using PlantRecorder.Utils;


namespace PlantRecorder
{
    class JPEGPlan : Plan
    {
        private SKBitmap planBitmap;
        private String pathName;

        // -----------------------------------------------

        // New constructor added to work with the Android 
        // Storage Access Framework
        internal JPEGPlan(AppCompatActivity activity, SKCanvasView canvasView, AndroidX.DocumentFile.Provider.DocumentFile dirDoc, String name)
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

            if (srcFile != null)
            {

                try
                { // to open the file within the directory
                    using (Stream planStream = activity.ContentResolver.OpenInputStream(srcFile.Uri))
                    {
                        planBitmap = loadPlan(planStream);
                    }
                }
                catch (Exception e)
                {
                    String msg = "Error opening JPEG file. " + e.Message;
                    LogFile.WriteError(msg);
                    throw new FileNotFoundException(msg);
                }
                // loadPlan returns null if the file is not an image that can be decoded
                if (planBitmap != null)
                {
                    drawingWidth = planBitmap.Width;
                    drawingHeight = planBitmap.Height;
                }
                else
                {
                    String msg = "Error opening JPEG file. " + name + " is not an image that can be read.";
                    LogFile.WriteError(msg);
                    throw new FileNotFoundException(msg);
                }
            }
            else
            {
                String msg = "JPEG file " + name + " does not exist. ";
                LogFile.WriteError(msg);
                throw new FileNotFoundException(msg);
            }
        }

        // ------------

        // Routine for loading a plan stored in a file
        // loadPlan is called by the constructor
        public SKBitmap loadPlan(Stream planStream)
        {
            SKBitmap plan = null;
            try
            {
                plan = SKBitmap.Decode(planStream);
            }
            catch (Exception e)
            {
                String msg = "Error loading bitmap! ";
                LogFile.WriteError(msg + e.Message);
                throw new Exception(msg, e);
            }
            return plan;
        }

        // -----------

        // drawPlan draws the plan onto the given canvas
        public override void drawPlan(SKCanvas canvas)
        {
            // Calculate the upper left and lower right corners of
            // the drawing, taking into account the current scale factor
            // and the current translation
            float left = getTranslationX();
            float right = left + drawingWidth * getCurrentScaleFactor();
            float top = getTranslationY();
            float bottom = top + drawingHeight * getCurrentScaleFactor();

            // This version draws the background plan scaled and translated
            // to the desired location
            // It also draws a border around it
            try
            {
                SKRect srcRect = new SKRect(0, 0, drawingWidth, drawingHeight);
                SKRect destRect = new SKRect(left, top, right, bottom);
                canvas.DrawBitmap(planBitmap, srcRect, destRect);

            }
            catch (Exception e)
            {
                String msg = "Cannot draw JPEG plan: ";
                LogFile.WriteError(msg + e.Message);
                throw new Exception(msg, e);
            }

            try
            {
                using SKPaint blackPaint = new SKPaint();
                blackPaint.Color = SKColors.DarkSlateGray;
                blackPaint.IsStroke = true;
                blackPaint.StrokeWidth = 2;
                canvas.DrawRect(left, top, right - left, bottom - top, blackPaint);

            }
            catch
            {
                // do nothing - it's not a big deal
            }
        }

    }
}
