/*
 * Lets the user calibrate a garden plan: after the plan is loaded and shown, two long presses mark
 * two points, and the user then types the real distance in metres between them. From these the
 * activity works out how many plan points make one metre and saves that through PlantMapping.
 * OnCreate reads the plan file, mapping file and directory URI from the intent, then wires the
 * gesture detector to OnTouchEvent. OnLongPress fills X1/Y1 and X2/Y2 in turn, counted by
 * pointsSoFar, which showSelectedPoints also reads to draw the markers. If the plan or mapping
 * cannot be read, or the distance cannot be parsed, the error is logged and toasted and the task
 * is finished.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DocumentFile.Provider;
using PlantRecorder.Utils;
using Java.IO;
using SkiaSharp.Views.Android;
using SkiaSharp;
using Java.Util;
using System;
using System.Globalization;
using System.IO;
using static Android.Views.View;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;



namespace PlantRecorder
{
    [Activity(Label = "PlantScaleActivity")]
    public class PlantScaleActivity : AppCompatActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Holds either an SVGPlan or a JPEGPlan, chosen in OnCreate; calculatePointsTo1m uses its
        /// getCurrentScaleFactor to turn on-screen distances back into plan points.
        /// </summary>
        internal Plan plan;
        internal SKCanvasView canvasView;
        internal SKPaint markerPaint;
        internal const float markerRadius = 10f;
        internal TextView tvScalingInstructions;
        internal EditText tvDistance;

        /// <summary>
        /// Read from mappingFileName under PRUri in OnCreate and written back to the same file when
        /// the user confirms the new scale.
        /// </summary>
        internal PlantMapping plantToPlanMapping;
        internal string mappingFileName;

        internal Android.Net.Uri PRUri;

        /// <summary>
        /// Starts at the mapping default and is replaced by the value calculatePointsTo1m returns;
        /// it is copied into PlantMapping only when it is greater than zero.
        /// </summary>
        float pointsTo1m = PlantMapping.planScalePointsTo1mDefault;

        GestureDetector gestureDetector;
        /// <summary>
        /// Counts the long presses recorded so far (0, 1 or 2); X1/Y1 hold the first point and
        /// X2/Y2 the second, as the touch event reports them.
        /// </summary>
        int pointsSoFar;
        float X1, X2, Y1, Y2;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.plantscaleactivity);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                Window.AddFlags(WindowManagerFlags.Fullscreen);    // hide the status bar on Android 4.4 and higher

            canvasView = FindViewById<SKCanvasView>(Resource.Id.PlantScaleActivityCanvasView);
            tvScalingInstructions = FindViewById<TextView>(Resource.Id.ScalingInstructions);
            tvDistance = FindViewById<EditText>(Resource.Id.Distance);
            if (canvasView != null)
            {
                markerPaint = new SKPaint();
                markerPaint.Style = SKPaintStyle.Fill;
                markerPaint.Color = SKColors.DarkRed;
            }

            // If the file-type extra is missing, the plan is treated as SVG; PRUri is the
            // directory tree that both the plan and the mapping file are opened through.
            String planPathAndFileName = Intent.GetStringExtra(PlantScaleStrings.PLAN_FILE_NAME);
            mappingFileName = Intent.GetStringExtra(PlantScaleStrings.MAPPING_FILE_NAME);
            PRUri = Android.Net.Uri.Parse(Intent.GetStringExtra(PlantScaleStrings.PR_DIRECTORY_URI));
            bool planFileTypeIsSVG = Intent.GetBooleanExtra(PlantScaleStrings.PLAN_FILE_TYPE_IS_SVG, true);

            try
            {
                // Each failure below returns at once after FinishAndRemoveTask, so no later setup
                // runs against a half-built activity.
                if (planFileTypeIsSVG)
                    plan = new SVGPlan(this, canvasView,
                    DocumentFile.FromTreeUri(ApplicationContext, PRUri), planPathAndFileName);
                else
                    plan = new JPEGPlan(this, canvasView,
                    DocumentFile.FromTreeUri(ApplicationContext, PRUri), planPathAndFileName);
            }
            catch (System.Exception exc)
            {
                string errorString = "PlantScaleActivity: Unable to read plan.";
                LogFile.WriteError(errorString + exc.Message);
                Toast.MakeText(this, errorString, ToastLength.Long).Show();
                this.FinishAndRemoveTask();
                return;
            }

            if (plan != null)
            {
                try
                {
                    // The plan is displayed before the mapping file is read, so the plan is
                    // already on screen when the mapping is loaded.
                    plan.startDisplay();
                }
                catch (System.Exception exc)
                {
                    String errorString = "PlantScaleActivity: Unable to display plan.";
                    LogFile.WriteError(errorString + exc.Message);
                    Toast.MakeText(this, errorString, ToastLength.Long).Show();
                    this.FinishAndRemoveTask();
                    return;
                }

                if (plantToPlanMapping == null)
                {
                    try
                    {
                        plantToPlanMapping = new PlantMapping(this, PRUri, mappingFileName);
                    }
                    catch (System.Exception exc)
                    {
                        String errorString = "PlantScaleActivity: Unable to read Plant Mapping parameters.";
                        LogFile.WriteError(errorString + exc.Message);
                        Toast.MakeText(this, errorString, ToastLength.Long).Show();
                        this.FinishAndRemoveTask();
                        return;
                    }
                }

                // The dialog is shown while setup carries on; its "Next" button only closes it,
                // and long presses work once it is gone.
                DisplayInstructionDialog();

                gestureDetector = new GestureDetector(this, this);
                gestureDetector.IsLongpressEnabled = true;
                pointsSoFar = 0;
                if (tvScalingInstructions != null)
                {
                    tvScalingInstructions.Visibility = ViewStates.Visible;
                    tvScalingInstructions.Text = "Please touch and hold the first point on your plan";
                }
                if (tvDistance != null)
                {
                    // The distance field stays hidden until the second point has been recorded in
                    // OnLongPress.
                    tvDistance.Visibility = ViewStates.Invisible;
                }

            }
            else
            {
                String errorString = "Unable to complete scaling. Could not load plan.";
                LogFile.WriteError(errorString);
                Toast.MakeText(this, errorString, ToastLength.Long).Show();
                this.FinishAndRemoveTask();
            }
        }

        /// <summary>
        /// Shows the opening instructions; pressing "Next" only closes the dialog and changes no
        /// state.
        /// </summary>
        void DisplayInstructionDialog()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.PlantRecorderAlertDialogStyle);
            alert.SetTitle("Scaling plants to plan");
            alert.SetMessage("Please select two points on your plan, for example two corners of your garden, and enter the distance (in metres) between them. \r\n\r\nPress \"Next\" to continue");
            alert.SetPositiveButton("Next",
                delegate (object senderAlert, DialogClickEventArgs args)
                {
                    return;
                });
            alert.Create().Show();

        }

        /// <summary>
        /// "Yes" stores pointsTo1m in PlantMapping, writes the mapping file and finishes the task.
        /// It does this only when the value is positive, so a zero from a failed calculation just
        /// closes the dialog. "No" shows the distance field again so a new distance can be entered.
        /// </summary>
        void DisplayScaleActivityCompleteDialog()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.PlantRecorderAlertDialogStyle);
            alert.SetTitle("Plant scale has been calculated");
            alert.SetMessage("Plant scale will be saved. Please restart the Plant Recorder after closing. Okay to continue?");
            alert.SetPositiveButton("Yes",
                delegate (object senderAlert, DialogClickEventArgs args)
                {

                    if (pointsTo1m > 0)
                    {
                        PlantMapping.planScalePointsTo1m = pointsTo1m;
                        try
                        {
                            plantToPlanMapping.writeMappingFile(this, PRUri, mappingFileName);
                        }
                        catch
                        {
                            // A failed write is logged and shown, but the task is still finished
                            // below, and the new scale is lost.
                            LogFile.WriteError("PlantScaleActivity: Unable to write mapping file " +
                                mappingFileName + "; terminating.");
                            Toast.MakeText(this, "Unable to save plant scale to " + mappingFileName + ".", ToastLength.Long).Show();
                        }
                        this.FinishAndRemoveTask();
                    }
                    return;
                });
            alert.SetNegativeButton("No",
                delegate (object senderAlert, DialogClickEventArgs args)
                {
                    tvDistance.Visibility = ViewStates.Visible;
                });
            alert.Create().Show();
        }

        /// <summary>
        /// Divides the on-screen length between the two points by the plan's current scale factor
        /// to get plan points, then by the metres entered. For example, points (100,100) and
        /// (400,500) are 500 apart; with a scale factor of 2 that is 250 plan points, and over 5 m
        /// that gives 50 points per metre. It returns 0 if an exception is caught.
        /// </summary>
        float calculatePointsTo1m(float distanceInMetres)
        {
            float pointsToOneMetre = 0;
            try
            {
                pointsToOneMetre = (float)Math.Sqrt(Math.Pow(X2 - X1, 2) + Math.Pow(Y2 - Y1, 2)) / plan.getCurrentScaleFactor()
                    / distanceInMetres;
            }
            catch (System.Exception exc)
            {
                string errorString = "Unable to calculate points to 1m. ";
                LogFile.WriteError(errorString);
                Toast.MakeText(this, exc.Message + " " + errorString, ToastLength.Long).Show();
                this.FinishAndRemoveTask();
            }

            return pointsToOneMetre;
        }

        /// <summary>
        /// Draws one marker per recorded point, in the order they were recorded; no marker is drawn
        /// before the first long press.
        /// </summary>
        public void showSelectedPoints(SKPaintSurfaceEventArgs eventArgs)
        {
            var surface = eventArgs.Surface;
            var canvas = surface.Canvas;

            switch (pointsSoFar)
            {
                case 0:
                    return;
                case 1:
                    canvas.DrawCircle(X1, Y1, markerRadius, markerPaint);
                    break;
                case 2:
                    canvas.DrawCircle(X1, Y1, markerRadius, markerPaint);
                    canvas.DrawCircle(X2, Y2, markerRadius, markerPaint);
                    break;
            }


        }

        /// <summary>
        /// Every touch is passed to the gesture detector so it can spot long presses; the
        /// detector's result is not used, and false is returned.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            gestureDetector.OnTouchEvent(e);
            return false;
        }
        /// <summary>
        /// The first long press records point one and the second records point two. Each redraws
        /// the canvas so the markers appear, and updates the prompt.
        /// </summary>
        public void OnLongPress(MotionEvent e)
        {
            float eventXPos = e.GetX(0);       // get x,y position of the long press
            float eventYPos = e.GetY(0);

            switch (pointsSoFar)
            {
                case 0:     // no points have been recorded yet - record first point
                    X1 = eventXPos;
                    Y1 = eventYPos;
                    pointsSoFar += 1;
                    canvasView.Invalidate();
                    tvScalingInstructions.Text = "Please touch and hold the second point on your plan";
                    break;
                case 1:     // first point has been recorded - record second point
                    X2 = eventXPos;
                    Y2 = eventYPos;
                    pointsSoFar += 1;
                    canvasView.Invalidate();

                    // Turning long presses off after the second point keeps pointsSoFar at two.
                    // Because of this, the two tvDistance handlers below are attached only once.
                    gestureDetector.IsLongpressEnabled = false;
                    tvScalingInstructions.Visibility = ViewStates.Invisible;

                    /* create new EditorAction handler for tvDistance */
                    tvDistance.EditorAction += TvDistance_EditorAction;

                    /* create new FocusChange handler for tvDistance - needed to set the numeric-point keyboard display */
                    tvDistance.FocusChange += (sender, p) =>
                    {
                        HandleFocusChange_tvDistance(p.HasFocus, tvDistance);
                    };

                    tvDistance.Visibility = ViewStates.Visible;
                    break;
                default:
                    // Reached only if a long press arrives after two points are already recorded;
                    // the points are left unchanged.
                    LogFile.WriteError("PlantScaleActivity: more than two points selected.");
                    break;
            }
        }
        
        #region unused gestures
        /// <summary>
        /// These remaining gesture callbacks change no state; OnDown returns true and the others
        /// report the gesture as not handled.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return (true);

        }
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return (false);
        }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return (false);
        }
        public void OnShowPress(MotionEvent e)
        {

        }
        public bool OnSingleTapUp(MotionEvent e)
        {
            return (false);
        }
        #endregion

        /// <summary>
        /// Chooses the keyboard when the distance field gains focus. On Android 8 and later it uses
        /// a locale-aware unsigned decimal DigitsKeyListener. On earlier versions the field is
        /// limited to digits plus the culture's decimal separator, but only when that separator is
        /// not "." ; otherwise the field's current key listener is kept.
        /// </summary>
        private void HandleFocusChange_tvDistance(bool hasFocus, EditText view)
        {
            if (hasFocus)
            {
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O) //if Android version 8 or later
                {
                    Java.Util.Locale deviceLocale = Locale.GetDefault(Locale.Category.Display);
                    // choose the Number keyboard. Force it to include the decimal, and force it to exclude negative numbers.
                    view.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(deviceLocale, false, true);
                }
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O) //if Android version 7 or earlier
                {
                    string numDecimalSep = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                    if (numDecimalSep != ".")       // not all devices have a '.' to use to separate decimal places
                    {
                        string altAcceptedChars = "0123456789" + numDecimalSep;

                        // choose the Number keyboard, and force it to exclude negative numbers.
                        view.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(altAcceptedChars);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the Done action, and ignores an empty entry. The text is tidied and then
        /// parsed with the invariant culture, so the culture's decimal separator must already have
        /// been changed to "." by tidyDistanceString. A parse failure ends the activity; a zero or
        /// negative distance only shows a toast and leaves the field open for another try.
        /// </summary>
        private void TvDistance_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                /* get text */
                EditText textBox = (EditText)sender;
                string tidiedDistance = tidyDistanceString(textBox.Text);
                if (tidiedDistance != "")
                {
                    double distance = 0;
                    try
                    {
                        distance = Convert.ToDouble(tidiedDistance, CultureInfo.InvariantCulture);
                    }
                    catch (Exception exc)
                    {
                        String errorString = "Plant Scale Activity: Cannot obtain distance in metres.";
                        LogFile.WriteError(errorString);
                        Toast.MakeText(this, exc.Message + " " + errorString, ToastLength.Long).Show();
                        this.FinishAndRemoveTask();
                        return;
                    }

                    if (distance > 0)       // obtained a valid distance
                    {
                        /* hide keyboard */
                        var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                        // The keyboard is hidden before the field is hidden, so it does not stay
                        // over the plan while the confirmation dialog is shown.
                        imm.HideSoftInputFromWindow(textBox.WindowToken, 0);

                        /* make textBox invisible */
                        textBox.Visibility = ViewStates.Invisible;

                        /* show results to user */
                        string distanceString = string.Format(CultureInfo.CurrentUICulture, "{0:#.0}", distance);
                        Toast.MakeText(this, "Distance between points: " + distanceString + "m", ToastLength.Long).Show();

                        /* save scale values */
                        pointsTo1m = calculatePointsTo1m((float)distance);
                        DisplayScaleActivityCompleteDialog();
                    }
                    else
                    {
                        Toast.MakeText(this, "Invalid distance entered", ToastLength.Long).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Changes the current UI culture's decimal separator to "." so the invariant parse in
        /// TvDistance_EditorAction can read it; with "," as the separator, "1,2" becomes "1.2".
        /// </summary>
        private string tidyDistanceString(string inString)
        {
            /* convert, if necessary, a string with a custom decimal separator
             * into one that can be converted to a double 
             * e.g. "1,2" into "1.2" */

            string customDecimalSep = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            string withStandardDecimalSep = inString.Replace(customDecimalSep, ".");
            int firstDotPlace = withStandardDecimalSep.IndexOf('.');
            if (firstDotPlace != -1)     // there is a dot in the string
            {
                // When there is a second dot, everything from the first dot onward is dropped, so
                // "1.2.3" becomes "1".
                if (withStandardDecimalSep.IndexOf('.', firstDotPlace + 1) != -1)
                    return withStandardDecimalSep.Substring(0, firstDotPlace); // there's more than one dot in this, so
                                                                               // just ignore text after the first
            }
            return withStandardDecimalSep;
        }
    }
}
