/*
 * Displays a garden plan drawing on a SkiaSharp canvas view, fitted to the screen, and handles
 * zooming, scrolling, resetting and screen-to-plan hit tests. startDisplay computes a default
 * scale and centring offsets once, then hooks a paint handler that clears the canvas and calls the
 * virtual drawPlan. On the main-activity path the handler also moves and scales a plant layout so
 * it follows the plan. Scale, translation, screen size and drawing size are static, so all Plan
 * instances share one view state.
 */
using Android.Content;
using Android.Widget;

using AndroidX.AppCompat.App;

using SkiaSharp;
using SkiaSharp.Views.Android;

namespace PlantRecorder
{
	class Plan
	{
		/// <summary>
		/// Screen size is read in pixels and the layout is looked up here. Both go into static
		/// fields, so each new Plan replaces the values stored by the previous one.
		/// </summary>
		internal Plan (AppCompatActivity activity, SKCanvasView canvasView)
		{
			LocalCanvasView = canvasView;
			displayActivity = activity;

			plantLayout = displayActivity.FindViewById<RelativeLayout>(Resource.Id.plantContainerLayout);
			screenWidth = displayActivity.Resources.DisplayMetrics.WidthPixels;
			screenHeight = displayActivity.Resources.DisplayMetrics.HeightPixels;
			displayStarted = false;
		}

		public virtual void drawPlan( SKCanvas canvas)
		{
		}

		/// <summary>
		/// Passing -1 for any argument selects its computed default. The static flag means only the
		/// first call on any instance takes effect, and nothing in this class clears it.
		/// </summary>
		public void startDisplay (float scaleFactor, float translationX, float translationY)
		{
			if (!displayStarted)
			{
				defaultScaleFactor   = getDefaultScale ();
				currentScaleFactor   = scaleFactor    == -1 ? defaultScaleFactor   : scaleFactor;
				PlantMapping.setPlanDefaultScale (defaultScaleFactor);

				defaultTranslationX = getDefaultTranslationX();
				defaultTranslationY = getDefaultTranslationY();
				PlanTranslationX    = translationX == -1 ? defaultTranslationX : translationX;
				PlanTranslationY    = translationY == -1 ? defaultTranslationY : translationY;

				// Invalidate asks the view to repaint, which makes the new handler draw the plan
				// straight away.
				LocalCanvasView.PaintSurface += (sender, eventArgs) => {displayPlanForMainActivity (eventArgs);};
				displayStarted = true;
				LocalCanvasView.Invalidate();
			}
		}

		public void startDisplay ()
		{
			// This overload is used by the PlantScale and allows for scale and translation setup 
			// for the display/scaling of the garden plan 

			if (!displayStarted)
			{
				defaultScaleFactor   = getDefaultScale ();
				currentScaleFactor   = defaultScaleFactor;
				PlantMapping.setPlanDefaultScale (defaultScaleFactor);

				defaultTranslationX = getDefaultTranslationX();
				defaultTranslationY = getDefaultTranslationY();
				PlanTranslationX    = defaultTranslationX;
				PlanTranslationY    = defaultTranslationY;

				// Unlike the other overload, this one does not call Invalidate, so the plan first
				// appears on the view's next repaint.
				LocalCanvasView.PaintSurface += (sender, eventArgs) => {displayPlanForPlantScaleActivity(eventArgs);};
				displayStarted = true;
			}
		} // Plan plantScale display startup

		/// <summary>
		/// This picks the smaller ratio so the whole drawing fits. For example, with a 1080x1920
		/// screen and a 540x1200 drawing, min(2.0, 1.6) gives 1.6. drawingWidth and drawingHeight
		/// must be set before this runs, or the float division yields infinity.
		/// </summary>
		private float getDefaultScale()
		{
			return( System.Math.Min (screenWidth/drawingWidth, screenHeight/drawingHeight) );
		}

		private float getDefaultTranslationX()
		{
			// This centres the fitted drawing. In the same example, (1080 - 540*1.6) / 2 = 108,
			// and for Y, (1920 - 1200*1.6) / 2 = 0.
			return ( (screenWidth - drawingWidth*getDefaultScale()) / 2 );
		}

		private float getDefaultTranslationY()
		{
			return ( (screenHeight - drawingHeight*getDefaultScale()) / 2 );
		}

		/// <summary>
		/// The inverse of scale-then-translate maps a screen point back to plan units. For example,
		/// with scale 2 and translation (100, 50), the screen point (300, 250) maps to (100, 100).
		/// Xout and Yout are written even when the point lies outside the plan.
		/// </summary>
		public bool checkIfInsidePlan( float Xin, float Yin, ref float Xout, ref float Yout)
		{
			// returns true if a particular screen point is within the Plan bitmap's bounds

			SKMatrix planToScreen = new SKMatrix(
					currentScaleFactor,    0 , PlanTranslationX,
					0,    currentScaleFactor , PlanTranslationY,
					0,    0, 1);

			// For this matrix, inversion fails only when the scale is zero. In that case Xout and
			// Yout are left unchanged.
			if (planToScreen.TryInvert (out SKMatrix inverse))
			{
				SKPoint coordOnPlan = inverse.MapPoint(Xin, Yin);

				Xout = coordOnPlan.X;
				Yout = coordOnPlan.Y;

				SKRect planRect = new SKRect(0, 0, drawingWidth, drawingHeight);

				return (planRect.Contains(coordOnPlan));
			}
			else
				return false;
		}

