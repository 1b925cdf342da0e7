/*
 * Represents one plant on the garden plan: it keeps the plant's fields as the strings read from or
 * written to the XML plan, derives the enum type, action tag and default spread from them, and
 * owns one inflated button placed on the plan layout. A plant comes from an XML element and gets
 * its button later through createButton(), from intent extras with its button created at once, or
 * from a tapped position, which opens a quick-entry dialog and creates the button only on OK.
 * Tapping the button opens an information activity and registers a local broadcast receiver whose
 * reply flows back through ExtractXMLData(Intent); a long press opens an action mode for move,
 * copy, hide and delete. Positions are converted between stored plan coordinates and screen units
 * through PlantMapping, and decimals are stored with '.' and turned into the locale separator only
 * inside intents. Data edits set mainActivity.plantDataHasChanged so the plan is saved later.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.LocalBroadcastManager.Content;
using PlantRecorder.Utils;

namespace PlantRecorder
{
    /// <summary>
    /// Holds three parts of state that must agree: XMLData (persisted strings), derivedData (enums
    /// computed from those strings) and buttonData (the on-screen button). Code that changes
    /// XMLData.Type or XMLData.Action also has to refresh derivedData, as calculateDerivedData(),
    /// ExtractXMLData(Intent), move() and the delete action do.
    /// </summary>
    public class Plant
    {
        // Constants
        const int CONST_minButtonTextSize = 1;
        /// <summary>
        /// Upper bound in sp for the auto-sized button text set in show(); the text shrinks in
        /// steps of 1 sp down to CONST_minButtonTextSize to fit the button.
        /// </summary>
        const int CONST_maxButtonTextSize = 20;
        const int CONST_maxButtonTextSizeIfHidden = 5;
        /// <summary>
        /// displayName() cuts names of this many characters or more to this length and appends
        /// '...'; a 25-character name shows its first 20 characters then '...'.
        /// </summary>
        const int CONST_nameDisplayLength = 20;
        // Default plant spread for each plant type (in metres)
        const float CONST_defaultSpreadAnnual = 0.3f;
        /// <summary>
        /// Chosen by PlantTypeToSpread(); used when the stored spread does not parse in
        /// scaledButtonSize() and when the quick-entry spread is blank or out of range.
        /// </summary>
        const float CONST_defaultSpreadBiennial = 0.3f;
        const float CONST_defaultSpreadBulb = 0.1f;
        const float CONST_defaultSpreadClimber = 1.0f;
        const float CONST_defaultSpreadFern = 0.5f;
        const float CONST_defaultSpreadGrass = 0.6f;
        const float CONST_defaultSpreadPerennial = 0.6f;
        const float CONST_defaultSpreadShrub = 1.5f;
        const float CONST_defaultSpreadTree = 4.0f;
        /// <summary>
        /// Unknown or empty type codes fall back to this spread.
        /// </summary>
        const float CONST_defaultSpreadUndefined = 0.5f;
        // Max spread of a plant in plan, in metres
        const float CONST_maxSpread = 12.0f;
        //Button layers
        const float CONST_buttonZ_Undefined = 0.0f;
        /// <summary>
        /// Elevation given to each button in createTypeButton(); a higher Z is drawn above a lower
        /// one, so bulbs (4) sit over ferns, grasses and herbaceous plants (3), those over shrubs
        /// and climbers (2), then trees (1), then undefined plants (0).
        /// </summary>
        const float CONST_buttonZ_Tree = 1.0f;
        const float CONST_buttonZ_Shrub = 2.0f;
        const float CONST_buttonZ_Fern = 3.0f;
        const float CONST_buttonZ_Grass = 3.0f;
        const float CONST_buttonZ_Herbaceous = 3.0f;
        const float CONST_buttonZ_Bulb = 4.0f;
        
        // Data from XML
        private tXMLData XMLData = new tXMLData();

        //All data about plant which is derived from XML data
        private tDerivedData derivedData = new tDerivedData();

        /// <summary>
        /// True only for accepted plants: the XML constructor needs a non-empty name and a tag
        /// other than removed, the intent constructor and the quick-entry OK handler set it without
        /// checks, and confirming delete clears it. createButton() and isOfType() check it.
        /// </summary>
        public bool isValid
        {
            get {
                return derivedData.isValidPlant;
            }
        }

        /// <summary>
        /// Sentinel kept in buttonData.ButtonId while no button is on the layout;
        /// DeletePlantButton() restores it after removal, and View.GenerateViewId() only returns
        /// positive IDs.
        /// </summary>
        public const int BUTTON_NOT_CREATED = -1;   //Invalid button ID

        //All data about Plant button
        private tButtonData buttonData = new tButtonData();

        /// <summary>
        /// The current button's view ID; it changes every time changeType() recreates the button,
        /// so it should not be cached across a type change.
        /// </summary>
        public int buttonId
        {
            get { return buttonData.ButtonId;  }
        }

        /// <summary>
        /// False before createButton() has run and after a successful DeletePlantButton().
        /// </summary>
        public bool buttonExists
        {
            get {
                if (buttonData.ButtonId != BUTTON_NOT_CREATED)
                    return true;
                else
                    return false;
            }
        }

        //Reference to main activity and plan layout
        MainActivity mainActivity;
        /// <summary>
        /// Layout that buttons are added to and removed from; the button itself is not kept as a
        /// field but found again by ID through mainActivity.FindViewById.
        /// </summary>
        RelativeLayout plantLayout;

        /// <summary>
        /// Each field holds the raw text of one XML element so values round-trip unchanged; Height,
        /// Spread and PurchasePrice use '.' as decimal mark. After the XML constructor no field is
        /// null, because CopyXMLString writes "" for missing elements, but fields never supplied by
        /// an intent or the quick-entry defaults stay null.
        /// </summary>
        private class tXMLData
        {
            public string Name;
            public string Genus;
            public string Species;
            public string Variety;
            public string Awards;
            public string Type;
            public string Height;
            public string Spread;
            public string Evergreen;
            public string Shade;
            public string Water;
            public string Country;
            public string Region;
            public string Habitat;
            public string Comment;
            /// <summary>
            /// Read from and written as the element named No.
            /// </summary>
            public string Number;
            public string Supplier;
            public string PurchasePrice;
            public string PurchaseDate;
            public string BedName;
            /// <summary>
            /// Plan coordinates, not screen units; see ConvertPlanPosXToXML() and
            /// MapPlantToPlanPos().
            /// </summary>
            public string LocationX;
            public string LocationY;
            /// <summary>
            /// Short action code (element Tag) decoded by PlantTagXMLToType().
            /// </summary>
            public string Action;
            public string PlantNote;
        }

        /// <summary>
        /// Values computed from XMLData by calculateDerivedData(); ExtractXMLData(Intent), move()
        /// and the delete action also set plantTag or plantType directly together with the matching
        /// XMLData string.
        /// </summary>
        protected class tDerivedData
        {
            public typeOfPlant plantType;
            public typeActionTag plantTag;
            public bool isValidPlant;
            /// <summary>
            /// Metres; scaledButtonSize() falls back to it when XMLData.Spread does not parse, so
            /// it has to be set before the size is computed.
            /// </summary>
            public float defaultSpread;
        }

        protected class tButtonData
        {
            /// <summary>
            /// Stays BUTTON_NOT_CREATED until createButton() assigns a generated view ID.
            /// </summary>
            public int ButtonId = BUTTON_NOT_CREATED;
            /// <summary>
            /// Width and height in pixels, already multiplied by the plan default scale.
            /// </summary>
            public int buttonSize;
            /// <summary>
            /// Centre in plan screen units before getPlanDefaultScale() is applied; createButton()
            /// and move() multiply by that scale and subtract half the size to get the top-left
            /// corner.
            /// </summary>
            public float centrePosX;
            public float centrePosY;
            /// <summary>
            /// Mirrors the last show() call; ExtractXMLData(Intent) only forces a redraw when it is
            /// true.
            /// </summary>
            public bool isShown;
            /// <summary>
            /// Set by the move action and cleared by move(), copy, hide or delete, so those paths
            /// know to call mainActivity.endPlantMove().
            /// </summary>
            public bool beingMoved;
        }

        /// <summary>
        /// Loads a saved plant. calculateDerivedData() must run before getButtonSizeAndPos()
        /// because scaledButtonSize() may fall back to derivedData.defaultSpread. Removed or
        /// unnamed plants stay invalid with no size or position computed, and no button is made
        /// here in any case; createButton() does that later.
        /// </summary>
        internal Plant(XElement XMLPlantData, MainActivity mainActivity, RelativeLayout layout)
        {
            this.mainActivity = mainActivity;
            plantLayout = layout;

            ExtractXMLData(XMLPlantData, ref XMLData);
            calculateDerivedData();
            // The name here is already assembled from genus, species and variety when the Name
            // element was empty, so a plant with only a genus still counts as named.
            if (derivedData.plantTag != typeActionTag.ACTION_TAG_REMOVED && XMLData.Name != "")
            {
                derivedData.isValidPlant = true;
                getButtonSizeAndPos();
            }
        }

        /// <summary>
        /// Builds a new plant from intent extras in the keys PopulatePlantIntent() writes. LocX and
        /// LocY extras are screen positions that ExtractXMLData converts to plan coordinates, after
        /// which getButtonSizeAndPos() maps them back into buttonData.
        /// </summary>
        internal Plant(Intent plantIntent, MainActivity mainActivity, RelativeLayout layout)
        {
            this.mainActivity = mainActivity;
            plantLayout = layout;

            // Runs while ButtonId is still BUTTON_NOT_CREATED, so only the data fields and tag are
            // filled and no button is touched.
            ExtractXMLData(plantIntent);
            calculateDerivedData();
            getButtonSizeAndPos();
            derivedData.isValidPlant = true;
            // The button is shown even if this type's layer is hidden in MainActivity.
            createButton(true);
            mainActivity.plantDataHasChanged = true;
        }

        /// <summary>
        /// Starts a plant at a tapped screen position with defaults only; it stays invalid and has
        /// no button until OK is pressed in the quick-entry dialog, and quickEntryOK_handler() then
        /// finishes construction.
        /// </summary>
        internal Plant(float posX, float posY, MainActivity mainActivity, RelativeLayout layout)
        {
            this.mainActivity = mainActivity;
            plantLayout = layout;

            CreateDefaultXMLData(posX, posY);
            DisplayPlantQuickEntryDialog();
        }

        /// <summary>
        /// Shows a dialog with name, type and spread fields. The type spinner writes XMLData.Type
        /// as the user changes it, while name and spread are read only when OK is pressed. If the
        /// dialog is dismissed without OK, the plant never becomes valid and gets no button.
        /// </summary>
        private void DisplayPlantQuickEntryDialog()
        {
            AndroidX.AppCompat.App.AlertDialog.Builder alertDialogueBuilder =
                new AndroidX.AppCompat.App.AlertDialog.Builder(mainActivity, Resource.Style.MyAppAlertDialog);

            var inflater = (LayoutInflater)mainActivity.GetSystemService(Context.LayoutInflaterService);
            var dialogView = inflater.Inflate(Resource.Layout.alert_quickplantentry, null);
            alertDialogueBuilder.SetView(dialogView);

            Spinner spinner = dialogView.FindViewById<Spinner>(Resource.Id.plantTypeMenu);
            SpinnerPlantType_initialise(spinner);
            // The first ItemSelected event the spinner raises for its initial selection is dropped
            // by plantType_ItemSelected, so only later changes count as user choices.
            spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(plantType_ItemSelected);

            EditText spreadEntry = dialogView.FindViewById<EditText>(Resource.Id.quickEntry_Spread);
            // From API 26 the key listener follows the display locale, allowing a decimal mark and
            // no sign. On older versions the listener is only replaced when the separator is not
            // '.', then allowing digits plus that separator; otherwise the field keeps the input
            // type from the layout.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                Java.Util.Locale currentLocale = Java.Util.Locale.GetDefault(Java.Util.Locale.Category.Display);
                spreadEntry.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(currentLocale, false, true);
            }
            else
            {
                string currentDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                if (currentDecimalSeparator != ".")
                {
                    string permittedChars = "0123456789" + currentDecimalSeparator;
                    spreadEntry.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(permittedChars);
                }
            }

            // The handler's sender is the dialog, which it uses to find the entry fields.
            alertDialogueBuilder.SetPositiveButton("OK", quickEntryOK_handler);

            alertDialogueBuilder.Create().Show();
        }

        /// <summary>
        /// Takes the typed name if any, checks the spread against the range (0, CONST_maxSpread],
        /// stores it with '.' as decimal mark, then runs the same derive, size, validate,
        /// create-button and flag-changed steps as the intent constructor.
        /// </summary>
        private void quickEntryOK_handler(object? sender, DialogClickEventArgs e)
        {
            //If Name entered, then use it; otherwise keep "(enter Name here)"
             
            Android.App.Dialog dialog = (Android.App.Dialog)sender;

            EditText nameEntry = dialog.FindViewById<EditText>(Resource.Id.quickEntry_Name);
            if (nameEntry != null && nameEntry.Text != "")
            {
                XMLData.Name = nameEntry.Text;
            }
            
            //Update spread depending on plant type
            float defaultSpread = PlantTypeToSpread(XMLToPlantType(XMLData.Type));

            //If spread not entered, used default spread for this type, otherwise use entered value.

            EditText spreadEntry = dialog.FindViewById<EditText>(Resource.Id.quickEntry_Spread);
            // Example with a ',' locale: '1,5' becomes '1.5' through tidyDecimalString and parses
            // to 1.5. '20' parses but is over the 12 m limit and '0' fails the positive check, so
            // both give a toast and the type default, e.g. 0.6 for a perennial.
            if (spreadEntry != null && spreadEntry.Text != "")
            {
                // Invariant culture is right here because tidyDecimalString() has already turned
                // the locale mark into '.'.
                if (double.TryParse(tidyDecimalString(spreadEntry.Text), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double spread))
                {
                    if (spread > CONST_maxSpread || spread <= 0.0)
                    {
                        Toast.MakeText(mainActivity, string.Format("Invalid spread ({0}m) entered. Using default ({1}m)", spread, defaultSpread), ToastLength.Short).Show();
                        spread = defaultSpread;
                    }
                }
                else
                {
                    // Text that does not parse at all is reported in a toast and in the log, and
                    // the default spread is used.
                    string message = "Invalid spread entered: " + spreadEntry.Text + "; using default";
                    Toast.MakeText(mainActivity, message, ToastLength.Short).Show();
                    LogFile.WriteError(message);
                    spread = defaultSpread;
                }
                    
                
                // Stored with one decimal place in invariant form, so 2 becomes '2.0'.
                XMLData.Spread = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0}", spread);
            }
            else
            {
                // The '#.0' pattern has no leading zero, so a default of 0.3 becomes '.3' and 1.5
                // stays '1.5'; float.Parse in scaledButtonSize() reads both.
                XMLData.Spread = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#.0}", defaultSpread);
            }

            //Update plant information as new data

            calculateDerivedData();
            // Size comes from the spread just stored and position from the values
            // CreateDefaultXMLData() set.
            getButtonSizeAndPos();
            derivedData.isValidPlant = true;
            // Shown even if the chosen type's layer is currently hidden.
            createButton(true);
            mainActivity.plantDataHasChanged = true;
        }

        // Calling tidyDecimalString beforehand prevents too many decimal points being entered
        private string tidyDecimalString(string inString)
        {
            // Swaps the locale's decimal separator for '.', adds a leading zero and keeps only the
            // integer part when more than one mark appears. Examples with ',' as separator: ',5'
            // gives '0.5', '1,25' gives '1.25', '1,2,3' becomes '1.2.3' and then '1', and '12'
            // comes back unchanged.
            string currentDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            try
            {
                string tidiedString = inString.Replace(currentDecimalSeparator, ".");
                // Done before the first mark is located, so the index found next already includes
                // the added '0'.
                if (tidiedString.IndexOf('.') == 0)
                {
                    tidiedString = "0" + tidiedString;
                }
                int firstPoint = tidiedString.IndexOf('.');
                if (firstPoint == -1)
                {
                    // With no mark the text needed no replacement, so the original is returned.
                    return inString;
                }

                int secondPoint = tidiedString.IndexOf('.', firstPoint + 1);
                if (secondPoint == -1)
                {
                    return tidiedString;
                }
                else
                {
                    // Everything from the first mark on is dropped, e.g. '3.4.5' gives '3'.
                    return tidiedString.Substring(0, firstPoint);
                }
            }
            catch (Exception err)
            {
                // A null input makes Replace throw; the error is logged and the input is returned
                // as it came.
                LogFile.WriteError("tidyDecimalString(): " + err.Message);
                return inString;
            }
        }

        /// <summary>
        /// Fills the spinner from the plant-type array resource and preselects the position
        /// FragmentTypeInfo gives for the current XMLData.Type, which for a new quick-entry plant
        /// is 'P', i.e. PLANT_TYPE_PERENNIAL.
        /// </summary>
        void SpinnerPlantType_initialise(Spinner spinner) {
            // Create an ArrayAdapter using the string array and a default spinner layout
            var adapter = ArrayAdapter.CreateFromResource(mainActivity.ApplicationContext, Resource.Array.AList_plantTypes,
                Resource.Layout.plantTypeMenu_item);
            // Specify the layout to use when the list of choices appears
            adapter.SetDropDownViewResource(Resource.Layout.plantTypeMenu_dropDownItem);
            // Apply the adapter to the spinner
            spinner.Adapter = adapter;

            typeOfPlant type = XMLToPlantType(XMLData.Type);
            spinner.SetSelection(FragmentTypeInfo.PlantTypeToSpinnerSelection(type));
        }

        //This method has to be separate for initialisation to prevent spurious ItemSelected events
        private bool plantTypeSpinnerInitialised = false;
        /// <summary>
        /// After the first event, converts the chosen position back into a type code in
        /// XMLData.Type. derivedData is not changed here; quickEntryOK_handler() recomputes it on
        /// OK.
        /// </summary>
        private void plantType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;

            if (plantTypeSpinnerInitialised)
            {
                typeOfPlant plantType = FragmentTypeInfo.SpinnerSelectionToPlantType(spinner.SelectedItemPosition);
                XMLData.Type = PlantTypeToXML(plantType);
            }
            else
                //Set flag so any subsequent item selection are valid
                plantTypeSpinnerInitialised = true;
        }

        /// <summary>
        /// Copies each child element into its field; several element names differ from the field
        /// names (No, Price, Bed, LocX, LocY, Tag, Note). Genus, Species and Variety are read
        /// before Name because AssemblePlantName() builds a name from them when Name is empty or
        /// missing.
        /// </summary>
        private void ExtractXMLData(XElement element, ref tXMLData XMLPlantData)
        {
            CopyXMLString(element.Element("Genus"), ref XMLPlantData.Genus);
            CopyXMLString(element.Element("Species"), ref XMLPlantData.Species);
            CopyXMLString(element.Element("Variety"), ref XMLPlantData.Variety);
            CopyXMLString(element.Element("Name"), ref XMLPlantData.Name);
            // Overwrites Name with the assembled form, so getXMLName() later returns 'Genus
            // species 'Variety'' style text for plants saved without a name.
            XMLPlantData.Name = AssemblePlantName(XMLPlantData.Name, XMLPlantData.Genus, XMLPlantData.Species, XMLPlantData.Variety);
            CopyXMLString(element.Element("Awards"), ref XMLPlantData.Awards);
            CopyXMLString(element.Element("Type"), ref XMLPlantData.Type);
            CopyXMLString(element.Element("Height"), ref XMLPlantData.Height);
            CopyXMLString(element.Element("Spread"), ref XMLPlantData.Spread);
            CopyXMLString(element.Element("Evergreen"), ref XMLPlantData.Evergreen);
            CopyXMLString(element.Element("Shade"), ref XMLPlantData.Shade);
            CopyXMLString(element.Element("Water"), ref XMLPlantData.Water);
            CopyXMLString(element.Element("Country"), ref XMLPlantData.Country);
            CopyXMLString(element.Element("Region"), ref XMLPlantData.Region);
            CopyXMLString(element.Element("Habitat"), ref XMLPlantData.Habitat);
            CopyXMLString(element.Element("Comment"), ref XMLPlantData.Comment);
            // The element is called No, not Number; the intent extra uses the same key.
            CopyXMLString(element.Element("No"), ref XMLPlantData.Number);
            CopyXMLString(element.Element("Supplier"), ref XMLPlantData.Supplier);
            CopyXMLString(element.Element("Price"), ref XMLPlantData.PurchasePrice);
            CopyXMLString(element.Element("PurchaseDate"), ref XMLPlantData.PurchaseDate);
            CopyXMLString(element.Element("Bed"), ref XMLPlantData.BedName);
            CopyXMLString(element.Element("LocX"), ref XMLPlantData.LocationX);
            CopyXMLString(element.Element("LocY"), ref XMLPlantData.LocationY);
            CopyXMLString(element.Element("Tag"), ref XMLPlantData.Action);
            CopyXMLString(element.Element("Note"), ref XMLPlantData.PlantNote);
        }

        /// <summary>
        /// Applies edits sent back from the information activity, or a new plant's extras: only
        /// keys present in the intent are copied, so absent extras keep the current values. When a
        /// button exists it is updated in place for name, tag colour and size, and recreated for a
        /// type change; dataUpdated flags the plan for saving and plantUpdated forces a redraw.
        /// </summary>
        private void ExtractXMLData(Intent intent)
        {
            bool plantUpdated = false;
            bool dataUpdated = false;

            //Native decimal separators (decimal marker in the language locale)
            string nativeDoubleDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;

            //Awards info
            if (intent.HasExtra("Awards"))
            {
                dataUpdated = true;
                XMLData.Awards = intent.GetStringExtra("Awards");
            }

            //Height info
            if (intent.HasExtra("Height"))
            {
                //always store in XML files as .! This is the CSV standard
                string extractedDouble = intent.GetStringExtra("Height");
                // Example with a ',' locale: '1,8' is stored as '1.8'.
                if (nativeDoubleDecimalSeparator != ".")
                {
                    XMLData.Height = replaceForeignDecimalSignWithUK(extractedDouble, nativeDoubleDecimalSeparator);
                }
                else
                {
                    XMLData.Height = extractedDouble;
                }
                dataUpdated = true;
            }

            //Shade
            if (intent.HasExtra("Shade"))
            {
                dataUpdated = true;
                XMLData.Shade = intent.GetStringExtra("Shade");
            }

            //Water
            if (intent.HasExtra("Water"))
            {
                dataUpdated = true;
                XMLData.Water = intent.GetStringExtra("Water");
            }

            //Evergreen/deciduous/semi-evergreen
            if (intent.HasExtra("Evergreen"))
            {
                dataUpdated = true;
                XMLData.Evergreen = intent.GetStringExtra("Evergreen");
            }

            if (intent.HasExtra("Country"))
            {
                dataUpdated = true;
                XMLData.Country = intent.GetStringExtra("Country");
            }

            if (intent.HasExtra("Region"))
            {
                dataUpdated = true;
                XMLData.Region = intent.GetStringExtra("Region");
            }

            if (intent.HasExtra("Habitat"))
            {
                dataUpdated = true;
                XMLData.Habitat = intent.GetStringExtra("Habitat");
            }

            if (intent.HasExtra("Comment"))
            {
                dataUpdated = true;
                XMLData.Comment = intent.GetStringExtra("Comment");
            }

            if (intent.HasExtra("Bed"))
            {
                dataUpdated = true;
                XMLData.BedName = intent.GetStringExtra("Bed");
            }

            if (intent.HasExtra("Supplier"))
            {
                dataUpdated = true;
                XMLData.Supplier = intent.GetStringExtra("Supplier");
            }

            if (intent.HasExtra("No"))
            {
                dataUpdated = true;
                XMLData.Number = intent.GetStringExtra("No");
            }

            if (intent.HasExtra("Price"))
            {
                // Price uses the currency decimal separator, which a culture may set differently
                // from the number separator.
                string nativeCurrencyDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator;

                //always store in XML files as .!
                string extractedDouble = intent.GetStringExtra("Price");
                if (nativeCurrencyDecimalSeparator != ".")
                {
                    XMLData.PurchasePrice = replaceForeignDecimalSignWithUK(extractedDouble, nativeCurrencyDecimalSeparator);
                }
                else
                {
                    XMLData.PurchasePrice = extractedDouble;
                }
                dataUpdated = true;
            }
                

            if (intent.HasExtra("PurchaseDate"))
            {
                dataUpdated = true;
                XMLData.PurchaseDate = intent.GetStringExtra("PurchaseDate");
            }

            if (intent.HasExtra("Note"))
            {
                dataUpdated = true;
                XMLData.PlantNote = intent.GetStringExtra("Note");
            }

            // Looked up once; in the intent constructor ButtonId is still BUTTON_NOT_CREATED, so
            // no button is found and only data changes here.
            AppCompatButton button = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);

            // This has to be before anything that might cause the button to be redrawn 
            // because that would cause a buttonId not generated error.

            //Plant name
            if (intent.HasExtra("Name"))
            {
                // With a button, the text changes at once, truncated by displayName().
                XMLData.Name = intent.GetStringExtra("Name");
                if (button != null)
                {
                    button.Text = displayName();
                    plantUpdated = true;
                }
                dataUpdated = true;
            }
            //Action (new, move or delete)
            if (intent.HasExtra("Tag"))
            {
                // Tag and Type arrive as ints matching the enum casts in PopulatePlantIntent();
                // the default value applies only when the extra is not an int.
                derivedData.plantTag = (typeActionTag)intent.GetIntExtra("Tag", (int)typeActionTag.ACTION_TAG_NONE);
                XMLData.Action = PlantTagTypeToXML(derivedData.plantTag);
                // New and moved plants keep their type colour, so only other tags recolour the
                // button; for NONE setTaggedColour() restores the type colours and for REMOVED it
                // leaves the button as it is.
                if (derivedData.plantTag != typeActionTag.ACTION_TAG_NEW
                    && derivedData.plantTag != typeActionTag.ACTION_TAG_MOVED)
                {
                    if (button != null)
                    {
                        setTaggedColour(button, derivedData.plantTag);
                        plantUpdated = true;
                    }
                        
                }
                dataUpdated = true;
            }

            //This comes before plant type
            if (intent.HasExtra("LocX"))
            {
                // LocX and LocY are screen positions; only the stored plan coordinates change
                // here, and buttonData.centrePos follows them only when getButtonSizeAndPos()
                // runs.
                float locationX = intent.GetFloatExtra("LocX", 0f);
                ConvertPlanPosXToXML(locationX);
                dataUpdated = true;
            }

            if (intent.HasExtra("LocY"))
            {
                float locationY = intent.GetFloatExtra("LocY", 0f);
                ConvertPlanPosYToXML(locationY);
                dataUpdated = true;
            }


            //This comes before plant type
            if (intent.HasExtra("Spread"))
            {

                //always store in XML files as .! This is the CSV standard
                string extractedDouble = intent.GetStringExtra("Spread");
                if (nativeDoubleDecimalSeparator != ".")
                {
                    XMLData.Spread = replaceForeignDecimalSignWithUK(extractedDouble, nativeDoubleDecimalSeparator);
                }
                else
                {
                    XMLData.Spread = extractedDouble;
                }
                dataUpdated = true;

                // Example: halving the spread from 1.0 to 0.5 halves the button size, and
                // changeButtonSize() shifts the corner so the centre stays put.
                if (button != null)
                {
                    //If spread has been changed, then update button too
                    int originalButtonSize = buttonData.buttonSize;
                    buttonData.buttonSize = scaledButtonSize(XMLData.Spread);
                    changeButtonSize(button, originalButtonSize, buttonData.buttonSize);
                    plantUpdated = true;
                }
            }

            //Plant type
            if (intent.HasExtra("Type"))
            {
                // Handled last because changeType() discards the button and builds a new one from
                // the stored data, so name, size and tag changes above are already in place; the
                // new button takes the new size and name.
                typeOfPlant plantType = (typeOfPlant)intent.GetIntExtra("Type", (int)typeOfPlant.PLANT_TYPE_UNDEFINED);
                XMLData.Type = PlantTypeToXML(plantType);

                if (button != null)
                {
                    // Must be set before changeType(), since createButton() inflates the layout
                    // for derivedData.plantType. Without a button, as in the intent constructor,
                    // calculateDerivedData() later derives the type from XMLData.Type instead.
                    derivedData.plantType = plantType;
                    derivedData.defaultSpread = PlantTypeToSpread(plantType);
                    changeType(plantType);
                    //changeType() creates new button; need to refresh ID for this
                    button = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);
                    plantUpdated= true;
                }
                dataUpdated  = true;
            }
            //Plan has been updated and requires saving
            if (dataUpdated)
            {
                mainActivity.plantDataHasChanged = true;
            }
            // Setting Gone then Visible makes a shown button lay out and redraw with its new text,
            // colour or size; a button whose new type layer is hidden has isShown false and is
            // left alone.
            if (plantUpdated && button != null && buttonData.isShown)
            {
                button.Visibility = ViewStates.Gone;
                button.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Sets just what a quick-entry plant needs: the localised default name, spread '2', action
        /// 'N' (new), type 'P' (perennial) and the tapped screen position in plan coordinates. The
        /// spread is always replaced in quickEntryOK_handler(); other fields stay null until
        /// edited.
        /// </summary>
        private void CreateDefaultXMLData(float posX, float posY)
        {
            XMLData.Name = mainActivity.GetString(Resource.String.defaultPlantName);
            XMLData.Spread = "2";
            XMLData.Action = "N";
            XMLData.Type = "P";
            ConvertPlanPosXToXML(posX);
            ConvertPlanPosYToXML(posY);
        }

        /// <summary>
        /// Decodes Action and Type and looks up the type's default spread. Must run before
        /// scaledButtonSize(), which relies on defaultSpread, and before createButton(), which
        /// relies on plantType; an empty or unknown code gives NONE or UNDEFINED.
        /// </summary>
        private void calculateDerivedData()
        {
            derivedData.plantTag = PlantTagXMLToType(XMLData.Action);
            derivedData.plantType = XMLToPlantType(XMLData.Type);
            derivedData.defaultSpread = PlantTypeToSpread(derivedData.plantType);
        }

        /// <summary>
        /// Uses the current PlantMapping values, so results change if the mapping changes between
        /// calls.
        /// </summary>
        private void getButtonSizeAndPos()
        {
            buttonData.buttonSize = scaledButtonSize(XMLData.Spread);
            MapPlantToPlanPos();
        }

        /// <summary>
        /// Converts stored plan coordinates to screen units: centre = translation + scaleFactor ×
        /// position. Example: with translationX 50, scaleFactor 100 and LocationX '2.5', centrePosX
        /// is 300.
        /// </summary>
        private void MapPlantToPlanPos()
        {
            float posX;

            // Empty text maps to 0 without a log entry; null or unparseable text makes float.Parse
            // throw, is logged and also maps to 0.
            if (XMLData.LocationX == "")
            {
                posX = 0.0f;
            }
            else
            {
                try
                {
                    posX = float.Parse(XMLData.LocationX, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    LogFile.WriteError("Unable to convert XML location " + XMLData.LocationX + " to screen location.");
                    posX  = 0.0f;
                }
            }

            float posY;
            if (XMLData.LocationY == "")
            {
                posY = 0.0f;
            }
            else
            {
                try
                {
                    posY = float.Parse(XMLData.LocationY, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    LogFile.WriteError("Unable to convert XML location " + XMLData.LocationY + " to screen location.");
                    posY = 0.0f;
                }
            }

            // When plantCoordsFlipped is set, Y runs the other way: with translationY 800,
            // scaleFactor 100 and LocationY '2', centrePosY is 600 instead of 1000.
            buttonData.centrePosX = PlantMapping.translationX + PlantMapping.scaleFactor * posX;

            //N.B. Positions held in XML file have (0, 0) at bottom left.
            //This code transforms plant positions from XML plan into Y from top of screen
            if (PlantMapping.plantCoordsFlipped) //Earlier version held in this way
                buttonData.centrePosY = PlantMapping.translationY - PlantMapping.scaleFactor * posY;
            else //More natural way
                buttonData.centrePosY = PlantMapping.translationY + PlantMapping.scaleFactor * posY;
        }

        //Centre position newPos is in screen units. Need to change it into instrument units for writing
        //to XML file later.
        private void ConvertPlanPosXToXML(float xPos)
        {
            // Inverse of MapPlantToPlanPos(): with the values there, (300 − 50) / 100 gives 2.5,
            // written in invariant form so the mark is always '.'.
            float newXPos = (xPos - PlantMapping.translationX) / PlantMapping.scaleFactor;

            try
            {
                XMLData.LocationX = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", newXPos);
            }
            catch
            {
                LogFile.WriteError("Unable to convert location to XML value.");
                XMLData.LocationX = "0";
            }
        }

        private void ConvertPlanPosYToXML(float yPos)
        {
            float newYPos;

            // Mirrors both Y mappings in MapPlantToPlanPos(), so a position written here maps back
            // to the same screen Y.
            if (PlantMapping.plantCoordsFlipped)
                newYPos = (PlantMapping.translationY - yPos) / PlantMapping.scaleFactor;
            else
                newYPos = (yPos - PlantMapping.translationY) / PlantMapping.scaleFactor;



            try
            {
                XMLData.LocationY = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", newYPos);
            }
            catch
            {
                LogFile.WriteError("Unable to convert location to XML value.");
                XMLData.LocationY = "0";
            }
        }

        /// <summary>
        /// Prefers the given name; otherwise joins genus, species and variety with spaces and wraps
        /// the variety in single quotes. Example: 'Genus', 'species', 'Var' gives "Genus species
        /// 'Var'", while a variety already starting with a quote is added as it is. All parts empty
        /// or null gives ''.
        /// </summary>
        private string AssemblePlantName(string name, string genus, string species, string variety)
        {
            string newName = "";

            //If there is a plant name then always display that first
            if (name != "" && name != null)
            {
                newName = string.Copy(name);
            }
            else
            {
                if (genus != null && genus != "")
                {
                    newName += genus;
                }
                if (species != "" && species != null)
                    newName = newName + " " + species;
                
                //Variety may have ' marks around it already, so don't add an extra set
                if (variety != "" && variety != null)
                    if (variety.StartsWith("'"))
                        newName = newName + " " + variety;
                    else
                        newName = newName + " '" + variety + "'";
            }
            return newName;
        }

        /// <summary>
        /// Missing elements become "" so plants loaded from XML have no null fields; Value includes
        /// the text of any nested elements.
        /// </summary>
        private void CopyXMLString(XElement? XMLInput, ref string output)
        {
            if (XMLInput != null)
                output = string.Copy(XMLInput.Value);
            else
                output = "";
        }


        
        /// <summary>
        /// These accessors return the stored strings unchanged, as they will be written back:
        /// decimals use '.', locations are plan coordinates and type and tag are short codes. A
        /// plant from an intent or a tap can return null for fields never supplied.
        /// </summary>
        public string? getXMLName()
        {
            return XMLData.Name;
        }

        public string getXMLGenus()
        {
            return XMLData.Genus;
        }

        public string getXMLSpecies()
        {
            return XMLData.Species;
        }

        public string getXMLVariety()
        {
            return XMLData.Variety;
        }

        public string getXMLAwards()
        {
            return XMLData.Awards;
        }

        /// <summary>
        /// A short code such as 'P' or 'A1'; '' stands for undefined.
        /// </summary>
        public string getXMLType()
        {
            return XMLData.Type;
        }

        public string getXMLHeight()
        {
            return XMLData.Height;
        }

        public string getXMLSpread()
        {
            return XMLData.Spread;
        }

        public string getXMLEvergreen()
        {
            return XMLData.Evergreen;
        }

        public string getXMLShade()
        {
            return XMLData.Shade;
        }

        public string getXMLWater()
        {
            return XMLData.Water;
        }

        public string getXMLCountry()
        {
            return XMLData.Country;
        }

        public string getXMLRegion()
        {
            return XMLData.Region;
        }

        public string getXMLHabitat()
        {
            return XMLData.Habitat;
        }

        public string getXMLComment()
        {
            return XMLData.Comment;
        }

        public string getXMLNumber()
        {
            return XMLData.Number;
        }

        public string getXMLSupplier()
        {
            return XMLData.Supplier;
        }

        public string getXMLPurchasePrice()
        {
            return XMLData.PurchasePrice;
        }

        public string getXMLPurchaseDate()
        {
            return XMLData.PurchaseDate;
        }

        public string getXMLBedName()
        {
            return XMLData.BedName;
        }

        /// <summary>
        /// Plan coordinates as read from XML or written by ConvertPlanPosXToXML(), not screen
        /// units.
        /// </summary>
        public string getXMLLocationX()
        {
            return XMLData.LocationX;
        }

        public string getXMLLocationY()
        {
            return XMLData.LocationY;
        }

        /// <summary>
        /// Short action code; '' means no tag.
        /// </summary>
        public string getXMLTag()
        {
            return XMLData.Action;
        }

        public string getXMLPlantNote()
        {
            return XMLData.PlantNote;
        }

        /// <summary>
        /// Accepts upper or lower case; annual and biennial use two-character codes. Anything else,
        /// including '' and null, gives UNDEFINED.
        /// </summary>
        private typeOfPlant XMLToPlantType(string plantTypeStr)
        {
                switch (plantTypeStr)
                {
                    case "A1":
                    case "a1":
                        return typeOfPlant.PLANT_TYPE_ANNUAL;

                    case "A2":
                    case "a2":
                        return typeOfPlant.PLANT_TYPE_BIENNIAL;

                    case "B":
                    case "b":
                        return typeOfPlant.PLANT_TYPE_BULB;

                    case "C":
                    case "c":
                        return typeOfPlant.PLANT_TYPE_CLIMBER;
                    
                    case "F":
                    case "f":
                        return typeOfPlant.PLANT_TYPE_FERN;

                    case "G":
                    case "g":
                        return typeOfPlant.PLANT_TYPE_GRASS;
                    
                    case "P":
                    case "p":
                        return typeOfPlant.PLANT_TYPE_PERENNIAL;
                    
                    case "S":
                    case "s":
                        return typeOfPlant.PLANT_TYPE_SHRUB;

                    case "T":
                    case "t":
                        return typeOfPlant.PLANT_TYPE_TREE;

                    default:
                        return typeOfPlant.PLANT_TYPE_UNDEFINED;
                }
        }

        /// <summary>
        /// Metres; feeds the size fallback in scaledButtonSize() and the quick-entry default.
        /// </summary>
        internal float PlantTypeToSpread(typeOfPlant plantType)
        {
            switch (plantType)
            {
                case typeOfPlant.PLANT_TYPE_ANNUAL:
                    return CONST_defaultSpreadAnnual;
                case typeOfPlant.PLANT_TYPE_BIENNIAL:
                    return CONST_defaultSpreadBiennial;
                case typeOfPlant.PLANT_TYPE_BULB:
                    return CONST_defaultSpreadBulb;
                case typeOfPlant.PLANT_TYPE_CLIMBER:
                    return CONST_defaultSpreadClimber;
                case typeOfPlant.PLANT_TYPE_FERN:
                    return CONST_defaultSpreadFern;
                case typeOfPlant.PLANT_TYPE_GRASS:
                    return CONST_defaultSpreadGrass;
                case typeOfPlant.PLANT_TYPE_PERENNIAL:
                    return CONST_defaultSpreadPerennial;
                case typeOfPlant.PLANT_TYPE_SHRUB:
                    return CONST_defaultSpreadShrub;
                case typeOfPlant.PLANT_TYPE_TREE:
                    return CONST_defaultSpreadTree;
                default:
                    return CONST_defaultSpreadUndefined;
            }
        }

        /// <summary>
        /// Inverse of XMLToPlantType(), always in upper case; UNDEFINED becomes '', which decodes
        /// back to UNDEFINED.
        /// </summary>
        internal string PlantTypeToXML(typeOfPlant plantType)
        {
            if (plantType == typeOfPlant.PLANT_TYPE_ANNUAL)
            {
                return "A1";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_BIENNIAL)
            {
                return "A2";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_BULB)
            {
                return "B";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_CLIMBER)
            {
                return "C";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_FERN)
            {
                return "F";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_GRASS)
            {
                return "G";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_PERENNIAL)
            {
                return "P";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_SHRUB)
            {
                return "S";
            }
            else if (plantType == typeOfPlant.PLANT_TYPE_TREE)
            {
                return "T";
            }
            else //UNDEFINED
            {
                return "";
            }
        }

        /// <summary>
        /// Case-insensitive through ToUpper(). Codes starting with 'A' map to the to-be-moved,
        /// to-be-planted and to-be-removed tags and single letters to moved, new and removed;
        /// unknown or empty codes give NONE.
        /// </summary>
        private typeActionTag PlantTagXMLToType(string plantTag)
        {
            switch (plantTag.ToUpper())
            {
                case "AM":
                    return typeActionTag.ACTION_TAG_TO_BE_MOVED;
                case "AN":
                    return typeActionTag.ACTION_TAG_TO_BE_PLANTED;
                case "AX":
                    return typeActionTag.ACTION_TAG_TO_BE_REMOVED;
                case "M":
                    return typeActionTag.ACTION_TAG_MOVED;
                case "N":
                    return typeActionTag.ACTION_TAG_NEW;
                case "X":
                    return typeActionTag.ACTION_TAG_REMOVED;
                default:
                    return typeActionTag.ACTION_TAG_NONE;
            }
        }

        /// <summary>
        /// Inverse of PlantTagXMLToType(); NONE and any other value become ''.
        /// </summary>
        private string PlantTagTypeToXML(typeActionTag tagType)
        {
            switch (tagType)
            {
                case typeActionTag.ACTION_TAG_TO_BE_MOVED:
                    return "AM";
                case typeActionTag.ACTION_TAG_TO_BE_PLANTED:
                    return "AN";
                case typeActionTag.ACTION_TAG_TO_BE_REMOVED:
                    return "AX";
                case typeActionTag.ACTION_TAG_MOVED:
                    return "M";
                case typeActionTag.ACTION_TAG_NEW:
                    return "N";
                case typeActionTag.ACTION_TAG_REMOVED:
                    return "X";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Inflates a button for the current type, adds it to the layout, sizes and centres it,
        /// gives it a fresh view ID and attaches click handlers. Each call adds another button, so
        /// the old one has to be removed first, as changeType() does.
        /// </summary>
        internal void createButton(bool showOnCreation)
        {
            //Create the button based on type of plant
            AppCompatButton plantButton = createTypeButton(derivedData.plantType);

            //Set size and position of button on RelativeLayout

            plantLayout.AddView(plantButton);

            //Initialise position, size, colour
            plantButton.LayoutParameters.Width = buttonData.buttonSize;
            plantButton.LayoutParameters.Height = buttonData.buttonSize;
            // Corner = centre × default scale − half the size: centre 300, scale 1 and size 150
            // give 225. buttonSize / 2 is integer division, so a size of 151 uses 75.
            plantButton.SetX(buttonData.centrePosX * PlantMapping.getPlanDefaultScale() - buttonData.buttonSize / 2);
            plantButton.SetY(buttonData.centrePosY * PlantMapping.getPlanDefaultScale() - buttonData.buttonSize / 2);
            plantButton.Text = displayName();

            //Generate unique ID
            plantButton.Id = View.GenerateViewId();

            //Create() is like a constructor in that it can't be called repeatedly without
            //adding buttons repeatedly. To prevent this, don't store the Id!
            buttonData.ButtonId = plantButton.Id;

            // A newly created button is never part of a move in progress.
            buttonData.beingMoved = false;

            // Click opens the information activity; long click starts the action mode.
            plantButton.Click += plantButton_OnClick;
            plantButton.LongClick += plantButtonLongClick;

            //Set button to be visible or hidden, depending on current settings
            show(showOnCreation, plantButton);
        }

        /// <summary>
        /// Creates the button only for valid plants, shown or hidden according to whether
        /// MainActivity currently shows this type.
        /// </summary>
        public void createButton()
        {
                if (derivedData.isValidPlant)
                {
                    createButton(mainActivity.typeIsShown(derivedData.plantType));
                }
        }

        //N.B. Although deleted in GUI, leave plant in XML array but flag it as 'dead'.
        //This is needed to ensure synch between the two. When the plan is next saved,
        //then don't include it.
        protected void DeletePlantButton()
        {
            // Does nothing when there is no button; if removal or disposal throws, the error is
            // logged and the ID is kept.
            if (buttonData.ButtonId != BUTTON_NOT_CREATED)
            {
                AppCompatButton button = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);
                try
                {
                    plantLayout.RemoveView(button);
                    button.Dispose();
                    buttonData.ButtonId = BUTTON_NOT_CREATED;
                }
                catch
                {
                    LogFile.WriteError("Unable to delete plant");
                }
            }
        }

        /// <summary>
        /// Pixels = spread in metres × planScalePointsTo1m × default plan scale, truncated toward
        /// zero. Example: if those were 100 and 1, spread '1.5' gives 150. Text that does not
        /// parse, including '' and null, uses derivedData.defaultSpread.
        /// </summary>
        private int scaledButtonSize(string XMLspread)
        {
            float spreadMetres;

            try
            {
                spreadMetres = float.Parse(XMLspread, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                spreadMetres = derivedData.defaultSpread;
            }
            //At plan scale of 1:1, 100 scale points = 1m = 2cm or so. Spread is assumed to
            //be specified in metres in the XML file.
            return (int)(spreadMetres * PlantMapping.planScalePointsTo1m * PlantMapping.getPlanDefaultScale());

        }

        //Create the button of the right type (colour) for this plant
        private AppCompatButton createTypeButton(typeOfPlant type)
        {
            // Inflating with plantLayout as root but not attached gives the button RelativeLayout
            // parameters that createButton() then sizes; the caller adds it to the layout.
            LayoutInflater inflater = LayoutInflater.From(mainActivity);
            AppCompatButton button;

            switch (type)
            {
                case typeOfPlant.PLANT_TYPE_TREE:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_tree,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Tree); //Draw on top of shrubs, etc.
                    break;

                // Climbers share the shrub layout and layer, and annuals, biennials and perennials
                // share the perennial layout below.
                case typeOfPlant.PLANT_TYPE_SHRUB:
                case typeOfPlant.PLANT_TYPE_CLIMBER:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_shrub,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Shrub);
                    break;

                case typeOfPlant.PLANT_TYPE_ANNUAL:
                case typeOfPlant.PLANT_TYPE_BIENNIAL:
                case typeOfPlant.PLANT_TYPE_PERENNIAL:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_perennial,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Herbaceous);
                    break;

                case typeOfPlant.PLANT_TYPE_GRASS:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_grass,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Grass);
                    break;

                case typeOfPlant.PLANT_TYPE_FERN:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_fern,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Fern);
                    break;

                case typeOfPlant.PLANT_TYPE_BULB:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_bulb,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Bulb);
                    break;

                case typeOfPlant.PLANT_TYPE_UNDEFINED:
                default:
                    button = (AppCompatButton)inflater.Inflate(Resource.Layout.button_plant_undefined,
                      plantLayout, false);
                    button.SetZ(CONST_buttonZ_Undefined);
                    break;
            }

            return button;
        }

        /// <summary>
        /// Tints the background with SrcAtop, which colours the drawable's visible pixels while
        /// keeping its shape, and sets the text colour: yellow for to-be-moved, red for
        /// to-be-removed, green for to-be-planted, each with the same contrast text colour, and the
        /// type colours for NONE. NEW, MOVED and REMOVED leave the button unchanged.
        /// </summary>
        private void setTaggedColour(AppCompatButton button, typeActionTag tag)
        {
            Android.Graphics.Color drawableColour;

            switch (tag)
            {

                case typeActionTag.ACTION_TAG_NONE:
                    drawableColour = getDefaultColourForType(derivedData.plantType);
                    button.Background.SetColorFilter(
                        BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(drawableColour, BlendModeCompat.SrcAtop));
                    button.SetTextColor(getDefaultTextColourForType(derivedData.plantType));
                    break;
                case typeActionTag.ACTION_TAG_TO_BE_MOVED:
                    drawableColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.yellow_500));
                    button.Background.SetColorFilter(
                        BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(drawableColour, BlendModeCompat.SrcAtop));
                    button.SetTextColor(GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.yellow_500_Contrast)));
                    break;
                case typeActionTag.ACTION_TAG_TO_BE_REMOVED:
                    drawableColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.red_500));
                    button.Background.SetColorFilter(
                        BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(drawableColour, BlendModeCompat.SrcAtop));
                    button.SetTextColor(GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.yellow_500_Contrast)));
                    break;
                case typeActionTag.ACTION_TAG_TO_BE_PLANTED:
                    drawableColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.green_500));
                    button.Background.SetColorFilter(
                        BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(drawableColour, BlendModeCompat.SrcAtop));
                    button.SetTextColor(GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.yellow_500_Contrast)));
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Groups match createTypeButton(): the herbaceous types share the perennial colour and
        /// climbers use the shrub colour.
        /// </summary>
        internal Android.Graphics.Color getDefaultColourForType(typeOfPlant type)
        {
            Android.Graphics.Color buttonColour;
            switch (type)
            {
                case typeOfPlant.PLANT_TYPE_ANNUAL:
                case typeOfPlant.PLANT_TYPE_BIENNIAL:
                case typeOfPlant.PLANT_TYPE_PERENNIAL:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.perennial));
                    break;

                case typeOfPlant.PLANT_TYPE_BULB:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.bulb));
                    break;

                case typeOfPlant.PLANT_TYPE_CLIMBER:
                case typeOfPlant.PLANT_TYPE_SHRUB:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.shrub));
                    break;

                case typeOfPlant.PLANT_TYPE_FERN:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.fern));
                    break;

                case typeOfPlant.PLANT_TYPE_GRASS:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.grass));
                    break;

                case typeOfPlant.PLANT_TYPE_TREE:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.tree));
                    break;

                case typeOfPlant.PLANT_TYPE_UNDEFINED:
                default:
                    buttonColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.undefined));
                    break;
            }

            return buttonColour;
        }

        /// <summary>
        /// Pairs with getDefaultColourForType() so each background gets its matching contrast
        /// colour for text.
        /// </summary>
        internal Android.Graphics.Color getDefaultTextColourForType(typeOfPlant type)
        {
            Android.Graphics.Color textColour;
            switch (type)
            {
                case typeOfPlant.PLANT_TYPE_ANNUAL:
                case typeOfPlant.PLANT_TYPE_BIENNIAL:
                case typeOfPlant.PLANT_TYPE_PERENNIAL:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.perennialContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_BULB:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.bulbContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_CLIMBER:
                case typeOfPlant.PLANT_TYPE_SHRUB:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.shrubContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_FERN:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.fernContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_GRASS:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.grassContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_TREE:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.treeContrast));
                    break;

                case typeOfPlant.PLANT_TYPE_UNDEFINED:
                default:
                    textColour = GetColorFromInteger(ContextCompat.GetColor(mainActivity, Resource.Color.undefinedContrast));
                    break;
            }

            return textColour;
        }
        //Displays selected plant's information in new activity
        private void plantButton_OnClick(object? sender, EventArgs e)
        {
            //Pass on plant information to new intent/activity
            Intent intent = new Intent(mainActivity, typeof(informationDisplayActivity));
            // Sends the current data to the information activity in locale format.
            PopulatePlantIntent(intent);

            dataMessageReceiver = new InformationBroadcastReceiver(this, mainActivity);

            // Registered before the activity starts, so the change broadcast it sends back is not
            // missed; the static dataMessageReceiver refers to this plant's receiver until a reply
            // unregisters it.
            LocalBroadcastManager.GetInstance(mainActivity).RegisterReceiver(dataMessageReceiver,
                new IntentFilter(informationDisplayActivity.Event_PlantDataChanged));


            mainActivity.StartActivity(intent);
        }

        private void plantButtonLongClick(object? sender, View.LongClickEventArgs e)
        {
            // Each long press starts a new action mode bound to this plant.
            mainActivity.StartActionMode(new ActionModeCallback(this, mainActivity));
        }

        /// <summary>
        /// Handles the contextual menu for one plant; as a nested class it reaches the plant's
        /// private XMLData, derivedData and buttonData directly.
        /// </summary>
        private class ActionModeCallback : Java.Lang.Object, ActionMode.ICallback
        {
            MainActivity parent;
            Plant plant;

            public ActionModeCallback(Plant plant, MainActivity parent)
            {
                this.plant = plant;
                this.parent = parent;
            }

            public bool OnCreateActionMode(ActionMode? mode, IMenu? menu)
            {
                // The title shows the full stored name, not the shortened button text.
                mode.Title = plant.XMLData.Name;
                mode.MenuInflater.Inflate(Resource.Menu.plant_action_menu, menu);
                return true;
            }

            public bool OnPrepareActionMode(ActionMode? mode, IMenu? menu)
            {
                // Returning false tells Android the menu did not need updating.
                return false;
            }

            public bool OnActionItemClicked(ActionMode? mode, IMenuItem? item)
            {
                switch (item.ItemId)
                {
                    // MainActivity takes over dragging; the flag lets copy, hide or delete end the
                    // move, and move() clears it when the new position arrives.
                    case Resource.Id.pAction_move:
                        parent.startPlantMove(plant);
                        plant.buttonData.beingMoved = true;
                        mode.Finish();
                        return true;

                    case Resource.Id.pAction_copy:
                        // Ends any move in progress, even one for a different plant, before
                        // copying.
                        parent.endPlantMove();
                        plant.buttonData.beingMoved = false;
                        CopyPlantToClipboard(plant);
                        mode.Finish();
                        return true;

                    case Resource.Id.pAction_hide:
                        // Hiding works per type: the button is hidden and MainActivity marks the
                        // whole type layer hidden. Undefined plants only get a message, and the
                        // action mode stays open in that case.
                        if (plant.buttonData.beingMoved)
                        {
                            parent.endPlantMove();
                            plant.buttonData.beingMoved = false;
                        }
                        //If am hiding an undefined type plant, then dialog box is opened to allow
                        //the user to reset plant's type
                        if (plant.derivedData.plantType == typeOfPlant.PLANT_TYPE_UNDEFINED)
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AlertDialog.Builder(parent, Resource.Style.MyAppAlertDialog);
                            builder.SetTitle("Cannot hide plant of undefined type");
                            builder.SetMessage("Click on the plant to set a plant type (tree, shrub, etc.)");
                            builder.SetPositiveButton("OK", (senderAlert, args) => {
                                return;
                            });

                            builder.Create().Show();

                        }
                        else //Hide plant and remove its layer from display options
                        {
                            plant.show(false);
                            parent.setPlantTypeHidden(plant.derivedData.plantType);
                            mode.Finish();
                        }
                        return true;

                    case Resource.Id.pAction_delete:
                        // The action mode finishes as soon as the dialog is shown; deletion itself
                        // happens only in the Delete callback.
                        AndroidX.AppCompat.App.AlertDialog.Builder alert = new AlertDialog.Builder(parent, Resource.Style.MyAppAlertDialog);
                        alert.SetTitle("Delete " + plant.XMLData.Name + "?");
                        alert.SetMessage("This action cannot be undone!");
                        alert.SetIcon(Resource.Drawable.booknow);
                        alert.SetPositiveButton("Delete", (senderAlert, args) => {
                            if (plant.buttonData.beingMoved)
                            {
                                parent.endPlantMove();
                                plant.buttonData.beingMoved = false;
                            }
                            // The button is removed first, then the tag and Action code become
                            // removed so getXMLTag() returns 'X'; isValid false stops
                            // createButton() from bringing the button back.
                            plant.DeletePlantButton();
                            //Change action tag to removed (displayed in information fragment)
                            plant.derivedData.plantTag = typeActionTag.ACTION_TAG_REMOVED;
                            plant.derivedData.isValidPlant = false;
                            plant.XMLData.Action = plant.PlantTagTypeToXML(typeActionTag.ACTION_TAG_REMOVED);
                            parent.plantDataHasChanged = true;
                            Toast.MakeText(parent, plant.XMLData.Name + " deleted", ToastLength.Short).Show();
                        });
                        alert.SetNegativeButton("Cancel", (senderAlert, args) => {
                            return;
                        });
                        alert.Create().Show();
                        mode.Finish();
                        return true;

                    default:
                        LogFile.WriteError("Invalid action mode request");
                        // Returning false lets Android handle the unknown item.
                        return false;
                }
            }

            /// <summary>
            /// Puts the same extras the information activity receives into an intent clip labelled
            /// 'PlantRecorderPlant', replacing the primary clip; decimals are in the locale's
            /// format, as ExtractXMLData(Intent) expects.
            /// </summary>
            private void CopyPlantToClipboard(Plant plant)
            {
                //Write to clipboard
                ClipboardManager manager = (ClipboardManager)(parent.GetSystemService(Context.ClipboardService));

                Intent intent = new Intent();
                plant.PopulatePlantIntent(intent);
                ClipData data = ClipData.NewIntent("PlantRecorderPlant", intent);
                manager.PrimaryClip = data;
            }

            public void OnDestroyActionMode(ActionMode? mode)
            {
            }
        }

        /// <summary>
        /// Replaces the button with one built from the type's layout. Callers must update
        /// derivedData.plantType and defaultSpread first, because createButton() reads them, as
        /// ExtractXMLData(Intent) does; the new button gets a new ID.
        /// </summary>
        public void changeType(typeOfPlant newType)
        {
            AppCompatButton button = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);
            try
            {
                plantLayout.RemoveView(button);
                button.Dispose();
            }
            catch
            {
                LogFile.WriteError("Unable to remove plant.");
            }

            // A type whose layer is hidden gets a hidden button and a toast explaining why the
            // plant vanished.
            bool showInPlan = mainActivity.typeIsShown(newType);
            if (!showInPlan)
                Toast.MakeText(mainActivity, "Changing type moves plant to hidden layer.", ToastLength.Long).Show();

            createButton(showInPlan);
        }

        /// <summary>
        /// Example: an old size of 100 at X 200 has its centre at 250; a new size of 60 gives X
        /// 220, centre still 250. Odd sizes lose a pixel to integer division.
        /// </summary>
        private void changeButtonSize(AppCompatButton button, int oldButtonSize, int newButtonSize)
        {
            //Adjust x and y for new size, maintaining plant's centre position 
            button.SetX(button.GetX() + oldButtonSize / 2);
            button.SetY(button.GetY() + oldButtonSize / 2);

            button.LayoutParameters.Width = newButtonSize;
            button.LayoutParameters.Height = newButtonSize;

            //Move button origin so plants remain centred if spread changed
            button.SetX(button.GetX() - newButtonSize / 2);
            button.SetY(button.GetY() - newButtonSize / 2);
        }

        //If plant has been dragged, then update centre position, its XML equivalent
        //and mark the plant as 'Moved' if appropriate
        public void move(float newX, float newY)
        {
            // newX and newY are centre positions in the same pre-scale units as centrePos, which
            // is why the button corner below multiplies by the default scale.
            buttonData.centrePosX = newX;
            buttonData.centrePosY = newY;

            //Change to instrument coordinates for writing to XML file later
            ConvertPlanPosXToXML(buttonData.centrePosX);
            ConvertPlanPosYToXML(buttonData.centrePosY);

            // The XML position and the save flag change even when no button is found; only the
            // on-screen update and the tag change need the button.
            AppCompatButton button = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);
            if (button != null)
            {
                button.SetX(buttonData.centrePosX * PlantMapping.getPlanDefaultScale() - buttonData.buttonSize / 2);
                button.SetY(buttonData.centrePosY * PlantMapping.getPlanDefaultScale() - buttonData.buttonSize / 2);

                // Ends MainActivity's move mode and clears the flag the move action set.
                mainActivity.endPlantMove();
                buttonData.beingMoved = false;

                //Change action tag (to be displayed in the info fragment)
                if (derivedData.plantTag != typeActionTag.ACTION_TAG_NEW 
                    && derivedData.plantTag != typeActionTag.ACTION_TAG_TO_BE_PLANTED)
                {
                    //moved plant now leaves NEW and TO BE PLANTED alone
                    derivedData.plantTag = typeActionTag.ACTION_TAG_MOVED;
                    // Any other tag, including to-be-moved, to-be-removed or none, becomes MOVED
                    // and is stored as 'M'.
                    XMLData.Action = PlantTagTypeToXML(typeActionTag.ACTION_TAG_MOVED);
                }
            }

            mainActivity.plantDataHasChanged = true;
        }

        /// <summary>
        /// Rebuilds the colour from its red, green and blue parts, so the result is always fully
        /// opaque: a resource colour of 0x80FF0000 comes back as opaque red.
        /// </summary>
        public static Android.Graphics.Color GetColorFromInteger(int color)
        {
            return Android.Graphics.Color.Rgb(Android.Graphics.Color.GetRedComponent(color),
                Android.Graphics.Color.GetGreenComponent(color),
                Android.Graphics.Color.GetBlueComponent(color));
        }

        /// <summary>
        /// False for plants without a button or not valid, so removed plants never match a type,
        /// whatever type they store.
        /// </summary>
        public bool isOfType(typeOfPlant type)
        {
            if (buttonData.ButtonId == BUTTON_NOT_CREATED || !derivedData.isValidPlant)
                return false;

            if (derivedData.plantType == type)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Applies visibility, clickability and colour. When showing, untagged, new and moved
        /// plants get type colours and other tags their tag colours; the optional button argument
        /// saves a lookup right after creation.
        /// </summary>
        public void show(bool isShown, AppCompatButton plantButton = null)
        {
            if (buttonData.ButtonId == BUTTON_NOT_CREATED)
            {
                LogFile.WriteError("show(): Button has not been created. Returning.");
                return;
            }


            if (plantButton == null)
            {
                plantButton = mainActivity.FindViewById<AppCompatButton>(buttonData.ButtonId);

                if (plantButton == null)
                {
                    LogFile.WriteError("show(): No button for this plant. Returning.");
                    return;
                }
            }
            if (isShown)
            {
                //If new or moved, show in type's default colour
                //Other cases, show in the colour associated with those cases
                if (derivedData.plantTag == typeActionTag.ACTION_TAG_NONE ||
                    derivedData.plantTag == typeActionTag.ACTION_TAG_NEW ||
                    derivedData.plantTag == typeActionTag.ACTION_TAG_MOVED)
                {
                    Android.Graphics.Color drawableColour = getDefaultColourForType(derivedData.plantType);
                    plantButton.Background.SetColorFilter(
                        BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(drawableColour, BlendModeCompat.SrcAtop));
                    plantButton.SetTextColor(getDefaultTextColourForType(derivedData.plantType));
                }
                else
                {
                    setTaggedColour(plantButton, derivedData.plantTag);
                }

                // Text auto-sizes between 1 and 20 sp in 1 sp steps to fit the square button.
                TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(plantButton,
                        CONST_minButtonTextSize,
                        CONST_maxButtonTextSize, 1,
                        (int)Android.Util.ComplexUnitType.Sp);
                plantButton.Visibility = ViewStates.Visible;
                plantButton.Clickable = true;
                plantButton.LongClickable = true;
                buttonData.isShown = true;
            }
            else
            {
                // Gone buttons take no layout space and cannot be clicked or long-pressed.
                plantButton.Visibility = ViewStates.Gone;
                plantButton.Clickable = false;
                plantButton.LongClickable = false;
                buttonData.isShown = false;
            }
        }

        //Pass plant information to next activity
        private void PopulatePlantIntent(Intent intent)
        {
            //populate Intent with information to pass to the next activity
            intent.PutExtra("Name", XMLData.Name);
            // Type and Tag go as enum ints so ExtractXMLData(Intent) can cast them straight back.
            intent.PutExtra("Type", (int)derivedData.plantType);

            //Conversions from UK to local decimal/currency strings required because the XML database 
            //file always uses UK standard for decimal/currency signs; needed for editing

            string nativeDoubleDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            string nativeCurrencyDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator;

            //always store in XML files as .! This is the CSV standard
            if (nativeDoubleDecimalSeparator != ".")
            {
                // Example with a ',' locale: stored '1.5' is sent as '1,5', and
                // ExtractXMLData(Intent) restores '.' on the way back.
                intent.PutExtra("Spread", replaceUKDecimalSignWithForeign(XMLData.Spread, nativeDoubleDecimalSeparator));
                intent.PutExtra("Height", replaceUKDecimalSignWithForeign(XMLData.Height, nativeDoubleDecimalSeparator));
            }
            else
            {
                intent.PutExtra("Spread", XMLData.Spread);
                intent.PutExtra("Height", XMLData.Height);
            }

            intent.PutExtra("Awards", XMLData.Awards);
            intent.PutExtra("Evergreen", XMLData.Evergreen);
            intent.PutExtra("Shade", XMLData.Shade);
            intent.PutExtra("Water", XMLData.Water);
            intent.PutExtra("Country", XMLData.Country);
            intent.PutExtra("Region", XMLData.Region);
            intent.PutExtra("Habitat", XMLData.Habitat);
            intent.PutExtra("Comment", XMLData.Comment);
            intent.PutExtra("Bed", XMLData.BedName);
            intent.PutExtra("Tag", (int)derivedData.plantTag);
            intent.PutExtra("Supplier", XMLData.Supplier);
            //Convert back to local format
            if (nativeCurrencyDecimalSeparator != ".")
            {
                // Uses the currency separator, matching the conversion made when Price comes back.
                intent.PutExtra("Price", replaceUKDecimalSignWithForeign(XMLData.PurchasePrice, nativeCurrencyDecimalSeparator));
            }
            else
            {
                intent.PutExtra("Price", XMLData.PurchasePrice);
            }
            intent.PutExtra("PurchaseDate", XMLData.PurchaseDate);
            intent.PutExtra("Note", XMLData.PlantNote);
            // The 12 m limit is sent under a key shared through Const_ID_IntentTags.
            intent.PutExtra(Const_ID_IntentTags.IntentTag_maxSpread, CONST_maxSpread);
        }

        /// <summary>
        /// One slot shared by all Plant instances, holding the receiver registered by the latest
        /// click; OnReceive unregisters whatever it holds and clears it.
        /// </summary>
        private static InformationBroadcastReceiver dataMessageReceiver;

        /// <summary>
        /// Carries updates from the information activity back into the plant whose button was
        /// clicked.
        /// </summary>
        internal class InformationBroadcastReceiver : BroadcastReceiver
        {
            Plant currentPlant;
            MainActivity displayActivity;

            //This receiver gets attached to each individual plant
            //that has had its information window opened. This is 
            //not great.
            public InformationBroadcastReceiver(Plant receivingPlant, MainActivity activity)
            {
                currentPlant = receivingPlant;
                displayActivity = activity;
            }
            /// <summary>
            /// Applies the broadcast's extras to the plant this receiver was created for, then
            /// unregisters and clears the shared receiver so later broadcasts do not reach that
            /// plant.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                currentPlant.ExtractXMLData(intent);
                // Broadcast messages are broadcast to all activities, 
                // so if an activity gets more than one broadcast receiver, then they are all 
                // registered. This means you cannot 'pick and mix' in messages easily.
                // Only register one receiver per plant, and once the update has come through
                // remove all pending broadcast receivers
                if (dataMessageReceiver != null)
                    LocalBroadcastManager.GetInstance(context).UnregisterReceiver(dataMessageReceiver);
                dataMessageReceiver = null;
            }
        }

        /// <summary>
        /// The test is &gt;=, so a name of exactly 20 characters also gets '...' appended.
        /// </summary>
        private string displayName()
        {
            //Truncate name if it's longer than a certain number of characters
            //because name is longer than button
            if (XMLData.Name.Length >= CONST_nameDisplayLength)
            {
                try
                {
                    string shortenedName = XMLData.Name.Substring(0, CONST_nameDisplayLength);
                    shortenedName += "...";
                    return shortenedName;
                }
                catch
                {
                    LogFile.WriteError("Unable to shorten plant name for display");
                    return XMLData.Name;
                }
            }
            else
                return XMLData.Name;
        }

        //This method swaps signs like . , and '.' to the device's locale equivalents just before
        //the string is displayed in a textView.
        private string replaceUKDecimalSignWithForeign(string inString, string decimalSign)
        {
            try //In case inString is for some reason null
            {
                // Example: '1.5' with ',' gives '1,5'.
                return inString.Replace(".", decimalSign);
            }
            catch
            {
                return inString;
            }
        }

        //So the string can be stored in the XML file
        //Input presumes that a valid device decimal mark has been located in the string.
        private string replaceForeignDecimalSignWithUK(string inString, string decimalSign)
        {
            try //In case inString is for some reason null
            {
                // Example: '1,5' with ',' gives '1.5'.
                return inString.Replace(decimalSign, ".");
            }
            catch
            {
                return inString;
            }
        }
    }
}
