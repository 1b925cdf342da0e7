// Stand-in for the Android platform used to run the app off-phone: SkiaSharp's Android views
// (SKCanvasView, which paints into a raster surface of its size through the main queue) and
// SkiaSharp.Extended.Svg's SKSvg, which hands the SVG on to Svg.Skia.
using System;
using System.IO;
using Android.Content;
using Android.Views;
using StandIn;

namespace SkiaSharp.Views.Android
  {
  public class SKPaintSurfaceEventArgs : EventArgs
    {
    public SKPaintSurfaceEventArgs (SKSurface surface)
      {
      Surface = surface;
      }

    public SKSurface Surface { get; }
    }

  // Paints when its screen is first shown and after each Invalidate: a raster SKSurface of the
  // view's size is made and PaintSurface raised with it.
  public class SKCanvasView : View
    {
    bool paintPosted;

    public SKCanvasView (Context context) : base(context)
      {
      }

    public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

    // Stand-in: the surface of the last paint (what the screen shows), for screenshots.
    public SKSurface PaintedSurface { get; private set; }

    // Stand-in: writes the last painted surface as a PNG; false when nothing has been painted.
    public bool SavePng (string path)
      {
      if (PaintedSurface == null)
        return false;
      using (SKImage image = PaintedSurface.Snapshot())
      using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
      using (FileStream file = File.Create(path))
        data.SaveTo(file);
      return true;
      }

    public override void Invalidate ()
      {
      if (IsAttachedToWindow)
        PostPaint();
      }

    public override ViewStates Visibility
      {
      get { return base.Visibility; }
      set
        {
        base.Visibility = value;
        if (value == ViewStates.Visible && IsAttachedToWindow)
          PostPaint();
        }
      }

    protected internal override void OnAttachedToWindow ()
      {
      base.OnAttachedToWindow();
      PostPaint();
      }

    void PostPaint ()
      {
      if (paintPosted)
        return;
      paintPosted = true;
      Phone.Post(Paint);
      }

    void Paint ()
      {
      paintPosted = false;
      if (!IsShown || Width <= 0 || Height <= 0)
        return;
      SKSurface surface = SKSurface.Create(new SKImageInfo(Width, Height));
      PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface));
      surface.Canvas.Flush();
      PaintedSurface?.Dispose();
      PaintedSurface = surface;
      }
    }
  }

namespace SkiaSharp.Extended.Svg
  {
  // Loads an SVG document into a picture through Svg.Skia; CanvasSize is the document's size.
  public class SKSvg
    {
    global::Svg.Skia.SKSvg loaded;

    public SKPicture Picture { get; private set; }
    public SKSize CanvasSize { get; private set; }

    public SKPicture Load (Stream stream)
      {
      global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();
      SKPicture picture = svg.Load(stream);
      if (picture == null)
        throw new InvalidDataException("The SVG document could not be read.");
      loaded?.Dispose();
      loaded = svg;
      Picture = picture;
      CanvasSize = picture.CullRect.Size;
      return picture;
      }
    }
  }