		public void displayPlanForMainActivity (SKPaintSurfaceEventArgs eventArgs)
		{
			displayPlan(eventArgs);

			// The layout is null when the activity has no view with that id. Moves are skipped
			// while a layout pass is pending.
			if ((plantLayout != null) && (! plantLayout.IsLayoutRequested))
			{
				plantLayout.PivotX = 0;
				plantLayout.PivotY = 0;
				// At the default zoom this ratio is 1, so the layout is unscaled. The pivot at (0,
				// 0) makes it grow from its top-left corner, which SetX and SetY then place at the
				// plan's translation.
				plantLayout.ScaleX = currentScaleFactor / defaultScaleFactor;
				plantLayout.ScaleY = currentScaleFactor / defaultScaleFactor;

				plantLayout.SetX (PlanTranslationX);
				plantLayout.SetY (PlanTranslationY);
			}
		}

		/// <summary>
		/// This handler casts the activity to PlantScaleActivity, so it is only valid when the Plan
		/// was built with one.
		/// </summary>
		public void displayPlanForPlantScaleActivity (SKPaintSurfaceEventArgs eventArgs)
		{
			displayPlan(eventArgs);

			((PlantScaleActivity) displayActivity).showSelectedPoints (eventArgs);
		}

		private void displayPlan (SKPaintSurfaceEventArgs eventArgs)
		{
			SKCanvas canvas = eventArgs.Surface.Canvas;
			canvas.Clear();

			// The base drawPlan draws nothing, so without an override the canvas is only cleared.
			drawPlan ( canvas);
		}

		public bool DisplayStarted()
		{
			return ( displayStarted == true);
		}

		public float getTranslationX()
		{
			return PlanTranslationX;
		}

		public float getTranslationY()
		{
			return PlanTranslationY;
		}

		public float getCurrentScaleFactor()
		{
			return currentScaleFactor;
		}

		public float width() { return drawingWidth; }
		public float height() { return drawingHeight; }

		public void zoomIn()
		{
			float oldFactor = currentScaleFactor;
			// The translation is rescaled around the screen centre so that the point under the
			// centre stays put. For example, with screen width 1080 and translation 108, zooming
			// from 1.6 to 2.4 gives (108 - 540) * 1.5 + 540 = -108, and plan x 270 stays at screen
			// x 540.
			currentScaleFactor *= zoomMultiplier;

			PlanTranslationX = ((PlanTranslationX - screenWidth/2) * currentScaleFactor / oldFactor + screenWidth/2);
			PlanTranslationY = ((PlanTranslationY - screenHeight/2) * currentScaleFactor / oldFactor + screenHeight/2);

			LocalCanvasView.Invalidate();
		}

		public void zoomOut()
		{
			float oldFactor = currentScaleFactor;
			// The scale is clamped so it never drops below the fitted default. Once it reaches the
			// default, the ratio is 1 and the translation is left as it was, not re-centred.
			currentScaleFactor = ( (currentScaleFactor/zoomMultiplier) < defaultScaleFactor ? defaultScaleFactor : (currentScaleFactor/zoomMultiplier) );

			PlanTranslationX = ((PlanTranslationX - screenWidth/2) * currentScaleFactor / oldFactor + screenWidth/2);
			PlanTranslationY = ((PlanTranslationY - screenHeight/2) * currentScaleFactor / oldFactor + screenHeight/2);

			LocalCanvasView.Invalidate();
		}

		public void displayReset()
		{
			currentScaleFactor = defaultScaleFactor;
			PlanTranslationX   = defaultTranslationX;
			PlanTranslationY   = defaultTranslationY;

			LocalCanvasView.Invalidate();
		}

		public bool scroll( float moveX, float moveY)
		{
			// Offsets are not bounded, so the plan can be scrolled fully off screen.
			PlanTranslationX += moveX;
			PlanTranslationY += moveY;

			LocalCanvasView.Invalidate();
			return true;
		}

		private readonly SKCanvasView LocalCanvasView;

		private static bool  displayStarted = false;

		private static float defaultScaleFactor   = 1;
		private static float PlanTranslationX = 0;
		private static float PlanTranslationY = 0;
		private static float currentScaleFactor   = 1;

		private static readonly float zoomMultiplier = 1.5f;

		private static float defaultTranslationX = 0;
		private static float defaultTranslationY = 0;

		/// <summary>
		/// These start at 0 and must be given the drawing's size before startDisplay. They also set
		/// the bounds used by checkIfInsidePlan.
		/// </summary>
		protected static float drawingWidth = 0;
		protected static float drawingHeight = 0;

		private static RelativeLayout plantLayout;
		private readonly AppCompatActivity displayActivity;

		// PlantScaleActivity/MainActivity needed for screenWidth/screenHeight - only for centering (default) picture/display
		private static float screenWidth;
		private static float screenHeight;


	}
}
