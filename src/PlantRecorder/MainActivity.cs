/*
 * The launcher activity loads a garden plan image and its plant list from a storage directory the
 * user picks. It draws the plan on a SkiaSharp canvas and lets the user scroll, zoom, add, paste
 * and move plants, and hide plants by type. OnCreate checks that the licence is accepted, wires up
 * the views and billing, and sets PRdirectoryURI either from shared preferences or from the
 * directory picker, whose answer arrives in OnActivityResult. Once readWriteEnabled is set,
 * OnResume finds the plan first, because its type decides the mapping and plant-list files, and
 * then opens those if no rotation is pending. OnPause writes changed plants and the display state
 * back. The per-type visibility flags and isFabOpen are static, so the nested animator listener
 * can read them, and billing events are passed on as AllPlantsEnabledEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using AndroidX.DocumentFile.Provider;

using SkiaSharp;

using Google.Android.Material.FloatingActionButton;


using InAppBilling;
using PlantRecorder.Utils;
using AndroidX.Core.Content.PM;
using AndroidX.AppCompat.App;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace PlantRecorder
 {

  [Activity(Label = "Plant Recorder", Icon = "@mipmap/icon", MainLauncher = true)]
  public class MainActivity : AndroidX.AppCompat.App.AppCompatActivity, GestureDetector.IOnGestureListener
    {
    /// <summary>
    /// Preference keys. APP_VERSION_KEY and PR_DIRECTORY_URI_KEY live in the default shared
    /// preferences. The display and visibility keys below go to this activity's private
    /// GetPreferences store, so the two groups are read and written separately.
    /// </summary>
    readonly string APP_VERSION_KEY = "appVersionKey";
    readonly string PR_DIRECTORY_URI_KEY = "appURIKey";
    readonly string TREES_ENABLED_KEY = "treesEnabled";
    readonly string SHRUBS_ENABLED_KEY = "shrubsClimbersEnabled";
    readonly string HERBACEOUS_ENABLED_KEY = "herbaceousEnabled";
    readonly string GRASS_ENABLED_KEY = "grassesEnabled";
    readonly string FERNS_ENABLED_KEY = "fernsEnabled";
    readonly string BULBS_ENABLED_KEY = "bulbsEnabled";
    /// <summary>
    /// Zoom and pan saved when the activity pauses. -1 is the default when nothing is stored, and
    /// it is also written back on purpose to discard values that belonged to the sample plan.
    /// </summary>
    readonly string SCALE_KEY = "planScale";
    readonly string TRANSLATION_X_KEY = "planTranslationX";
    readonly string TRANSLATION_Y_KEY = "planTranslationY";
    /// <summary>
    /// True when the last saved zoom and pan belonged to the sample plan.
    /// writeScaleAndTranslationOnExit reads it before overwriting it, to decide whether the stored
    /// view must be reset.
    /// </summary>
    readonly string SAMPLE_FILE_KEY = "usingSamplePlan";

    /// <summary>
    /// File names are built as root + title + extension. For example, PR_ + plan + .svg gives
    /// PR_plan.svg, and PR_ + plants + .xml gives PR_plants.xml. Lookups through checkFileExists
    /// ignore case.
    /// </summary>
    const string cFileNameRoot = "PR_";
    const string cPlanTitle = "plan";
    const string cPlantListTitle = "plants";
    const string cMappingTitle = "mapping";
    const string cFileExtensionSVG = ".svg";
    const string cFileExtensionJPEG = ".jpg";
    const string cFileExtensionXML = ".xml";

    /// <summary>
    /// Sample files that PRFileUtils.copyFile puts into the directory when the user has no files of
    /// their own. The same name is passed as both source and destination.
    /// </summary>
    const string cSamplePlanFileName = "PR_sampleplan.svg";
    const string cSamplePlantListFileName = "PR_sampleplants.xml";
    const string cSampleMappingFileName = "PR_samplemapping.xml";

    /// <summary>
    /// The names as actually stored in the directory. checkFileExists rewrites them with the stored
    /// casing, so later writes reuse the existing file rather than creating a differently cased
    /// one.
    /// </summary>
    string planFilename;
    string plantListFilename;
    string mappingFilename;

    /// <summary>
    /// Tree URI of the chosen directory. It is restored from default preferences in OnCreate, or
    /// set in OnActivityResult, and every file lookup, copy and write below goes through it.
    /// </summary>
    Android.Net.Uri PRdirectoryURI = null;

    /// <summary>
    /// Version code stored by the previous run, or -1 when none was ever stored. OnCreate uses it
    /// to pick the picker's starting folder and message when no directory is saved.
    /// </summary>
    int lastVersion;

    GestureDetector gestureDetector = null;
    /// <summary>
    /// Public setter only. This class reads the flag in OnPause and in the Save menu item, and
    /// clears it only after PlantList.WriteXMLFile has returned without throwing.
    /// </summary>
    public bool plantDataHasChanged { private get; set; }
    /// <summary>
    /// Non-null between startPlantMove and endPlantMove. While it is set, a long press inside the
    /// plan moves this plant instead of opening the action menu.
    /// </summary>
    internal Plant plantBeingMoved = null;

    // objects to be saved on exit
    internal Plan? plan = null;
    internal PlantList? plantList = null;
    internal PlantMapping? plantToPlanMapping = null;

    // layout containing plants; plants will be placed on this
    internal RelativeLayout plantLayout = null;

    // The SkiaSharp canvas on which the plan is drawn
    internal SkiaSharp.Views.Android.SKCanvasView canvasView = null;

    // Storage Permissions
    private static readonly string[] PERMISSIONS_EXTERNAL_STORAGE = {
      Android.Manifest.Permission.ReadExternalStorage,
      Android.Manifest.Permission.WriteExternalStorage
    };

    const int RequestExternalStorageId = 1;
    /// <summary>
    /// Request code for the directory-tree picker. OnActivityResult handles only this code and logs
    /// any other.
    /// </summary>
    public static readonly int REQUEST_CODE_OPEN_DIRECTORY = 2;
    
    /// <summary>
    /// Set only when the stored directory passes both permission checks in OnCreate, or when the
    /// picker returns a directory. Until then OnResume skips all file work.
    /// </summary>
    internal bool readWriteEnabled = false;

    /// <summary>
    /// Scroll events whose X and Y deltas are both at or below this many pixels are treated as
    /// jitter and ignored.
    /// </summary>
    const int minScrollDistance = 2;

    // In App Billing 
    const string productIdDisplayAllPlants = "elrerel.plantrecorder.allplants";
    const string productIdLowPrice = "elrerel.plantrecorder.lowprice";
    PurchaseAdmin purchaseAdmin = null;
    /// <summary>
    /// Becomes true only when PurchaseAdmin reports successful initialisation. Until then OnResume
    /// doesn't refresh purchases, and the buy dialog retries the connection instead of offering a
    /// purchase.
    /// </summary>
    bool billingInitialised = false;

    #region FAB members
    /// <summary>
    /// Static so that the nested FabAnimatorListener can read it when the close animation ends.
    /// OnCreate resets it because a static field outlives the activity instance.
    /// </summary>
    static bool isFabOpen = false;

    FloatingActionButton fabMain = null;
    FloatingActionButton fabTree = null;
    FloatingActionButton fabShrubClimber = null;
    FloatingActionButton fabHerbaceous = null;
    FloatingActionButton fabGrass = null;
    FloatingActionButton fabFern = null;
    FloatingActionButton fabBulb = null;
    /// <summary>
    /// Per-type visibility flags. They are static, default to shown, and are saved and restored
    /// through writePlantsEnabledInfo and readPlantsEnabledInfo. The FAB handlers flip them,
    /// setPlantTypeHidden only clears them, and typeIsShown reads them.
    /// </summary>
    static bool treesEnabled = true;
    static bool shrubsClimbersEnabled = true;
    static bool herbaceousEnabled = true;
    static bool grassesEnabled = true;
    static bool fernsEnabled = true;
    static bool bulbsEnabled = true;
    View bgFabMenu = null;

    // The alpha (transparency) for the FABs that are enabled/disabled
    static readonly float alphaFabEnabled = 1.0f;
    /// <summary>
    /// Disabled FABs are drawn at 0.3 opacity and enabled ones at 1.0. Each change is applied with
    /// a zero-duration animation, so it takes effect at once.
    /// </summary>
    static readonly float alphaFabDisabled = 0.3f;
    #endregion

    // Type of plan file in storage
    planFileType planType = planFileType.PLAN_FILE_TYPE_INVALID;

    #region Event handling - in-app purchases
    // An event raised when the state of the all-plants add-on changes
    public event EventHandler<AllPlantsEnabledEventArgs> AllPlantsEnabledEvent;
    #endregion

    public MainActivity ()
      {
      }

    #region App life-cycle event handlers
    /// <summary>
    /// Runs after OnCreate and again after every return to the activity, including the return from
    /// the directory picker. The plan, mapping and plant list are each opened only while still
    /// null, so a resume after a pause keeps the loaded objects.
    /// </summary>
    protected override void OnResume ()
      {
      // Fixes the thread culture so that culture-sensitive number formatting and parsing on this
      // thread don't follow the device locale, which could use a comma as the decimal separator.
      System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-GB");
      System.Threading.Thread.CurrentThread.CurrentCulture = culture;

      base.OnResume();

      // Purchases are refreshed on each resume, but only after the billing client has reported
      // successful initialisation.
      if (purchaseAdmin != null && billingInitialised)
        {
        purchaseAdmin.UpdatePurchases("inapp");
        }

      if (readWriteEnabled)
        {
        // The version code is stored on every resume that has storage access, so the next OnCreate
        // sees it as lastVersion.
        writeVersionToSharedPrefs();

        // The log file lives in the chosen directory, so it can only be created once access to
        // that directory exists.
        if (!LogFile.Create(PRdirectoryURI, this))
          displayErrorToast("Unable to open log file at " + PRdirectoryURI.ToString());

        #region Open plan file
        if (plan == null)
          {
          // findPlanTypeAndName also fills planFilename with the name as stored. planType then
          // decides the plan class and the mapping and plant-list names used below.
          planType = findPlanTypeAndName(PRdirectoryURI, ref planFilename);
          if (planType != planFileType.PLAN_FILE_TYPE_INVALID)
            {
            try
              {
              plan = openPlanFile(planType, AndroidX.DocumentFile.Provider.DocumentFile.FromTreeUri(ApplicationContext, PRdirectoryURI), planFilename);
              }
            catch (Exception e)
              {
              // A plan that can't be opened ends the task at once, and the mapping and plant-list
              // loading are skipped.
              displayErrorToast(e);
              FinishAndRemoveTask();
              return;
              }
            }
          else
            {
            string msg = "Unable to find valid plan.";
            LogFile.WriteError(msg);
            // The dialog can't be cancelled, and its OK finishes the task. Meanwhile execution
            // continues with plan null, and the plan null checks below skip drawing and the plant
            // list.
            displayErrorDialogAndTerminate(msg, "The PlantRecorder cannot proceed without a valid plan.");
            }
          }
        #endregion

        // A plan wider than it is high asks for landscape, and any other plan asks for portrait.
        // When that means a rotation, the platform recreates the activity, so the rest of the
        // setup is left to the resume of the new instance.
        bool rotationChanged = setScreenRotation();
        if (!rotationChanged)
          {
          if (plantToPlanMapping == null)
            {
            try
              {
              // A mapping failure only raises a toast. plantToPlanMapping stays null and is tried
              // again on a later resume.
              mappingFilename = findMappingFile(PRdirectoryURI, planType);
              plantToPlanMapping = new PlantMapping(this, PRdirectoryURI, mappingFilename);
              }
            catch (Exception e)
              {
              displayErrorToast(e);
              }
            }

          #region Locate map and plant markers and draw
          // This activity's private preferences, where writeScaleAndTranslationOnExit saved the
          // zoom and pan.
          ISharedPreferences prefs = GetPreferences(Android.Content.FileCreationMode.Private);

          // Each value falls back to -1 when nothing is stored. plan.startDisplay receives the -1
          // values unchanged.
          float retrieveScaleFactor = prefs.GetFloat(SCALE_KEY, -1);
          float retrieveTranslationX = prefs.GetFloat(TRANSLATION_X_KEY, -1);
          float retrieveTranslationY = prefs.GetFloat(TRANSLATION_Y_KEY, -1);

          if (plan != null)
            plan.startDisplay(retrieveScaleFactor, retrieveTranslationX, retrieveTranslationY);

          Button buttonZoomIn = FindViewById<Button>(Resource.Id.buttonIdZoomIn);
          // HasOnClickListeners stops the same handler from being added again on every resume.
          if (!buttonZoomIn.HasOnClickListeners)
            buttonZoomIn.Click += zoomInListener;

          Button buttonZoomOut = FindViewById<Button>(Resource.Id.buttonIdZoomOut);
          if (!buttonZoomOut.HasOnClickListeners)
            buttonZoomOut.Click += zoomOutListener;

          Button buttonDisplayReset = FindViewById<Button>(Resource.Id.buttonIdDisplayReset);
          if (!buttonDisplayReset.HasOnClickListeners)
            buttonDisplayReset.Click += displayResetListener;

          // Plant-hiding FABs
          initialiseFABState(fabTree, treesEnabled);
          initialiseFABState(fabShrubClimber, shrubsClimbersEnabled);
          initialiseFABState(fabHerbaceous, herbaceousEnabled);
          initialiseFABState(fabGrass, grassesEnabled);
          initialiseFABState(fabFern, fernsEnabled);
          initialiseFABState(fabBulb, bulbsEnabled);
          #endregion            

          #region Open plant list
          // The plant list loads only once a plan exists. plantListExists tells PlantList whether
          // to read an existing file or to start a new list.
          if (plan != null && plantList == null)
            {
            bool plantListExists = true;

            // Determine file name to use
            plantListFilename = cFileNameRoot + cPlantListTitle + cFileExtensionXML;
            // When the file is found, the name is replaced by the stored casing, for example
            // pr_PLANTS.xml instead of PR_plants.xml.
            if (!checkFileExists(PRdirectoryURI, ref plantListFilename))
              {
              // Cannot find a plant-list file
              if (planType == planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
                {
                // The sample plan pairs with the sample plant list, which is copied in when it is
                // missing. plantListExists stays true because the copied file is then read.
                plantListFilename = cSamplePlantListFileName;
                if (!checkFileExists(PRdirectoryURI, ref plantListFilename))
                  {
                  PRFileUtils.copyFile(this, PRdirectoryURI, cSamplePlantListFileName, cSamplePlantListFileName, "image/xml", true);
                  }
                }
              else
                {
                // A real plan with no plant list starts an empty list under the standard name. The
                // user is told about the ruler option for scaling new plants.
                plantListFilename = cFileNameRoot + cPlantListTitle + cFileExtensionXML;
                plantListExists = false;

                AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
                alert.SetTitle("Starting new plant list");
                alert.SetMessage("If new plants are not in scale with plan, please use scaling facility (ruler symbol in top menu).");
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                });
                Dialog dialog = alert.Create();
                dialog.Show();
                }
              }

            try
              {
              // Any exception while reading the list ends the activity through the terminate
              // dialog.
              plantList = new PlantList(this, PRdirectoryURI, plantListFilename, plantListExists);
              }
            catch
              {
              displayErrorDialogAndTerminate("Unable to read plant list " + plantListFilename, "The PlantRecorder cannot read the plant list. This is likely to be an issue with file access on this device.");
              }

            // The billing client is started only on the resume that loads the plant list, not on
            // later resumes.
            purchaseAdmin.StartBillingClient(this);
            }
          #endregion
          }
        }
      }

    /// <summary>
    /// Builds the UI, restores the saved preferences, sets up billing, and decides whether the
    /// stored directory can be used or the picker must be shown. When the picker is shown, the
    /// first OnResume finds readWriteEnabled false and loads nothing; loading happens on the resume
    /// that follows OnActivityResult.
    /// </summary>
    protected override void OnCreate (Bundle? savedInstanceState)
      {
      System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-GB");
      System.Threading.Thread.CurrentThread.CurrentCulture = culture;

      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.activity_main);

      ISharedPreferences prefs = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(BaseContext);
      // Until the licence is accepted, the intro activity is started and this activity finishes at
      // once, skipping all of the setup below.
      bool licenceAccepted = prefs.GetBoolean("licenceAccepted", false);

      if (!licenceAccepted)
        {
        // Start appintro (license acceptance) the first time the app is launched        
        RunOnUiThread(() => StartActivity(new Intent(this, typeof(AppIntroActivity))));
        Finish();
        return;
        }

      // -1 means no version was ever stored, which OnCreate treats as the first run.
      lastVersion = prefs.GetInt(APP_VERSION_KEY, -1);
      readPlantsEnabledInfo();

      // A stored URI is only a candidate. Its permissions are checked further down before
      // readWriteEnabled is set.
      string? storedPRDirectoryUriString = prefs.GetString(PR_DIRECTORY_URI_KEY, null);
      if (storedPRDirectoryUriString != null)
        PRdirectoryURI = Android.Net.Uri.Parse(storedPRDirectoryUriString);

      // Turn off status bar
      if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
        {
        Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

      AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolBar);
      SetSupportActionBar(toolbar);

      // The activity is both the listener of this detector and the source of its events, through
      // OnTouchEvent.
      gestureDetector = new GestureDetector(this, this);

      fabTree = FindViewById<FloatingActionButton>(Resource.Id.fab_item_trees);
      fabShrubClimber = FindViewById<FloatingActionButton>(Resource.Id.fab_item_shrubs_climbers);
      fabHerbaceous = FindViewById<FloatingActionButton>(Resource.Id.fab_item_herbaceous);
      fabGrass = FindViewById<FloatingActionButton>(Resource.Id.fab_item_grasses);
      fabFern = FindViewById<FloatingActionButton>(Resource.Id.fab_item_ferns);
      fabBulb = FindViewById<FloatingActionButton>(Resource.Id.fab_item_bulbs);
      fabMain = FindViewById<FloatingActionButton>(Resource.Id.fab_main);
      bgFabMenu = FindViewById<View>(Resource.Id.BackdropView);

      fabMain.Click += fabMainClickHandler;
      fabTree.Click += fabTreeClickHandler;
      fabShrubClimber.Click += fabShrubClickHandler;
      fabHerbaceous.Click += fabHerbaceousClickHandler;
      fabGrass.Click += fabGrassClickHandler;
      fabFern.Click += fabFernClickHandler;
      fabBulb.Click += fabBulbClickHandler;

      // Tapping the backdrop behind the open FAB menu closes the menu.
      bgFabMenu.Click += (o, e) => { CloseFabMenu(); };
      // isFabOpen is static, so it is reset here in case an earlier instance left it set to true.
      isFabOpen = false;

      canvasView = FindViewById<SkiaSharp.Views.Android.SKCanvasView>(Resource.Id.skCanvasView);
      plantLayout = FindViewById<RelativeLayout>(Resource.Id.plantContainerLayout);

      // Clean clipboard (clean out left-over plants)
      clipboardClear();

      // setup In-App billing
      purchaseAdmin = new PurchaseAdmin();
      // Registers the one product this activity handles. Its state-change, initialisation and
      // error events are routed to the handlers in the in-app purchase region.
      purchaseAdmin.AddProduct(productIdDisplayAllPlants, "inapp");
      purchaseAdmin.ProductStateChangedEvent += PurchaseAdmin_ProductStateChanged;
      purchaseAdmin.InitialisationCompleteEvent += PurchaseAdmin_InitialisationComplete;
      purchaseAdmin.PurchaseErrorEvent += PurchaseAdmin_PurchaseError;


      // When no directory is stored, lastVersion picks the picker's starting folder and message.
      // -1 starts in Documents; version codes 0 to 33 start in Download; 34 or 35, or anything
      // higher, start in Documents/PlantRecorder with different wording. For example, lastVersion
      // 40 gets the "No valid folder saved" message.
      if (externalStorageAvailableReadWrite())
        {
        // Check for read and write permission
        // The non-obvious case here is when PRDirectoryUri is not null, but we don't have 
        // access permission. This happens when significant time has passed since the last use
        // and apps lose access permission

        if (PRdirectoryURI != null)
          {
          // Both a persisted read grant and a persisted write grant, and a directory that reports
          // read and write access, are required. Otherwise the picker opens at the stored
          // directory so that access can be granted again.
          if (AppHasReadWritePermissions() && dirIsAccessible(PRdirectoryURI))
            readWriteEnabled = true;
          else
            // App has lost access permissions - ask for these
            PRDirectorySelectionDialog(PRdirectoryURI, "The PlantRecorder no longer has permission to access its files.");
          }
        else
          {
          // PR Directory not set

          // First time we have been run?
          if (lastVersion == -1)
            PRDirectorySelectionDialog(getDocumentsUri(), "Please select or create a directory for your PlantRecorder files.");
          else
            {
            // Check if version of the app that has run before
            if (lastVersion < 34)
              PRDirectorySelectionDialog(getDownloadUri(), "Your files are in a folder which will no longer be accessible in Android 11 for security reasons. Please select a new location.");
            // Check if first version of the app to use new directory structure
            else if(lastVersion == 34 || lastVersion == 35)
              PRDirectorySelectionDialog(getPlantRecorderUri(), "Your PlantRecorder files had to move because of changes in Android. They may be in Documents/PlantRecorder.");

            else if (lastVersion > 35)
              PRDirectorySelectionDialog(getPlantRecorderUri(), "No valid folder saved for PlantRecorder. Files may be in Documents\\PlantRecorder.");

            }
          }
        }
      else
        {
        // Nothing to do... Cannot use external storage
        LogFile.WriteError("Unable to access file system. ");
        // Reached for any storage state other than mounted read-write.
        // externalStorageAvailableReadWrite has already logged the reason and shown it as a toast.
        displayErrorDialogAndTerminate("Unable to access file system","The PlantRecorder does not have permission to access the file system on this device.");
        }
      }

    /// <summary>
    /// Builds a starting location for the directory picker. Below Android 10 it is a URI parsed
    /// from the plain path of the public Documents folder, or null when that folder is missing or
    /// an exception occurs. From Android 10 on, the primary volume's initial tree URI has /root/
    /// changed to /document/, and %3ADocuments is appended to turn it into a document URI.
    /// </summary>
    Android.Net.Uri? getDocumentsUri()
      {
      Android.Net.Uri? documentsUri = null;

      if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
        {
        try
          {
          Java.IO.File documentsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
          if(System.IO.Directory.Exists(documentsDir.Path))
            {
            documentsUri = Android.Net.Uri.Parse(documentsDir.Path);
            }
          else
            {
            LogFile.WriteError("Directory " + documentsDir.Path + " does not exist.");
            }
          }
        catch
          {
          LogFile.WriteError("Unable to get access to Documents folder for Android <10");
          }
        }
      else
        {
        Intent intent = ((Android.OS.Storage.StorageManager)ApplicationContext.GetSystemService(Context.StorageService)).PrimaryStorageVolume.CreateOpenDocumentTreeIntent();
        // %3A is an encoded colon, which separates the volume part of a document ID from the
        // folder path after it.
        string scheme = ((Android.Net.Uri)intent.GetParcelableExtra("android.provider.extra.INITIAL_URI")).ToString().Replace("/root/", "/document/");
        string directory = "Documents";
        string uriString = scheme + "%3A" + directory;
        documentsUri = Android.Net.Uri.Parse(uriString);
        }

      return documentsUri;
      }

    /// <summary>
    /// Same construction as getDocumentsUri, but for the Download folder. It is used as the
    /// starting point when the previous run's version code is below 34.
    /// </summary>
    Android.Net.Uri? getDownloadUri()
      {
      Android.Net.Uri? downloadsUri = null;

      if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
        {
        try
          {
          Java.IO.File downloadsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
          if(System.IO.Directory.Exists(downloadsDir.Path))
            {
            downloadsUri = Android.Net.Uri.Parse(downloadsDir.Path);
            }
          else
            {
            LogFile.WriteError("Directory " + downloadsDir.Path + " does not exist.");
            }
          }
        catch
          {
          LogFile.WriteError("Unable to get access to Download folder for Android <10");
          }
        }
      else
        {
        Intent intent = ((Android.OS.Storage.StorageManager)ApplicationContext.GetSystemService(Context.StorageService)).PrimaryStorageVolume.CreateOpenDocumentTreeIntent();
        string scheme = ((Android.Net.Uri)intent.GetParcelableExtra("android.provider.extra.INITIAL_URI")).ToString().Replace("/root/", "/document/");
        string directory = "Download";
        string uriString = scheme + "%3A" + directory;
        downloadsUri = Android.Net.Uri.Parse(uriString);
        }
      return downloadsUri;
      }

    /// <summary>
    /// Same construction, for Documents/PlantRecorder. Below Android 10 it returns null without
    /// logging unless the subfolder exists. From Android 10 on, the slash is encoded as %2F inside
    /// the document ID, and the folder's existence isn't checked.
    /// </summary>
    Android.Net.Uri? getPlantRecorderUri()
      {
      Android.Net.Uri? prUri = null;

      if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
        {
        try
          {
          Java.IO.File documentsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
          string prDirStr = System.IO.Path.Combine(documentsDir.Path, "PlantRecorder");
          if(System.IO.Directory.Exists(prDirStr))
            {
            prUri = Android.Net.Uri.Parse(prDirStr);
            }
          }
        catch
          {
          LogFile.WriteError("Unable to get access to PlantRecorder subdirectory for Android <10");
          }
        }
      else
        {
        Intent intent = ((Android.OS.Storage.StorageManager)ApplicationContext.GetSystemService(Context.StorageService)).PrimaryStorageVolume.CreateOpenDocumentTreeIntent();
        string scheme = ((Android.Net.Uri)intent.GetParcelableExtra("android.provider.extra.INITIAL_URI")).ToString().Replace("/root/", "/document/");
        string directory = "Documents%2FPlantRecorder";
        string uriString = scheme + "%3A" + directory;
        prUri = Android.Net.Uri.Parse(uriString);
        }
      return prUri;
      }

    /// <summary>
    /// Shows an explanation that can't be cancelled; its OK opens the system directory-tree picker,
    /// asking for read and write grants. The choice comes back through OnActivityResult under
    /// REQUEST_CODE_OPEN_DIRECTORY. The starting folder is only a hint and is left out when it is
    /// null.
    /// </summary>
    void PRDirectorySelectionDialog(Android.Net.Uri? startingUri, string message)
      {
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      alert.SetTitle("Choose Plant Recorder directory")
           .SetMessage(message)
           .SetIcon(Resource.Drawable.ic_warning)
           .SetCancelable(false)
           .SetPositiveButton("OK", (senderAlert, args) =>
             {
               Intent selectDirectoryIntent = new Intent(Intent.ActionOpenDocumentTree);
               selectDirectoryIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
               selectDirectoryIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
               if(startingUri!=null)
                  selectDirectoryIntent.PutExtra("android.provider.extra.INITIAL_URI", startingUri);
               StartActivityForResult(selectDirectoryIntent, REQUEST_CODE_OPEN_DIRECTORY);
             });

      Dialog dialog = alert.Create();
      dialog.Show();
      }

    /// <summary>
    /// The plant list is written only when it has changed. If the write throws, the flag stays set,
    /// so a later pause or Save tries again. The visibility flags are saved on every pause, and the
    /// zoom and pan whenever a plan exists.
    /// </summary>
    protected override void OnPause ()
      {
      base.OnPause();

      if (plantDataHasChanged)
        {
        try
          {
          plantList.WriteXMLFile(this, PRdirectoryURI, plantListFilename);
          plantDataHasChanged = false;
          }
        catch (Exception e)
          {
          displayErrorToast(e);
          }
        }


      writePlantsEnabledInfo();
      writeScaleAndTranslationOnExit();      
      }

    /// <summary>
    /// Releases the billing client created in OnCreate. It is null when OnCreate returned early at
    /// the licence check.
    /// </summary>
    protected override void OnDestroy()
      {
        if (purchaseAdmin != null)
          purchaseAdmin.Dispose();
      base.OnDestroy();
      }

    /// <summary>
    /// Back closes the whole task rather than returning to an earlier screen.
    /// </summary>
    public override void OnBackPressed()
      {
      FinishAndRemoveTask();
      base.OnBackPressed();
      }

    protected override void OnStop()
      {
      base.OnStop();
      }

    /// <summary>
    /// Scans every persisted URI grant the app holds. Read and write may come from different
    /// grants, and grants aren't matched against PRdirectoryURI, which is why OnCreate also calls
    /// dirIsAccessible. An empty list gives false.
    /// </summary>
    bool AppHasReadWritePermissions()
      {
      bool permissionIsRead = false, permissionIsWrite = false;

      IList<Android.Content.UriPermission> list = ContentResolver.PersistedUriPermissions;
      for(int i=0; i<list.Count;i++)
        {
        if(list[i].IsReadPermission == true)
          permissionIsRead = true;
        if(list[i].IsWritePermission == true)
          permissionIsWrite = true;
        }

      if(permissionIsRead && permissionIsWrite)
        return true;
      return false;
      }

    /// <summary>
    /// A null URI gives false. Any exception while opening the tree is logged as a warning and also
    /// gives false.
    /// </summary>
    bool dirIsAccessible(Android.Net.Uri? dirUri)
    { 
      if(dirUri != null)
        {
        try
          {
          DocumentFile? df = DocumentFile.FromTreeUri(this, dirUri);
          if (df.CanWrite() && df.CanRead())
            return true;
          return false;
          }
        catch (Exception e)
          {
          LogFile.WriteWarning("Cannot access previously-used directory; " + e.Message);
          return false;
          }
        }
      return false;
    }

    /// <summary>
    /// Stores the installed version code, cast from long to int, in the default preferences. If the
    /// package info can't be read, it returns false and writes nothing.
    /// </summary>
    bool writeVersionToSharedPrefs()
      {
      // Check PlantRecorder version      
      int versionNumber = -1;
      try
        {
        versionNumber = (int) PackageInfoCompat.GetLongVersionCode(PackageManager.GetPackageInfo(PackageName, 0));
        }
      catch
        {
        return false;
        }

      ISharedPreferences prefs = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(BaseContext);
      ISharedPreferencesEditor editor = prefs.Edit();
      editor.PutInt(APP_VERSION_KEY, versionNumber);
      editor.Apply();
      
      return true;
      }

    /// <summary>
    /// planFileName is overwritten at each step. On return it holds either the found name in its
    /// stored casing or the sample name. If copying the sample fails, the method returns INVALID
    /// without showing the install dialog.
    /// </summary>
    planFileType findPlanTypeAndName(Android.Net.Uri planDirectoryUri, ref string planFileName)
      {
      // Find a valid plan file, and return the type
      // Check for svg, jpg and sample svg file - check sample last
      // If none of these exist, copy sample svg file into directory


      // svg
      planFileName = cFileNameRoot + cPlanTitle + cFileExtensionSVG;
      // If a directory holds both PR_plan.svg and PR_plan.jpg, the SVG wins, and the JPEG is never
      // looked at.
      if (checkFileExists(planDirectoryUri, ref planFileName))
        {
        return planFileType.PLAN_FILE_TYPE_SVG;
        }

      // jpg
      planFileName = cFileNameRoot + cPlanTitle + cFileExtensionJPEG;
      if (checkFileExists(planDirectoryUri, ref planFileName))
        {
        return planFileType.PLAN_FILE_TYPE_JPEG;
        }

      // sample svg
      planFileName = cSamplePlanFileName;
      if (checkFileExists(planDirectoryUri, ref planFileName))
        {
        return planFileType.PLAN_FILE_TYPE_SVG_SAMPLE;
        }


      // copy sample svg file to the plan file directory
      planFileName = cSamplePlanFileName;
      if (!PRFileUtils.copyFile(this, planDirectoryUri, planFileName, planFileName, "image/svg+xml", true))
        return planFileType.PLAN_FILE_TYPE_INVALID;
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      alert.SetTitle("Installing sample plan");
      alert.SetMessage("See the Getting-Started Guide for instructions on how to replace the sample plan with your own.");
      alert.SetPositiveButton("OK", (senderAlert, args) =>
      {
      });
      Dialog dialog = alert.Create();
      dialog.Show();

      return planFileType.PLAN_FILE_TYPE_SVG_SAMPLE;
      }

    /// <summary>
    /// The sample plan is an SVG, so it shares SVGPlan. Any other type logs and throws, and
    /// OnResume turns that into a toast followed by finishing the task.
    /// </summary>
    Plan? openPlanFile(planFileType type, AndroidX.DocumentFile.Provider.DocumentFile dirDoc, string fileName)
      {
      Plan? plan = null;

      switch(type)
        {
        case planFileType.PLAN_FILE_TYPE_SVG:
        case planFileType.PLAN_FILE_TYPE_SVG_SAMPLE:
          plan = new SVGPlan(this, canvasView, dirDoc, fileName);
          break;
        case planFileType.PLAN_FILE_TYPE_JPEG:
          plan = new JPEGPlan(this, canvasView, dirDoc, fileName);
          break;
        default:
          string errStr = "openPlanFile() called with invalid file type.";
          LogFile.WriteError(errStr);
          throw new Exception(errStr);
        }

      return plan;
      }

    /// <summary>
    /// Returns the sample mapping name for the sample plan, and PR_mapping.xml otherwise. A missing
    /// sample mapping is copied in first. For a non-sample plan the name is returned whether or not
    /// the file exists, leaving PlantMapping to deal with it.
    /// </summary>
    string findMappingFile(Android.Net.Uri? dirUri, planFileType currentPlanType)
      {
      // As for plan files, check to see if it matches the type of plan file in use
      // If we are using a sample plan, need to extract the mapping file from assets

      string tmpMappingFilename;
      if (currentPlanType == planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
        tmpMappingFilename = cSampleMappingFileName;
      else
        tmpMappingFilename = cFileNameRoot + cMappingTitle + cFileExtensionXML;

      if (!checkFileExists(dirUri, ref tmpMappingFilename) && planType == planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
        {
        // We are using the sample plan, but we don't have the matching mapping xml document
        // Save the file from assets
        PRFileUtils.copyFile(this, PRdirectoryURI, cSampleMappingFileName, cSampleMappingFileName, "image/xml", true);
        tmpMappingFilename = cSampleMappingFileName;
        }

       return tmpMappingFilename;
      }

    /// <summary>
    /// Searches the directory's immediate children by name, ignoring case. On a match, fileName is
    /// rewritten to the stored name. When nothing matches, or when an exception occurs (for example
    /// a null or unreadable tree), it returns false and leaves fileName unchanged.
    /// </summary>
    bool checkFileExists(Android.Net.Uri? uri, ref string fileName)
      {
      try
        {
        AndroidX.DocumentFile.Provider.DocumentFile? dirDoc = DocumentFile.FromTreeUri(ApplicationContext, uri);
        AndroidX.DocumentFile.Provider.DocumentFile[]? contents = dirDoc.ListFiles();

        for (int i = 0; i < contents.Length; i++)
          {
          if (string.Equals(contents[i].Name, fileName, StringComparison.OrdinalIgnoreCase))
            {
            // cache the file name as stored in the directory
            fileName = contents[i].Name;
            return true;
            }
          }
        }
      catch (Exception e)
        {
        LogFile.WriteError("checkFileExists(): Unable to check for file " + fileName + " in " + uri.ToString() + ". " + e.Message);
        return false;
        }

      return false;
      }

    /// <summary>
    /// Returns true only when it has just requested a different orientation. Square plans count as
    /// portrait. For example, an 800 × 600 plan seen in portrait asks for landscape, and a 600 ×
    /// 600 plan seen in landscape asks for portrait. A zero width or height is only logged and
    /// still goes through the comparison.
    /// </summary>
    bool setScreenRotation ()
      {
      bool rotationChanged = false;

      if (plan == null)
        return rotationChanged;

      int planWidth = (int)plan.width();
      int planHeight = (int)plan.height();

      if (planWidth == 0 || planHeight == 0)
        LogFile.WriteError("Plan width or height appear to be 0");

      var orientation = Resources.Configuration.Orientation;
      if (planWidth > planHeight)
        {
        if (orientation == Android.Content.Res.Orientation.Portrait)
          {
          RequestedOrientation = ScreenOrientation.Landscape;
          rotationChanged = true;
          }
        }
      else
        {
        if (orientation == Android.Content.Res.Orientation.Landscape)
          {
          RequestedOrientation = ScreenOrientation.Portrait;
          rotationChanged = true;
          }
        }

      return rotationChanged;
      }

    /// <summary>
    /// Saves the six static visibility flags to private preferences, under the same keys that
    /// readPlantsEnabledInfo reads.
    /// </summary>
    void writePlantsEnabledInfo()
      {
      ISharedPreferences prefs = GetPreferences(Android.Content.FileCreationMode.Private);
      ISharedPreferencesEditor editor = prefs.Edit();

      editor.PutBoolean(TREES_ENABLED_KEY,treesEnabled);
      editor.PutBoolean(SHRUBS_ENABLED_KEY,shrubsClimbersEnabled);
      editor.PutBoolean(HERBACEOUS_ENABLED_KEY,herbaceousEnabled);
      editor.PutBoolean(GRASS_ENABLED_KEY,grassesEnabled);
      editor.PutBoolean(FERNS_ENABLED_KEY,fernsEnabled);
      editor.PutBoolean(BULBS_ENABLED_KEY,bulbsEnabled);

      editor.Apply();
      }

    /// <summary>
    /// Keeps the zoom and pan for the next start. SAMPLE_FILE_KEY defaults to true, so the first
    /// save with the user's own plan writes -1 values instead, just as switching away from the
    /// sample plan does. The sample flag is then set to match the current plan.
    /// </summary>
    void writeScaleAndTranslationOnExit ()
      {

      if (plan != null)
        {
        ISharedPreferences prefs = GetPreferences(Android.Content.FileCreationMode.Private);
        ISharedPreferencesEditor editor = prefs.Edit();

        // If the last run used the sample plan file, and we are no longer using it, then reset the stored scale and translation.
        if (prefs.GetBoolean(SAMPLE_FILE_KEY, true) && planType != planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
          {
          editor.PutFloat(SCALE_KEY, -1.0f);
          editor.PutFloat(TRANSLATION_X_KEY, -1.0f);
          editor.PutFloat(TRANSLATION_Y_KEY, -1.0f);
          }

        else if (plan.DisplayStarted())
          {
          // Values are saved only after the display has started. Otherwise the stored ones are
          // left as they were.
          float scaleFactor = plan.getCurrentScaleFactor();
          editor.PutFloat(SCALE_KEY, scaleFactor);

          float translation = plan.getTranslationX();
          editor.PutFloat(TRANSLATION_X_KEY, translation);
          translation = plan.getTranslationY();
          editor.PutFloat(TRANSLATION_Y_KEY, translation);
          }

        if (planType == planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
          editor.PutBoolean(SAMPLE_FILE_KEY, true);
        else
          editor.PutBoolean(SAMPLE_FILE_KEY, false);

        editor.Apply();
        }
      }
    /// <summary>
    /// Missing keys default to shown. Called in OnCreate; OnResume later styles the FABs from these
    /// flags.
    /// </summary>
    void readPlantsEnabledInfo()
      {
      ISharedPreferences prefs = GetPreferences(Android.Content.FileCreationMode.Private);
      
      treesEnabled = prefs.GetBoolean(TREES_ENABLED_KEY,true);
      shrubsClimbersEnabled = prefs.GetBoolean(SHRUBS_ENABLED_KEY,true);
      herbaceousEnabled = prefs.GetBoolean(HERBACEOUS_ENABLED_KEY,true);
      grassesEnabled = prefs.GetBoolean(GRASS_ENABLED_KEY,true);
      fernsEnabled = prefs.GetBoolean(FERNS_ENABLED_KEY,true);
      bulbsEnabled = prefs.GetBoolean(BULBS_ENABLED_KEY,true);
      }
    #endregion


    #region Plant hiding FAB handling
    /// <summary>
    /// Maps a plant type to the flag of its FAB group. Annual, biennial and perennial plants share
    /// the herbaceous flag, and shrubs and climbers share one flag. Any type not listed is always
    /// shown.
    /// </summary>
    public bool typeIsShown(typeOfPlant plantType)
      {
      switch (plantType)
        {
        case typeOfPlant.PLANT_TYPE_ANNUAL:
        case typeOfPlant.PLANT_TYPE_BIENNIAL:
        case typeOfPlant.PLANT_TYPE_PERENNIAL:
          return herbaceousEnabled;
        case typeOfPlant.PLANT_TYPE_BULB:
          return bulbsEnabled;
        case typeOfPlant.PLANT_TYPE_CLIMBER:
        case typeOfPlant.PLANT_TYPE_SHRUB:
          return shrubsClimbersEnabled;
        case typeOfPlant.PLANT_TYPE_GRASS:
          return grassesEnabled;
        case typeOfPlant.PLANT_TYPE_FERN:
          return fernsEnabled;
        case typeOfPlant.PLANT_TYPE_TREE:
          return treesEnabled;
        default:
          return true;
        }
      }

    /// <summary>
    /// Selected is set to the opposite of the flag, and the alpha is applied with zero duration so
    /// that it shows at once.
    /// </summary>
    void initialiseFABState (FloatingActionButton button, bool plantEnabled)
      {
      button.Selected = !plantEnabled;
      if (plantEnabled)
        button.Animate().SetDuration(0).Alpha(alphaFabEnabled);
      else
        button.Animate().SetDuration(0).Alpha(alphaFabDisabled);
      }
    #endregion


    #region Plant cut, paste and move
    /// <summary>
    /// Replaces the primary clip with an empty plain-text clip whose label is empty.
    /// plantOnClipboard then returns false until a labelled plant clip is placed again.
    /// </summary>
    void clipboardClear ()
      {
      ClipboardManager? clipboard = (ClipboardManager?)GetSystemService(Context.ClipboardService);
      ClipData plantData = ClipData.NewPlainText("", "");
      clipboard.PrimaryClip = plantData;
      }

    /// <summary>
    /// A plant clip is recognised only by its description label. Its content is read by
    /// ActionModeCallback.pastePlantFromClipboard.
    /// </summary>
    bool plantOnClipboard()
      {
      ClipboardManager? clipboard = (ClipboardManager?)GetSystemService(Context.ClipboardService);
      if (clipboard.HasPrimaryClip && clipboard.PrimaryClipDescription.Label == "PlantRecorderPlant")
        {
        return true;
        }
      else
        return false;
      }

    /// <summary>
    /// While this is set, a long press inside the plan calls move on this plant instead of opening
    /// the menu. endPlantMove clears it.
    /// </summary>
    public void startPlantMove (Plant plant)
      {
      plantBeingMoved = plant;
      }

    public void endPlantMove ()
      {
      plantBeingMoved = null;
      }
    #endregion

    /// <summary>
    /// Only hides plants: a type that is already hidden is left alone, whereas the FAB handlers
    /// toggle. Hiding any herbaceous type hides all three, and hiding a shrub or a climber hides
    /// both, which matches typeIsShown. Selected and the toast are not touched here.
    /// </summary>
    public void setPlantTypeHidden (typeOfPlant plantType)
      {
      switch (plantType)
        {
        case typeOfPlant.PLANT_TYPE_ANNUAL:
        case typeOfPlant.PLANT_TYPE_BIENNIAL:
        case typeOfPlant.PLANT_TYPE_PERENNIAL:
          if (herbaceousEnabled)
            {
            herbaceousEnabled = !herbaceousEnabled;
            fabHerbaceous.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_ANNUAL, false);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BIENNIAL, false);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_PERENNIAL, false);
            }
          break;
        case typeOfPlant.PLANT_TYPE_BULB:
          if (bulbsEnabled)
            {
            bulbsEnabled = !bulbsEnabled;
            fabBulb.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BULB, false);
            }
          break;
        case typeOfPlant.PLANT_TYPE_CLIMBER:
        case typeOfPlant.PLANT_TYPE_SHRUB:
          if (shrubsClimbersEnabled)
            {
            shrubsClimbersEnabled = !shrubsClimbersEnabled;
            fabShrubClimber.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_SHRUB, false);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_CLIMBER, false);
            }
          break;
        case typeOfPlant.PLANT_TYPE_GRASS:
          if (grassesEnabled)
            {
            grassesEnabled = !grassesEnabled;
            fabGrass.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_GRASS, false);
            }
          break;
        case typeOfPlant.PLANT_TYPE_FERN:
          if (fernsEnabled)
            {
            fernsEnabled = !fernsEnabled;
            fabFern.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_FERN, false);
            }
          break;
        case typeOfPlant.PLANT_TYPE_TREE:
          if (treesEnabled)
            {
            treesEnabled = !treesEnabled;
            fabTree.Animate().SetDuration(0).Alpha(alphaFabDisabled);
            plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_TREE, false);
            }
          break;
        default:
          break;
        }
      }

    /// <summary>
    /// Only MediaMounted counts as available. Read-only media and every other state log a reason,
    /// show it as a toast and return false.
    /// </summary>
    public bool externalStorageAvailableReadWrite()
      {
      bool storageAvailable;
      string state = Android.OS.Environment.ExternalStorageState;
      string message = "";

      switch (state)
        {
        case Android.OS.Environment.MediaUnmounted:
          message = "Storage state: External storage not accessible";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaEjecting:
          message = "Storage state: Media being ejected; cannot access storage";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaChecking:
          message = "Storage state: Media being checked; try again later";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaNofs:
          message = "Storage state: Storage not formatted";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaRemoved:
        case Android.OS.Environment.MediaBadRemoval:
        case Android.OS.Environment.MediaUnknown:
          message = "Storage state: External storage not accessible";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaUnmountable:
          message = "Storage state: Unable to mount media";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaShared:
          message = "Storage state: Cannot access storage; currently shared via USB";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaMountedReadOnly:
          message = "Storage state: Media mounted read-only; unable to proceed";
          storageAvailable = false;
          break;
        case Android.OS.Environment.MediaMounted:
          storageAvailable = true;
          break;
        default:
          message = "Storage state: Unknown error.";
          storageAvailable = false;
          break;
        }

      if (!storageAvailable)
        {
        LogFile.WriteError(message);
        displayErrorToast(message);
        }

      return storageAvailable;
      }

    #region Event handling - plan operation
    /// <summary>
    /// Handles the directory picker. On success the chosen tree URI is stored in the default
    /// preferences, its grants are made persistable so they survive restarts, and readWriteEnabled
    /// is set for the OnResume that follows. A cancelled or failed pick ends the app through the
    /// terminate dialog; an Ok result with no data changes nothing.
    /// </summary>
    protected override void OnActivityResult (int requestCode, Result resultCode, Intent resultData)
      {
      if (requestCode == REQUEST_CODE_OPEN_DIRECTORY)
        {
        if (resultCode == Result.Ok)
          {
          if (resultData != null)
            {
            PRdirectoryURI = resultData.Data;
            // Only the grant flags actually present on the result are taken as persistable.
            ActivityFlags treeFlags = ActivityFlags.None;

            if (resultData.Flags.HasFlag(ActivityFlags.GrantReadUriPermission))
              treeFlags |= ActivityFlags.GrantReadUriPermission;
            if (resultData.Flags.HasFlag(ActivityFlags.GrantWriteUriPermission))
              treeFlags |= ActivityFlags.GrantWriteUriPermission;

            ContentResolver.TakePersistableUriPermission(PRdirectoryURI, treeFlags);

            ISharedPreferences prefs = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(BaseContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(PR_DIRECTORY_URI_KEY, PRdirectoryURI.ToString());
            editor.Apply();

            readWriteEnabled = true;
            }
          }
        else
          {
          LogFile.WriteError("REQUEST_CODE_OPEN_DIRECTORY: resultCode indicates failure (" + resultCode.ToString() + ")");
          displayErrorDialogAndTerminate("Please select a valid directory","The PlantRecorder cannot proceed without access to file storage.");
          }
        }
      else
        LogFile.WriteError("Unexpected request code: " + requestCode.ToString());
      }
    /// <summary>
    /// The zoom and reset buttons act on the plan directly. They are attached in OnResume after the
    /// plan has been loaded.
    /// </summary>
    private void zoomInListener (object sender, EventArgs e)
      {
      plan.zoomIn();
      }

    private void zoomOutListener (object sender, EventArgs e)
      {
      plan.zoomOut();
      }

    private void displayResetListener (object sender, EventArgs e)
      {
      plan.displayReset();
      }

    /// <summary>
    /// Every touch that reaches the activity is fed to the gesture detector, which calls OnScroll
    /// and OnLongPress. The method returns false whatever the detector did.
    /// </summary>
    public override bool OnTouchEvent (MotionEvent e)
      {
      gestureDetector.OnTouchEvent(e);
      return false;
      }

    /// <summary>
    /// Converts the first pointer's screen position into plan coordinates through
    /// checkIfInsidePlan. Inside the plan, a pending move places the moving plant there; otherwise
    /// a contextual menu opens, offering paste only when a plant was on the clipboard at the time
    /// of the press. Outside the plan only a toast is shown.
    /// </summary>
    public void OnLongPress (MotionEvent e)
      {

      float planXpos = e.GetX(0);
      float planYpos = e.GetY(0);

      bool positionIsInsidePlan;
      float planX = 0, planY = 0;

      positionIsInsidePlan = plan.checkIfInsidePlan(planXpos, planYpos, ref planX, ref planY);

      if (positionIsInsidePlan)
        {      
        if (plantBeingMoved == null)
          {
          if (plantOnClipboard())
            {
            StartActionMode(new ActionModeCallback(this, plantList, true, planX, planY));
            }
          else
            {
            StartActionMode(new ActionModeCallback(this, plantList, false, planX, planY));
            }
          }
        else
          {
          plantBeingMoved.move(planX, planY);
          }
        }
      else
        {
        displayErrorToast("Cannot create plant outside area of plan");
        }
      }
    /// <summary>
    /// Contextual menu opened by a long press on the plan. It keeps the plan coordinates of the
    /// press, so new and pasted plants land at that spot.
    /// </summary>
    class ActionModeCallback : Java.Lang.Object, ActionMode.ICallback
      {

      readonly MainActivity parent;
      readonly PlantList listOfPlants;
      readonly bool pasteEnabled;
      readonly float planX, planY;

      public ActionModeCallback (MainActivity parent, PlantList plantList, bool pasteEnabled, float planX, float planY)
        {
        this.parent = parent;
        this.listOfPlants = plantList;
        this.pasteEnabled = pasteEnabled;
        this.planX = planX;
        this.planY = planY;
        }

      /// <summary>
      /// The hide item is never offered from this menu. Paste is hidden when no plant was on the
      /// clipboard when the menu was created.
      /// </summary>
      public bool OnCreateActionMode (ActionMode mode, IMenu menu)
        {
        mode.MenuInflater.Inflate(Resource.Menu.actionmode_menu, menu);

        IMenuItem hideplantitem = menu.FindItem(Resource.Id.actionModeHidePlant);
        hideplantitem.SetVisible(false);

        if (!pasteEnabled)
          {
          IMenuItem pasteitem = menu.FindItem(Resource.Id.actionModePaste);
          pasteitem.SetVisible(false);
          }

        return true;
        }

      /// <summary>
      /// False tells the framework that the menu needed no changes after creation.
      /// </summary>
      public bool OnPrepareActionMode (ActionMode mode, IMenu menu)
        {
        return false;
        }

      /// <summary>
      /// When newPlant returns false, the buy dialog is shown. Each handled item finishes the
      /// action mode.
      /// </summary>
      public bool OnActionItemClicked (ActionMode mode, IMenuItem item)
        {
        switch (item.ItemId)
          {
          case Resource.Id.actionModePlantNew:
            // create a new plant 
            if (!listOfPlants.newPlant(planX, planY, parent, parent.plantLayout))
              parent.displayBuyAllPlantsDialog();
            mode.Finish();
            return true;
          case Resource.Id.actionModeHidePlant:
            mode.Finish();
            return true;
          case Resource.Id.actionModePaste:
            // paste a cut plant
            pastePlantFromClipboard();
            mode.Finish();
            return true;
          default:
            return false;
          }
        }

      /// <summary>
      /// Reuses the intent stored in the first clip item, adding the press location and the
      /// recreate function code, so that newPlant rebuilds the copied plant at the new spot. The
      /// label is checked again because the clipboard may have changed since the menu opened.
      /// </summary>
      private void pastePlantFromClipboard ()
        {
        ClipboardManager? clipboard = (ClipboardManager?)parent.GetSystemService(Context.ClipboardService);
        if (clipboard.HasPrimaryClip && clipboard.PrimaryClipDescription.Label == "PlantRecorderPlant")
          {
          // extract details from ClipData, add location tags and create new plant with details
          Intent plantDetailsIntent = clipboard.PrimaryClip.GetItemAt(0).Intent;
          if (plantDetailsIntent != null)
            {
            plantDetailsIntent.PutExtra("LocX", planX);
            plantDetailsIntent.PutExtra("LocY", planY);
            plantDetailsIntent.PutExtra("Tag", (int)plantFunctionCodes.PLANT_FUNC_RECREATE);
            if (!listOfPlants.newPlant(plantDetailsIntent, parent, parent.plantLayout))
              parent.displayBuyAllPlantsDialog();
            }          
          }
        }


      public void OnDestroyActionMode (ActionMode mode)
        {
        }
      }

    /// <summary>
    /// The detector's distances are the previous position minus the current one, so they are
    /// negated before plan.scroll. For example, deltas of 1 and 1.5 are dropped as jitter, while 3
    /// and 0 scroll by −3 and 0. The event counts as handled only when plan.scroll returns true.
    /// </summary>
    public bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
      {

      if (plan != null)
        {
        // Scrolling is only allowed when a valid plan is displayed
        // Test to see if gesture is meaningful - distance threshold on gesture in any direction
        if ((Math.Abs(distanceX) > minScrollDistance || Math.Abs(distanceY) > minScrollDistance))
          {
          if (plan.scroll(-distanceX, -distanceY))
            return true;
          }
        }
      return false;
      }

    /// <summary>
    /// The remaining gesture callbacks are unused and report the event as not handled.
    /// </summary>
    public bool OnDown (MotionEvent e)
      {
      return false;
      }

    public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
      {
      return false;
      }

    public void OnShowPress (MotionEvent e)
      {
      }

    public bool OnSingleTapUp (MotionEvent e)
      {
      return false;
      }
    #endregion

    #region Event handling (Menu)
    public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
      {
      MenuInflater.Inflate(Resource.Menu.mainmenu, menu);
      return true;
      }

    /// <summary>
    /// Save writes only when plantDataHasChanged is set, so saving unchanged data shows no toast.
    /// The ruler item asks for confirmation before handing over to PlantScaleActivity. Each help
    /// item shows a HelpDialogFragment with a title, a text and a drawable name.
    /// </summary>
    public override bool OnOptionsItemSelected (IMenuItem item)
      {
      int itemId = item.ItemId;

      if (itemId == Resource.Id.action_Save)
        {
        if (plantDataHasChanged)
          {
          try
            {
            plantList.WriteXMLFile(this, PRdirectoryURI, plantListFilename);
            Toast saveMessage = Toast.MakeText(this, "Plant data saved", ToastLength.Long);
            saveMessage.Show();
            plantDataHasChanged = false;
            }
          catch (Exception e)
            {
            displayErrorToast(e);
            }
          }
        return true;
        }

      if (itemId == Resource.Id.action_Ruler)
        {
        AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
        alert.SetTitle("Changing plant scale");
        alert.SetMessage("You are about to change the scale of all plants relative to the plan. Do you wish to continue?");
        // The scale activity starts only when the plan name, mapping name and directory are all
        // known. Otherwise Continue does nothing. The sample plan is passed as SVG too.
        alert.SetPositiveButton("Continue", (senderAlert, args) =>
        {
          // Start scaling activity 
          if (planFilename != null && mappingFilename != null && PRdirectoryURI != null)
            {
            Intent intent = new Intent(this, typeof(PlantScaleActivity));
            intent.PutExtra(PlantScaleStrings.PLAN_FILE_NAME, planFilename);
            intent.PutExtra(PlantScaleStrings.MAPPING_FILE_NAME, mappingFilename);
            intent.PutExtra(PlantScaleStrings.PR_DIRECTORY_URI, PRdirectoryURI.ToString());

            if (planType == planFileType.PLAN_FILE_TYPE_SVG || planType == planFileType.PLAN_FILE_TYPE_SVG_SAMPLE)
              intent.PutExtra(PlantScaleStrings.PLAN_FILE_TYPE_IS_SVG, true);
            else
              intent.PutExtra(PlantScaleStrings.PLAN_FILE_TYPE_IS_SVG, false);

            FinishAndRemoveTask();
            StartActivity(intent);
            }
        });
        alert.SetNegativeButton("Cancel", (senderAlert, args) =>
        {
        });
        Dialog dialog = alert.Create();
        dialog.Show();

        return true;
        }

      if (itemId == Resource.Id.action_Buy)
        {
        displayBuyAllPlantsDialog();
        return true;
        }

      if (itemId == Resource.Id.action_Support)
        {
        var supportUri = Android.Net.Uri.Parse("https://support.example/plant-recorder/support/");
        var intent = new Intent(Intent.ActionView, supportUri);
        // Without an app able to open the link, StartActivity throws ActivityNotFoundException,
        // which is shown as a toast.
        try
          {
          StartActivity(intent);
          }
        catch(ActivityNotFoundException e)
          {
          displayErrorToast(e);
          }
        return true;
        }

      if (itemId == Resource.Id.help_action_scale)
        {
        // The third argument names a drawable that HelpDialogFragment looks up. The new, paste and
        // hide items all share the help_plant_long_hold image.
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_scaling), GetString(Resource.String.help_text_scaling), "help_scale");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_zooming)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_zooming), GetString(Resource.String.help_text_zooming), "help_zooming");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_scrolling)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_scrolling), GetString(Resource.String.help_text_scrolling), "help_scrolling");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_visibility)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_visibility), GetString(Resource.String.help_text_visibility), "help_visibility");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_plant_info)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_plant_info), GetString(Resource.String.help_text_plant_info), "help_viewing_plant_info");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_plan_long_hold)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_plan_long_hold), GetString(Resource.String.help_text_plan_long_hold), "help_plan_long_hold");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_plan_plant_new)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_plan_plant_new), GetString(Resource.String.help_text_plan_plant_new), "help_plant_long_hold");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_plan_plant_paste)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_plan_plant_paste), GetString(Resource.String.help_text_plan_plant_paste), "help_plant_long_hold");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      if (itemId == Resource.Id.help_action_plant_hide)
        {
        HelpDialogFragment helpFragment = new HelpDialogFragment(GetString(Resource.String.help_title_plan_plant_hide), GetString(Resource.String.help_text_plan_plant_hide), "help_plant_long_hold");
        helpFragment.Show(SupportFragmentManager, "help_fragment");
        return true;
        }

      return base.OnOptionsItemSelected(item);
      }

    #endregion

    /// <summary>
    /// Adds the inner exception's message after a space when there is one, so an outer "Read
    /// failed" with an inner "Access denied" shows "Read failed Access denied".
    /// </summary>
    private void displayErrorToast (Exception ex)
      {
      if (ex.InnerException != null)
        {
        Toast errorToast = Toast.MakeText(this, ex.Message + " " + ex.InnerException.Message, ToastLength.Long);
        errorToast.Show();
        }
      else
        {
        Toast errorToast = Toast.MakeText(this, ex.Message, ToastLength.Long);
        errorToast.Show();
        }
      }
    private void displayErrorToast (string errorString)
      {
      Toast errorToast = Toast.MakeText(this, errorString, ToastLength.Long);
      errorToast.Show();
      }

    #region Listeners - FAB Buttons
    /// <summary>
    /// isFabOpen records whether the type FABs and the backdrop are currently shown.
    /// </summary>
    private void fabMainClickHandler (object sender, EventArgs e)
      {
      if (!isFabOpen)
        ShowFabMenu();
      else
        CloseFabMenu();
      }


    /// <summary>
    /// Each type FAB flips its flag, updates its own alpha, shows or hides the matching plants
    /// through PlantList, and confirms with a short toast. Selected is not updated here, only in
    /// initialiseFABState.
    /// </summary>
    private void fabTreeClickHandler (object sender, EventArgs e)
      {
      treesEnabled = !treesEnabled;

      if (treesEnabled)
        {
        fabTree.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_TREE, true);
        Toast.MakeText(this, "Trees shown", ToastLength.Short).Show();
        }
      else
        {
        fabTree.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_TREE, false);
        Toast.MakeText(this, "Trees hidden", ToastLength.Short).Show();
        }
      }


    /// <summary>
    /// Shrubs and climbers share one flag, as in typeIsShown.
    /// </summary>
    private void fabShrubClickHandler (object sender, EventArgs e)
      {
      shrubsClimbersEnabled = !shrubsClimbersEnabled;

      if (shrubsClimbersEnabled)
        {
        fabShrubClimber.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_SHRUB, true);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_CLIMBER, true);
        Toast.MakeText(this, "Shrubs and climbers shown", ToastLength.Short).Show();
        }
      else
        {
        fabShrubClimber.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_SHRUB, false);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_CLIMBER, false);
        Toast.MakeText(this, "Shrubs and climbers hidden", ToastLength.Short).Show();
        }
      }

    /// <summary>
    /// Annual, biennial and perennial plants share the herbaceous flag.
    /// </summary>
    private void fabHerbaceousClickHandler (object sender, EventArgs e)
      {
      herbaceousEnabled = !herbaceousEnabled;

      if (herbaceousEnabled)
        {
        fabHerbaceous.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_ANNUAL, true);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BIENNIAL, true);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_PERENNIAL, true);
        Toast.MakeText(this, "Herbaceous shown", ToastLength.Short).Show();
        }
      else
        {
        fabHerbaceous.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_ANNUAL, false);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BIENNIAL, false);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_PERENNIAL, false);
        Toast.MakeText(this, "Herbaceous hidden", ToastLength.Short).Show();
        }
      }

    private void fabGrassClickHandler (object sender, EventArgs e)
      {
      grassesEnabled = !grassesEnabled;

      if (grassesEnabled)
        {
        fabGrass.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_GRASS, true);
        Toast.MakeText(this, "Grasses shown", ToastLength.Short).Show();
        }
      else
        {
        fabGrass.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_GRASS, false);
        Toast.MakeText(this, "Grasses hidden", ToastLength.Short).Show();
        }
      }

    private void fabFernClickHandler (object sender, EventArgs e)
      {
      fernsEnabled = !fernsEnabled;

      if (fernsEnabled)
        {
        fabFern.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_FERN, true);
        Toast.MakeText(this, "Ferns shown", ToastLength.Short).Show();
        }
      else
        {
        fabFern.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_FERN, false);
        Toast.MakeText(this, "Ferns hidden", ToastLength.Short).Show();
        }
      }

    private void fabBulbClickHandler (object sender, EventArgs e)
      {
      bulbsEnabled = !bulbsEnabled;

      if (bulbsEnabled)
        {
        fabBulb.Animate().SetDuration(0).Alpha(alphaFabEnabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BULB, true);
        Toast.MakeText(this, "Bulbs shown", ToastLength.Short).Show();
        }
      else
        {
        fabBulb.Animate().SetDuration(0).Alpha(alphaFabDisabled);
        plantList.showPlantsOfType(typeOfPlant.PLANT_TYPE_BULB, false);
        Toast.MakeText(this, "Bulbs hidden", ToastLength.Short).Show();
        }
      }

    /// <summary>
    /// isFabOpen is set before the views are shown. The backdrop is made visible and then fades to
    /// full opacity.
    /// </summary>
    private void ShowFabMenu ()
      {
      isFabOpen = true;
      fabTree.Visibility = ViewStates.Visible;
      fabShrubClimber.Visibility = ViewStates.Visible;
      fabHerbaceous.Visibility = ViewStates.Visible;
      fabGrass.Visibility = ViewStates.Visible;
      fabFern.Visibility = ViewStates.Visible;
      fabBulb.Visibility = ViewStates.Visible;

      bgFabMenu.Visibility = ViewStates.Visible;
      bgFabMenu.Animate().Alpha(1.0f);
      }

    /// <summary>
    /// Only the bulb FAB's animation gets a listener. When that animation ends, FabAnimatorListener
    /// hides the backdrop and all six FABs, but only if isFabOpen is still false, so a menu
    /// reopened during the animation stays visible.
    /// </summary>
    private void CloseFabMenu ()
      {
      isFabOpen = false;
      bgFabMenu.Animate().Alpha(0.0f);
      fabTree.Animate().TranslationY(0);
      fabShrubClimber.Animate().TranslationY(0);
      fabHerbaceous.Animate().TranslationY(0);
      fabGrass.Animate().TranslationY(0);
      fabFern.Animate().TranslationY(0);
      fabBulb.Animate().TranslationY(0).SetListener(new FabAnimatorListener(bgFabMenu, fabTree, fabShrubClimber, fabHerbaceous, fabGrass, fabFern, fabBulb));
      }

    /// <summary>
    /// Hides its views at the end of an animation, but only while the static isFabOpen is false.
    /// </summary>
    class FabAnimatorListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
      {
      readonly View[] viewsToHide;
      public FabAnimatorListener (params View[] viewsToHide)
        {
        this.viewsToHide = viewsToHide;
        }

      public void OnAnimationCancel (Android.Animation.Animator animation)
        {
        }

      public void OnAnimationEnd (Android.Animation.Animator animation)
        {
        if (!isFabOpen)
          {
          foreach (View view in viewsToHide)
            {
            view.Visibility = ViewStates.Gone;
            }
          }
        }

      public void OnAnimationRepeat (Android.Animation.Animator animation)
        {
        }

      public void OnAnimationStart (Android.Animation.Animator animation)
        {
        }
      }
    #endregion


    #region Dialogs
    /// <summary>
    /// Until billing has initialised, the dialog only informs the user and retries
    /// StartBillingClient. After that, its OK starts the purchase of the all-plants product. It is
    /// shown when adding or pasting a plant is refused, and after billing events.
    /// </summary>
    private void displayBuyAllPlantsDialog ()
      {
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      if (!billingInitialised)
        {
        purchaseAdmin.StartBillingClient(this);
        alert.SetTitle("Plant Recorder trial version")
             .SetMessage("The number of plants is limited with this free version. Retrying connection to Play Store.")
             .SetIcon(Resource.Drawable.ic_warning)
             .SetPositiveButton("OK", (senderAlert, args) =>
             {
             });
        }
      else
        {
        alert.SetTitle("Plant Recorder trial version")
             .SetMessage("The number of plants is limited with this free version.")
             .SetIcon(Resource.Drawable.ic_warning)
             .SetPositiveButton("OK", (senderAlert, args) =>
             {
               purchaseAdmin.PurchaseProduct(productIdDisplayAllPlants);
             });
        }
      Dialog dialog = alert.Create();
      dialog.Show();
      }

    private void displayProductThankYouDialog (string message)
      {
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      alert.SetTitle("Thank you for your purchase!")
           .SetMessage(message)
           .SetIcon(Resource.Drawable.ic_warning)
           .SetPositiveButton("OK", (senderAlert, args) =>
           {
           });
      Dialog dialog = alert.Create();
      dialog.Show();
      }

    /// <summary>
    /// A plain error dialog that leaves the activity running, unlike
    /// displayErrorDialogAndTerminate.
    /// </summary>
    private void displayErrorDialog (string title, string message)
      {
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      alert.SetTitle(title)
           .SetMessage(message)
           .SetIcon(Resource.Drawable.ic_error)
           .SetPositiveButton("OK", (senderAlert, args) =>
           {
           });
      Dialog dialog = alert.Create();
      dialog.Show();
      }

    /// <summary>
    /// Back and outside taps can't dismiss it, so the only way out is OK, which finishes and
    /// removes the task.
    /// </summary>
    private void displayErrorDialogAndTerminate (string title, string message)
      {
      AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialogTheme);
      alert.SetTitle(title)
           .SetMessage(message)
           .SetIcon(Resource.Drawable.ic_warning)
           .SetCancelable(false)
           .SetPositiveButton("OK", (senderAlert, args) =>
           {
             FinishAndRemoveTask();
           });
      Dialog dialog = alert.Create();
      dialog.Show();
      }
    #endregion


    #region In-app purchase handling
    /// <summary>
    /// Only the all-plants product is handled. State changes for other ids are logged and dropped.
    /// </summary>
    private void PurchaseAdmin_ProductStateChanged (object sender, ProductStateChangedEventArgs e)
      {
      if (e.Id == productIdDisplayAllPlants)
        AllPlantsStateChanged(e.ProductState, e.InformUser);
      else
        LogFile.WriteError("Received state change for unknown product: " + e.Id);
      }

    /// <summary>
    /// Purchased and NotPurchased reach AllPlantsEnabledEvent subscribers as true and false, and
    /// NotPurchased also offers the purchase again. BeingPurchased is reported as a failed purchase
    /// only when tellUser is set, Pending always shows an information dialog, and any other state
    /// is only logged.
    /// </summary>
    private void AllPlantsStateChanged (OneTimeProduct.ProductState newState, bool tellUser)
      {
      AllPlantsEnabledEventArgs args = null;

      switch (newState)
        {
        case OneTimeProduct.ProductState.Purchased:
          args = new AllPlantsEnabledEventArgs(true);
          RaiseAllPlantsEnabledEvent(args);
          if (tellUser)
            displayProductThankYouDialog("The Plant Recorder will display all your plants from now on.");
          break;
        case OneTimeProduct.ProductState.NotPurchased:
          args = new AllPlantsEnabledEventArgs(false);
          RaiseAllPlantsEnabledEvent(args);
          displayBuyAllPlantsDialog();
          break;
        case OneTimeProduct.ProductState.BeingPurchased:
          if (tellUser)
            displayErrorDialog("Purchase failed", "Maybe there is a network issue?");
          break;
        case OneTimeProduct.ProductState.Pending:
          displayErrorDialog("Purchase pending", "Once your purchase has completed, you will be able to add more plants to the Plant Recorder.");
          break;
        case OneTimeProduct.ProductState.Uninitialised:
          LogFile.WriteError("Main Activity: unexpected product state \"Uninitialised\".");
          break;
        default:
          LogFile.WriteError("Main Activity: unknown product state.");
          break;
        }
      }

    /// <summary>
    /// On success, billingInitialised is set, purchases are refreshed, and the buy dialog is shown
    /// unless the product is already purchased. On failure, billingInitialised stays false, so
    /// later buy dialogs retry the connection.
    /// </summary>
    private void PurchaseAdmin_InitialisationComplete (object sender, BillingInitCompleteEventArgs e)
      {
      if (e.InitOK)
        {
        billingInitialised = true;
        purchaseAdmin.UpdatePurchases("inapp");
        if (purchaseAdmin.GetProductState(productIdDisplayAllPlants) != OneTimeProduct.ProductState.Purchased)
          displayBuyAllPlantsDialog();
        }
      else
        {
        displayErrorDialog("ERROR", e.InitErrorMsg + " The Plant Recorder will run without any add-ons.");
        }
      }

    /// <summary>
    /// An OK code for the all-plants product is ignored. Error events for other ids are both logged
    /// and shown.
    /// </summary>
    private void PurchaseAdmin_PurchaseError (object sender, PurchaseErrorEventArgs e)
      {
      if (e.Id == productIdDisplayAllPlants)
        {
        if (e.ErrorCode != ErrorCode.OK)
          handlePurchaseError_AllPlants(e.ErrorCode);
        }
      else
        {
        LogFile.WriteError("Received purchase-error event for unknown product: " + PurchaseErrors.ToString(e.ErrorCode));
        displayErrorDialog("Unable to make purchases", PurchaseErrors.ToString(e.ErrorCode));
        }
      }

    /// <summary>
    /// ItemAlreadyOwned is only logged. ServiceDisconnected and UserCancelled show nothing.
    /// LogicError is both shown and logged, and unlisted codes are handled the same way.
    /// </summary>
    private void handlePurchaseError_AllPlants (ErrorCode error)
      {
      switch (error)
        {
        case ErrorCode.PlayStoreAppError:
        case ErrorCode.NetworkError:
          displayErrorDialog("Purchase error", PurchaseErrors.ToString(error));
          break;
        case ErrorCode.VerificationError:
          displayErrorDialog("Purchase error", "The purchase failed verification.");
          break;
        case ErrorCode.ItemAlreadyOwned:
          LogFile.WriteError(PurchaseErrors.ToString(error));
          break;
        case ErrorCode.LogicError:
          displayErrorDialog("Purchase error", PurchaseErrors.ToString(error));
          LogFile.WriteError("All-plants product: ItemNotOwned or DeveloperError");
          break;
        case ErrorCode.ServiceDisconnected:
        case ErrorCode.UserCancelled:
          break;
        default:
          displayErrorDialog("Purchase error", PurchaseErrors.ToString(error));
          LogFile.WriteError(PurchaseErrors.ToString(error));
          break;
        }
      }

    /// <summary>
    /// Calls any subscribers on the calling thread. With no subscribers, nothing happens.
    /// </summary>
    protected virtual void RaiseAllPlantsEnabledEvent (AllPlantsEnabledEventArgs e)
      {
      AllPlantsEnabledEvent?.Invoke(this, e);
      }
    #endregion


    #region Plant help dialog fragment
    /// <summary>
    /// Help dialog holding a title, a text and the name of an image. The three-argument constructor
    /// stores these in Arguments, keyed by the field names through nameof. OnCreateDialog reads
    /// them back from Arguments, so they are available whichever constructor built the fragment.
    /// </summary>
    public class HelpDialogFragment : DialogFragment
      {

      string title;
      string text;
      string imageName;

      // The system re-creates a shown fragment through this constructor and hands back its Arguments
      public HelpDialogFragment ()
        {
        }

      public HelpDialogFragment (string dialogTitle, string dialogText, string imageName)
        {
        Arguments = new Bundle();
        Arguments.PutString(nameof(title), dialogTitle);
        Arguments.PutString(nameof(text), dialogText);
        Arguments.PutString(nameof(imageName), imageName);
        }
      
      public override Dialog OnCreateDialog (Bundle savedInstanceState)
        {
        title = Arguments.GetString(nameof(title));
        text = Arguments.GetString(nameof(text));
        imageName = Arguments.GetString(nameof(imageName));
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity, Resource.Style.CustomAlertDialogTheme);
        builder.SetTitle(title);

        // Establish the font, font sizes and spacing for the dialog
        var view = ((LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.help_dialog, null);
        builder.SetView(view);
        ImageView helpImage = view.FindViewById<ImageView>(Resource.Id.help_imageview);
        // GetIdentifier returns 0 when no drawable of that name exists. In that case the image
        // view is left as the layout defines it, and the missing name is logged.
        int resID = Resources.GetIdentifier(imageName,"drawable",Activity.PackageName);
        if(resID!=0)
          helpImage.SetImageResource(resID);
        else
          LogFile.WriteError("Error: image " + imageName + " not found");


        TextView textView = view.FindViewById<TextView>(Resource.Id.help_textview);
        textView.Text = text;

        return builder.Create();
        }
      }
    #endregion
    }
  }
