/*
 * Shows a plant's type details in editable fields and dropdowns, prefilled from the host
 * activity's intent extras. Each user change is reported back through informationDisplayActivity's
 * static setters. Text fields save their text into one shared field when they gain focus, and
 * publish only if the text differs when focus leaves. Height and spread are also parsed and
 * reformatted in the current UI culture. Dropdowns are filled from array resources and preset by
 * turning stored codes into list positions; picks are turned back into codes, except the first
 * selection event each one raises during setup.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Java.Util;
using PlantRecorder.Utils;

namespace PlantRecorder
{
	/// <summary>
	/// Reads its starting values from Activity.Intent and writes changes through
	/// informationDisplayActivity's static setters, whose shared intent exists only once that
	/// activity's OnCreate has run.
	/// </summary>
	public class FragmentTypeInfo : AndroidX.Fragment.App.Fragment
    {
		/// <summary>
		/// Each of these four flags starts false and is set by its spinner's first ItemSelected
		/// event, which fires for the preset selection, so that event is not published as a user
		/// change.
		/// </summary>
		private Boolean plantTypeSpinnerInitialised = false;
		private Boolean shadeSpinnerInitialised = false;
		private Boolean waterSpinnerInitialised = false;
		private Boolean evergreenSpinnerInitialised = false;

		/// <summary>
		/// Focus target that every spinner handler uses to pull focus away from the text fields.
		/// </summary>
		private TextView nameFieldTitle;
		/// <summary>
		/// Shared by all text fields: set to a field's text when it gains focus and compared when
		/// it loses focus, so it holds the text of whichever field gained focus most recently.
		/// </summary>
		private String initialViewText;

		public static FragmentTypeInfo newInstance()
		{
			return new FragmentTypeInfo();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            // Inflated without attaching to the container; the fragment returns the view for the
            // framework to add.
            View rootView = inflater.Inflate(Resource.Layout.fragment_type_info, container, false);

			// name
            nameFieldTitle = rootView.FindViewById<TextView>(Resource.Id.nameTitleField); 
            EditText nameText = rootView.FindViewById<EditText>(Resource.Id.nameValueField);
            // Each field is prefilled from the same extra key that its setter later writes, so the
            // outgoing broadcast uses matching names.
            nameText.Text = Activity.Intent.GetStringExtra("Name");
			nameText.FocusChange += (sender, e) =>
			{
				HandleFocusChange_Name(e.HasFocus, nameText);
			};

			// award
			EditText awardsText = rootView.FindViewById<EditText>(Resource.Id.AwardsValueField);
			awardsText.Text = Activity.Intent.GetStringExtra("Awards");
			awardsText.FocusChange += (sender, e) =>
			{
				HandleFocusChange_AwardsText(e.HasFocus, awardsText);
			};

            // height
			EditText plantHeight = rootView.FindViewById<EditText>(Resource.Id.HeightValueField);
			plantHeight.Text = Activity.Intent.GetStringExtra("Height");
			plantHeight.FocusChange += (sender, e) =>
			{
				HandleFocusChange_HeightText(e.HasFocus, plantHeight);
			};

            // spread
			EditText plantSpread = rootView.FindViewById<EditText>(Resource.Id.SpreadValueField);
			plantSpread.Text = Activity.Intent.GetStringExtra("Spread");
			// Spread also listens for the keyboard's Done action, which clears focus so the
			// focus-loss validation runs.
			plantSpread.EditorAction += plantSpread_EditorAction;
			plantSpread.FocusChange += (sender, e) =>
			{
				HandleFocusChange_SpreadText(e.HasFocus, plantSpread);
			};

            // shade
            Spinner shadeSpinner = rootView.FindViewById<Spinner>(Resource.Id.ShadeValueField);
            // Each spinner is preset before its ItemSelected handler is attached; the event
            // produced by that preset is later swallowed by the spinner's initialised flag.
            SpinnerShade_initialise(shadeSpinner);
            shadeSpinner.ItemSelected += shadeSpinner_ItemSelected;

            // water requirement
            Spinner waterSpinner = rootView.FindViewById<Spinner>(Resource.Id.WaterValueField);
            spinnerWater_initialise(waterSpinner);
			waterSpinner.ItemSelected += waterSpinner_ItemSelected;

            // plant type
            Spinner spinnerPlantType = rootView.FindViewById<Spinner>(Resource.Id.PlantTypeValueField);
            SpinnerPlantType_initialise(spinnerPlantType);
            spinnerPlantType.ItemSelected += plantType_ItemSelected;

			// evergreen
			Spinner evergreenSpinner = rootView.FindViewById<Spinner>(Resource.Id.EvergreenValueField);
			SpinnerFoliageType_initialise(evergreenSpinner);
			evergreenSpinner.ItemSelected += foliageTypeSpinner_ItemSelected;

			// country of origin
            EditText countryOfOrigin = rootView.FindViewById<EditText>(Resource.Id.CountryValueField);
            countryOfOrigin.Text = Activity.Intent.GetStringExtra("Country");
			countryOfOrigin.FocusChange += (sender, e) =>
			{
				HandleFocusChange_CountryOfOrigin(e.HasFocus, countryOfOrigin);
			};

            // region of origin
            EditText regionOfOrigin = rootView.FindViewById<EditText>(Resource.Id.RegionValueField);
            regionOfOrigin.Text = Activity.Intent.GetStringExtra("Region");
			regionOfOrigin.FocusChange += (sender, e) =>
			{
				HandleFocusChange_RegionOfOrigin(e.HasFocus, regionOfOrigin);
			};

            // plant habitat
            EditText habitat = rootView.FindViewById<EditText>(Resource.Id.HabitatValueField);
			habitat.Text = Activity.Intent.GetStringExtra("Habitat");
			habitat.FocusChange += (sender, e) =>
			{
				HandleFocusChange_Habitat(e.HasFocus, habitat);
			};

            // plant comment
			EditText commentText = rootView.FindViewById<EditText>(Resource.Id.CommentValueField);
			commentText.Text = Activity.Intent.GetStringExtra("Comment");
			commentText.FocusChange += (sender, e) =>
			{
				HandleFocusChange_TypeComment(e.HasFocus, commentText);
			};

			return rootView;
		}

		/// <summary>
		/// Publishes the name only when focus leaves with text different from what the field held
		/// when it gained focus.
		/// </summary>
		private void HandleFocusChange_Name(Boolean hasFocus, EditText view)
		{
			// Recolours the text to the highlight colour while focused and to the background
			// colour otherwise.
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetName(view.Text);
				}
			}
		}

		/// <summary>
		/// Same save-and-compare pattern as the name field, publishing the awards text.
		/// </summary>
		private void HandleFocusChange_AwardsText(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetAward(view.Text);
				}
			}
		}

		/// <summary>
		/// On focus gain, restricts input to digits and the locale's decimal separator. On focus
		/// loss with changed text, parses in the current UI culture, rewrites with one decimal
		/// place and publishes; unparseable text is replaced by the previous value, which is then
		/// published.
		/// </summary>
		private void HandleFocusChange_HeightText(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
				// From API 26 a locale-aware DigitsKeyListener with no sign and a decimal point is
				// used; older versions build a character list, and keep the existing listener when
				// the separator is already '.'.
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					Locale currentCulture = Locale.GetDefault(Locale.Category.Display);
					view.KeyListener = DigitsKeyListener.GetInstance(currentCulture, false, true);
				}
				else
				{
					string decimalSeparator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
					if (decimalSeparator != ".")
					{
						// For a culture whose separator is a comma this gives "0123456789,".
						string allowedChars = "0123456789" + decimalSeparator;
						view.KeyListener = DigitsKeyListener.GetInstance(allowedChars);
					}
				}
			}
			else
			{
				if (view.Text != initialViewText)
				{
					// Empty text skips parsing and is published as an empty height.
					if (view.Text != "")
					{
						// try to convert entered text into double and format it back in the current culture
						if (Double.TryParse(view.Text, NumberStyles.Float, CultureInfo.CurrentUICulture, out Double plantHeight))
						{
							// Format "#.0" rounds to one decimal and drops a zero integer part:
							// with '.' as separator 1.27 becomes "1.3" and 0.5 becomes ".5".
							try
							{
								// plant height already checked for validity
								view.Text = string.Format(CultureInfo.CurrentUICulture, "{0:#.0}", plantHeight);
							}
							catch
							{
								string err = string.Format("Type info: invalid plant height {0}", plantHeight);
								Toast.MakeText(this.Context, err, ToastLength.Short).Show();
								LogFile.WriteError(err);
								view.Text = initialViewText;
							}

						}
						else // invalid plant height
						{
							view.Text = initialViewText;
							Toast.MakeText(this.Context, "Invalid plant height entered. Keeping previous", ToastLength.Short).Show();
						}
					}
					// Publishes whatever the field now shows, so a rejected entry republishes the
					// previous text.
					informationDisplayActivity.IntentSetPlantHeight(view.Text);
				}
			}
		}

		/// <summary>
		/// On Done, clearing focus fires the focus-loss branch of HandleFocusChange_SpreadText,
		/// then the soft keyboard is hidden using the field's window token; other actions are
		/// ignored.
		/// </summary>
		private void plantSpread_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == ImeAction.Done)
			{
				EditText spreadText = (EditText)sender;
				
				spreadText.ClearFocus();
				var imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(spreadText.WindowToken, 0);
			}
		}

		/// <summary>
		/// Same input restriction and parse-and-reformat as height, plus an upper cap, and empty
		/// text is reverted rather than published as empty.
		/// </summary>
		private void HandleFocusChange_SpreadText(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
				// check user will be able to enter locale-specific decimal point symbol
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					Locale currentCulture = Locale.GetDefault(Locale.Category.Display);
					view.KeyListener = DigitsKeyListener.GetInstance(currentCulture, false, true);
				}
				else
				{
					string decimalSeparator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;		
					if (decimalSeparator != ".")
					{
						string allowedChars = "0123456789" + decimalSeparator;
						view.KeyListener = DigitsKeyListener.GetInstance(allowedChars);
					}
				}
			}
			else
			{
				if (view.Text != initialViewText)
				{
					if (view.Text != "")
					{
						// try to convert entered text into double and format it back in the current culture
						if (Double.TryParse(view.Text, NumberStyles.Float, CultureInfo.CurrentUICulture, out Double plantSpread))
						{
							// limit spread to maximum allowed
							float maxSpread = Activity.Intent.GetFloatExtra(Const_ID_IntentTags.IntentTag_maxSpread, 2f);
							// The cap comes from the intent's max-spread extra, defaulting to 2;
							// entering 3.5 with the default gives a toast and the text "2.0".
							if (plantSpread > maxSpread)
							{
								plantSpread = maxSpread;
								string msg = string.Format("Spread limited to maximum: {0}m", maxSpread);
								Toast.MakeText(this.Context, msg, ToastLength.Short).Show();
							}

							try
							{
								// plant spread already checked for validity
								view.Text = string.Format(CultureInfo.CurrentUICulture, "{0:#.0}", plantSpread);
							}
							catch
                            {
                                string err = string.Format("Type info: invalid plant spread {0}", plantSpread);
								Toast.MakeText(this.Context, err, ToastLength.Short).Show();
								LogFile.WriteError(err);
								view.Text = initialViewText;
							}
						}
						else // invalid spread
						{
							view.Text = initialViewText;
							Toast.MakeText(this.Context, "Invalid spread entered. Retaining previous.", ToastLength.Short).Show();
						}
					}
					else // zero length
					{
						// The restored previous value is published below like every other outcome
						// of a changed field.
						view.Text = initialViewText;
						Toast.MakeText(this.Context, "Spread cannot be zero. Retaining previous.", ToastLength.Short).Show();
					}
					informationDisplayActivity.IntentSetPlantSpread(view.Text);
				}
			}
		}

		///
		/// Shade
		///
		private void SpinnerShade_initialise(Spinner spinner)
		{
			// Adapter is built from the application context with the shared spinner layouts;
			// position 0 is the blank entry that unknown codes map to.
			var adapter = ArrayAdapter.CreateFromResource(this.Activity.ApplicationContext, Resource.Array.ShadeArray, Resource.Layout.spinnerShade);
			adapter.SetDropDownViewResource(Resource.Layout.spinnerPlantShadeDropdown);
			spinner.Adapter = adapter;

			// Get data
			string shade = Activity.Intent.GetStringExtra("Shade");

			// Preset display
			spinner.SetSelection(ShadeToSpinnerSelection(shade)); // preset dropdown
		}

		/// <summary>
		/// Pulls focus to the name title, then, after the setup event, converts the chosen position
		/// back to a shade code and publishes it.
		/// </summary>
		void shadeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// close the keyboard
			nameFieldTitle.RequestFocus();

			if (shadeSpinnerInitialised == true)
			{
				var spinner = (Spinner)sender;
				informationDisplayActivity.IntentSetShade(SpinnerSelectionToShade(spinner.SelectedItemPosition));
			}
			else
			{
				shadeSpinnerInitialised = true;
			}
		}

		///
		/// Water
		///
		private void spinnerWater_initialise(Spinner spinner)
		{
			// Same construction as the shade spinner, using the water array and the "Water" extra.
			var adapter = ArrayAdapter.CreateFromResource(this.Activity.ApplicationContext, Resource.Array.WaterArray, Resource.Layout.spinnerShade);
			adapter.SetDropDownViewResource(Resource.Layout.spinnerPlantShadeDropdown);
			spinner.Adapter = adapter;

			// Get data
			string water = Activity.Intent.GetStringExtra("Water");

			// Preset display
			spinner.SetSelection(WaterToSpinnerSelection(water)); // preset dropdown
		}

		/// <summary>
		/// Publishes the water code for the chosen position, after skipping the setup event.
		/// </summary>
		void waterSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// close the keyboard
			nameFieldTitle.RequestFocus();

			if (waterSpinnerInitialised == true)
			{
				var spinner = (Spinner)sender;
				informationDisplayActivity.IntentSetWater(SpinnerSelectionToWaterRequirement(spinner.SelectedItemPosition));
			}
			else
			{
				waterSpinnerInitialised = true;
			}
		}

		///
		/// Plant Type
		///
		private void SpinnerPlantType_initialise(Spinner spinner)
		{
			// The stored type is an int extra cast to typeOfPlant, defaulting to
			// PLANT_TYPE_UNDEFINED, which maps to position 0.
			var adapter = ArrayAdapter.CreateFromResource(this.Activity.ApplicationContext, Resource.Array.PlantTypeArray, Resource.Layout.spinnerShade);
			adapter.SetDropDownViewResource(Resource.Layout.spinnerPlantShadeDropdown);
			spinner.Adapter = adapter;

			// Get data
			typeOfPlant plantType = (typeOfPlant)Activity.Intent.GetIntExtra("Type", (int)typeOfPlant.PLANT_TYPE_UNDEFINED);

			// Preset display
			spinner.SetSelection(PlantTypeToSpinnerSelection(plantType)); // preset dropdown
		}
		/// <summary>
		/// Publishes the plant type for the chosen position, after skipping the setup event.
		/// </summary>
		void plantType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// close the keyboard
			nameFieldTitle.RequestFocus();
			if (plantTypeSpinnerInitialised == true)
			{
				var spinner = (Spinner)sender;
				informationDisplayActivity.IntentSetPlantType(SpinnerSelectionToPlantType(spinner.SelectedItemPosition));
			}
			else
			{
				plantTypeSpinnerInitialised = true;
			}
		}

		///
		/// Foliage Type
		///
		private void SpinnerFoliageType_initialise(Spinner spinner)
		{
			var adapter = ArrayAdapter.CreateFromResource(this.Activity.ApplicationContext, Resource.Array.EvergreenArray, Resource.Layout.spinnerShade);
			adapter.SetDropDownViewResource(Resource.Layout.spinnerPlantShadeDropdown);
			spinner.Adapter = adapter;
			// The foliage code is read as a string extra under the "Evergreen" key.
			string foliageType = Activity.Intent.GetStringExtra("Evergreen");
			spinner.SetSelection(FoliageTypeToSpinnerSelection(foliageType));
		}
		/// <summary>
		/// Publishes the foliage code for the chosen position back under the same key.
		/// </summary>
		void foliageTypeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// close the keyboard
			nameFieldTitle.RequestFocus();

			// ignore the first callback as the callback happens at startup
			if (evergreenSpinnerInitialised == true)
			{
				var spinner = (Spinner)sender;
				informationDisplayActivity.IntentSetFoliageType(SpinnerSelectionToFoliageType(spinner.SelectedItemPosition));
			}
			else
			{
				evergreenSpinnerInitialised = true;
			}
		}

		///
		/// Plant Location
		///
		private void HandleFocusChange_CountryOfOrigin(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetCountry(view.Text);
				}
			}
		}

		/// <summary>
		/// Region, habitat and comment handlers follow the same save-and-compare pattern as
		/// country, each with its own setter.
		/// </summary>
		private void HandleFocusChange_RegionOfOrigin(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetRegionOfOrigin(view.Text);
				}
			}
		}
		
		private void HandleFocusChange_Habitat(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetHabitat(view.Text);
				}
			}
		}
		
		private void HandleFocusChange_TypeComment(Boolean hasFocus, EditText view)
		{
			setFocusTextColour(hasFocus, view);
			if (hasFocus == true)
			{
				initialViewText = view.Text;
			}
			else
			{
				if (view.Text != initialViewText)
				{
					informationDisplayActivity.IntentSetTypeComment(view.Text);
				}
			}
		}

		/// <summary>
		/// Maps a stored code to positions 1 to 6 for the six known codes; null, empty or unknown
		/// codes give 0. Example: "1-2" gives 4, and SpinnerSelectionToShade(4) gives "1-2" back.
		/// </summary>
		private int ShadeToSpinnerSelection(string shadeRequirement)
		{
			// translate given shade requirement into list item, noting:
			// 0 = none, 0-1 =quarter, 1=half, 1-2=three-quarters, 2=full
			switch (shadeRequirement)
			{
				case "0":
					return 1;
				case "0-1":
					return 2;
				case "1":
					return 3;
				case "1-2":
					return 4;
				case "2":
					return 5;
				case "0-2":
					return 6;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of ShadeToSpinnerSelection; position 0 and any position outside 0 to 6 give the
		/// empty code.
		/// </summary>
		private string SpinnerSelectionToShade(int spinnerSelection)
		{
			switch (spinnerSelection)
			{
				case 0:
					return "";
				case 1:
					return "0";
				case 2:
					return "0-1";
				case 3:
					return "1";
				case 4:
					return "1-2";
				case 5:
					return "2";
				case 6:
					return "0-2";
				default:
					return "";
			}
		}

		/// <summary>
		/// Uses the same code table as shade, so the entries of the water array resource have to
		/// sit in the same order for positions to match codes.
		/// </summary>
		private int WaterToSpinnerSelection(string waterRequirement)
		{
			// translate given water requirement into list item
			switch (waterRequirement)
			{
				case "0":
					return 1;
				case "0-1":
					return 2;
				case "1":
					return 3;
				case "1-2":
					return 4;
				case "2":
					return 5;
				case "0-2":
					return 6;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of WaterToSpinnerSelection; 0 and out-of-range positions give the empty code.
		/// </summary>
		private string SpinnerSelectionToWaterRequirement(int spinnerSelection)
		{
			switch (spinnerSelection)
			{
				case 0:
					return "";
				case 1:
					return "0";
				case 2:
					return "0-1";
				case 3:
					return "1";
				case 4:
					return "1-2";
				case 5:
					return "2";
				case 6:
					return "0-2";
				default:
					return "";
			}
		}

		/// <summary>
		/// Static mapping; positions 1 to 9 follow the order of the plant type array, and any other
		/// value, including PLANT_TYPE_UNDEFINED, gives 0.
		/// </summary>
		public static int PlantTypeToSpinnerSelection(typeOfPlant plantType)
		{
			switch (plantType)
			{
				case typeOfPlant.PLANT_TYPE_PERENNIAL:
					return 1;
				case typeOfPlant.PLANT_TYPE_BIENNIAL:
					return 2;
				case typeOfPlant.PLANT_TYPE_ANNUAL:
					return 3;
				case typeOfPlant.PLANT_TYPE_BULB:
					return 4;
				case typeOfPlant.PLANT_TYPE_GRASS:
					return 5;
				case typeOfPlant.PLANT_TYPE_FERN:
					return 6;
				case typeOfPlant.PLANT_TYPE_CLIMBER:
					return 7;
				case typeOfPlant.PLANT_TYPE_SHRUB:
					return 8;
				case typeOfPlant.PLANT_TYPE_TREE:
					return 9;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse mapping; 0 and out-of-range positions give PLANT_TYPE_UNDEFINED, so each of the
		/// nine listed types survives a round trip.
		/// </summary>
		public static typeOfPlant SpinnerSelectionToPlantType(int spinnerSelection)
		{
			switch (spinnerSelection)
			{
				case 0:
					return typeOfPlant.PLANT_TYPE_UNDEFINED;
				case 1:
					return typeOfPlant.PLANT_TYPE_PERENNIAL;
				case 2:
					return typeOfPlant.PLANT_TYPE_BIENNIAL;
				case 3:
					return typeOfPlant.PLANT_TYPE_ANNUAL;
				case 4:
					return typeOfPlant.PLANT_TYPE_BULB;
				case 5:
					return typeOfPlant.PLANT_TYPE_GRASS;
				case 6:
					return typeOfPlant.PLANT_TYPE_FERN;
				case 7:
					return typeOfPlant.PLANT_TYPE_CLIMBER;
				case 8:
					return typeOfPlant.PLANT_TYPE_SHRUB;
				case 9:
					return typeOfPlant.PLANT_TYPE_TREE;
				default:
					return typeOfPlant.PLANT_TYPE_UNDEFINED;
			}
		}

		/// <summary>
		/// Codes "0", "1" and "2" map to positions 1 to 3; anything else, including null, gives the
		/// blank position 0.
		/// </summary>
		private int FoliageTypeToSpinnerSelection(string foliageType)
        {
            switch (foliageType)
            {
				case "0":
					return 1;
				case "1":
					return 2;
				case "2":
					return 3;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of FoliageTypeToSpinnerSelection; positions outside 1 to 3 give the empty code.
		/// </summary>
		private string SpinnerSelectionToFoliageType(int spinnerSelection)
        {
			switch (spinnerSelection)
			{
				case 0:
					return "";
				case 1:
					return "0";
				case 2:
					return "1";
				case 3:
					return "2";
				default:
					return "";
			}
		}

		/// <summary>
		/// Colour resources are read as strings and passed to ParseColor, so their text has to be
		/// in a form it accepts, such as #RRGGBB.
		/// </summary>
		private void setFocusTextColour(bool hasFocus, EditText view)
		{
			string colourStr;
			if (hasFocus == true)
			{
				colourStr = Resources.GetString(Resource.Color.text_box_highlight);
			}
			else
			{
				colourStr = Resources.GetString(Resource.Color.text_box_background);
			}
			view.SetTextColor(Android.Graphics.Color.ParseColor(colourStr));
		}
    }
}
