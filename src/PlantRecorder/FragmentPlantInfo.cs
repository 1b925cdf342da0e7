/*
 * Shows and edits one plant's details. Each field is filled from the hosting activity's Intent
 * extras, and each change is passed on through the matching IntentSet method of
 * informationDisplayActivity. The text fields share one pattern: gaining focus tints the text and
 * stores it in initialViewText, and losing focus sends the text only if it differs. The purchase
 * date comes from a date picker instead of typing. The action-tag spinner converts between
 * positions and typeActionTag values with two switch methods that must stay inverses of each
 * other.
 */
namespace PlantRecorder
{
    using System;

    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using Android.Views.InputMethods;
    using Android.Text.Method;
    using Android.Graphics;

    using AndroidX.Fragment.App;

    using PlantRecorder.Utils;

    public class FragmentPlantInfo : Fragment
    {
        /// <summary>
        /// Static, so every instance shares it. The first ItemSelected call after it is reset only
        /// sets it, so the initial selection is not sent back as an edit.
        /// </summary>
        static bool plantTagSpinnerInitialised;

        private TextView bedFieldTitle;

        private EditText dateView;

        /// <summary>
        /// One snapshot serves every field. This relies on one field being edited at a time: the
        /// value stored on gaining focus, or before a date change, is what the next lost-focus or
        /// after-change check compares with.
        /// </summary>
        private string initialViewText;

        public static FragmentPlantInfo newInstance()
        {
            return new FragmentPlantInfo();
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_plantinfo, container, false);

            // Reset here because the field is static and an earlier view may have left it true.
            plantTagSpinnerInitialised = false;

            bedFieldTitle = view.FindViewById<TextView>(Resource.Id.fc_plantBedTitle);
            EditText bedName = view.FindViewById<EditText>(Resource.Id.fc_plantBed);
            // Each field's text is set before its handlers are attached, so loading the Intent
            // values sends nothing back.
            bedName.Text = Activity.Intent.GetStringExtra("Bed");
            bedName.FocusChange += (sender, e) => HandleFocusChange_BedName(e.HasFocus, bedName);

            Spinner actionSpinner = view.FindViewById<Spinner>(Resource.Id.fc_plantTag);
            SpinnerAction_initialise(actionSpinner);
            actionSpinner.ItemSelected += actionSpinner_ItemSelected;

            EditText supplierName = view.FindViewById<EditText>(Resource.Id.fc_supplierName);
            supplierName.Text = Activity.Intent.GetStringExtra("Supplier");
            supplierName.FocusChange += (sender, e) => HandleFocusChange_SupplierName(e.HasFocus, supplierName);

            EditText purchasePrice = view.FindViewById<EditText>(Resource.Id.fc_purchasePrice);
            string currency = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencySymbol;
            // The price is stored without a currency symbol. The current UI culture's symbol is
            // prepended for display and stripped again before a change is sent; for example, "4.5"
            // with symbol "£" shows as "£4.5".
            purchasePrice.Text = currency + Activity.Intent.GetStringExtra("Price");
            // Done on the keyboard clears focus, which runs the lost-focus handler below and so
            // commits the price.
            purchasePrice.EditorAction += PurchasePrice_EditorAction;
            purchasePrice.FocusChange += (sender, e) => HandleFocusChange_PurchasePrice(e.HasFocus, purchasePrice);

            dateView = view.FindViewById<EditText>(Resource.Id.fc_datePurchased);
            dateView.Text = Activity.Intent.GetStringExtra("PurchaseDate");
            dateView.FocusChange += DateView_FocusChange;
            dateView.BeforeTextChanged += DateView_BeforeTextChanged;
            dateView.AfterTextChanged += DateView_AfterTextChanged;


            EditText commentText = view.FindViewById<EditText>(Resource.Id.fc_comment2);
            commentText.Text = Activity.Intent.GetStringExtra("Note");
            commentText.FocusChange += (sender, e) => HandleFocusChange_IndividualComment(e.HasFocus, commentText);

            return view;
        }

        void HandleFocusChange_BedName(bool hasFocus, EditText view)
        {
            setFocusTextColour(hasFocus, view);
            if (hasFocus)
            {
                initialViewText = view.Text;
            }
            else
            {
                if (view.Text != initialViewText)
                {
                    informationDisplayActivity.IntentSetBedName(view.Text);
                }
            }
        }

        private void SpinnerAction_initialise(Spinner spinner)
        {
            // The list order fixes each tag's position: the empty entry at 0 means no tag, and
            // entries 1 to 6 follow the order returned by ActionToSpinnerSelection and the enabled
            // rows of CustomSpinnerAdapter.
            System.Collections.Generic.List<string> actionTags = new System.Collections.Generic.List<string>();

            actionTags.Add("");
            actionTags.Add(GetString(Resource.String.fieldActionTag_2left));
            actionTags.Add(GetString(Resource.String.fieldActionTag_2top));
            actionTags.Add(GetString(Resource.String.fieldActionTag_notPresent));
            actionTags.Add(GetString(Resource.String.fieldActionTag_present));
            actionTags.Add(GetString(Resource.String.fieldActionTag_recordedNew));
            actionTags.Add(GetString(Resource.String.fieldActionTag_recordedRemoved));

            var adapter = new CustomSpinnerAdapter(Activity.ApplicationContext,
                Resource.Layout.spinner_item_custom, actionTags);
            adapter.SetDropDownViewResource(Resource.Layout.spinner_dropdownitem_custom);
            spinner.Adapter = adapter;

            // A missing Tag extra reads as 0. Any value with no case in ActionToSpinnerSelection
            // selects position 0.
            var plantTag = (typeActionTag)Activity.Intent.GetIntExtra("Tag", (int)typeActionTag.ACTION_TAG_NONE);
            try
            {
                spinner.SetSelection(ActionToSpinnerSelection(plantTag));
            }
            catch
            {
                // Any exception from SetSelection is logged, and the spinner falls back to the
                // empty entry.
                LogFile.WriteError("Invalid action. Cannot initialise spinner.");
                spinner.SetSelection(0);
            }
        }

        void actionSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Moves focus to the bed title, if it can take focus, so a text field still being
            // edited runs its lost-focus handler and commits its edit.
            bedFieldTitle.RequestFocus();
            // For example, picking position 2 sends ACTION_TAG_TO_BE_PLANTED. The first call after
            // the view is built only sets the flag.
            if (plantTagSpinnerInitialised) informationDisplayActivity.IntentSetPlantTag(SpinnerSelectionToAction(((Spinner)sender).SelectedItemPosition));
            else plantTagSpinnerInitialised = true;
        }

        void HandleFocusChange_SupplierName(bool hasFocus, EditText view)
        {
            setFocusTextColour(hasFocus, view);
            if (hasFocus)
            {
                initialViewText = view.Text;
            }
            else
            {
                if (view.Text != initialViewText)
                {
                    informationDisplayActivity.IntentSetSupplierName(view.Text);
                }
            }
        }

        private void PurchasePrice_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                EditText editText = (EditText)sender;
                editText.ClearFocus();
                InputMethodManager mgr = (InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService);
                mgr.HideSoftInputFromWindow(editText.WindowToken, 0);
            }
        }

        void HandleFocusChange_PurchasePrice(bool hasFocus, EditText view)
        {
            setFocusTextColour(hasFocus, view);
            if (hasFocus)
            {
                initialViewText = view.Text;

                // numeric keyboard for price and allow specification of currency
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    Java.Util.Locale displayLocale = Java.Util.Locale.GetDefault(Java.Util.Locale.Category.Display);

                    view.KeyListener = DigitsKeyListener.GetInstance(displayLocale, false, true);
                }
                else
                {
                    string currencyDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator;

                    if (currencyDecimalSeparator != ".")
                    {
                        string allowedCharacters = "0123456789" + currencyDecimalSeparator;
                        view.KeyListener = DigitsKeyListener.GetInstance(allowedCharacters);
                    }
                }
            }
            else
            {
                // Changed non-empty text is parsed in the UI culture with a currency symbol
                // allowed, then rewritten as the symbol plus two decimals. For example, with "£"
                // and a "." separator, "£3.5" becomes "£3.50" and "3.50" is sent. Empty text skips
                // parsing and sends an empty price.
                if (view.Text != initialViewText)
                {
                    string currency = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencySymbol;
                    if (view.Text != "")
                    {
                        Double parsedDouble;
                        if (Double.TryParse(view.Text,
                            System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowCurrencySymbol,
                            System.Globalization.CultureInfo.CurrentUICulture, out parsedDouble))
                        {
                            try
                            {
                                view.Text = string.Format(System.Globalization.CultureInfo.CurrentUICulture, "{0}{1:0.00}", currency, parsedDouble);
                            }
                            catch
                            {
                                string mytext = string.Format("Invalid price: {0}{1}", currency, parsedDouble);
                                Toast.MakeText(Context, mytext, ToastLength.Long).Show();
                                LogFile.WriteError(mytext);
                                view.Text = initialViewText;
                            }
                        }
                        else
                        {
                            // After this revert, the method still goes on to send the restored
                            // previous value.
                            view.Text = initialViewText;
                            Toast.MakeText(Context, "Invalid purchase price entered. Keeping previous", ToastLength.Long).Show();
                        }
                    }
                    informationDisplayActivity.IntentSetPurchasePrice(view.Text.Replace(currency, ""));
                }
            }
        }

        private void DateView_FocusChange(object sender, EventArgs eventArgs)
        {
            var eventArgsFocus = (View.FocusChangeEventArgs)eventArgs;
            if (eventArgsFocus.HasFocus)
            {
                // The callback writes the picked date as a two-digit day, an abbreviated month and
                // a four-digit year in the current culture. That assignment fires the two
                // text-change handlers below.
                DatePickerFragment frag = DatePickerFragment.NewInstance(delegate (DateTime date)
                {
                    try
                    {
                        dateView.Text = date.ToString("dd MMM yyyy");
                    }
                    catch
                    {
                        LogFile.WriteError("DateView_FocusChange(): Unable to format date.");
                    }
                });

                frag.Show(Activity.SupportFragmentManager, DatePickerFragment.TAG);
                // Focus is dropped right after the picker is shown, so a later tap focuses the
                // field again and reopens the picker.
                dateView.ClearFocus();
            }
        }

        private void DateView_BeforeTextChanged(object sender, TextChangedEventArgs e)
        {
            EditText editText = (EditText)sender;
            // This snapshot is taken before every text change, including the one from the picker
            // callback.
            initialViewText = editText.Text;
        }

        private void DateView_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            EditText editText = (EditText)sender;
            // Only a real change is sent, so picking the same date again sends nothing. Focus is
            // cleared either way.
            if (editText.Text != initialViewText)
            {
                informationDisplayActivity.IntentSetPurchaseDate(editText.Text);
            }
            editText.ClearFocus();
        }

        void HandleFocusChange_IndividualComment(bool hasFocus, EditText view)
        {
            setFocusTextColour(hasFocus, view);
            if (hasFocus)
            {
                initialViewText = view.Text;
            }
            else
            {
                if (view.Text != initialViewText)
                {
                    informationDisplayActivity.IntentSetIndividualComment(view.Text);
                }
            }
        }

        /// <summary>
        /// Must stay the inverse of SpinnerSelectionToAction and follow the list order in
        /// SpinnerAction_initialise. ACTION_TAG_NONE and any unlisted value map to 0.
        /// </summary>
        private int ActionToSpinnerSelection(typeActionTag plantTag)
        {
            switch (plantTag)
            {
                case typeActionTag.ACTION_TAG_TO_BE_MOVED:
                    return 1;
                case typeActionTag.ACTION_TAG_TO_BE_PLANTED:
                    return 2;
                case typeActionTag.ACTION_TAG_TO_BE_REMOVED:
                    return 3;
                case typeActionTag.ACTION_TAG_MOVED:
                    return 4;
                case typeActionTag.ACTION_TAG_NEW:
                    return 5;
                case typeActionTag.ACTION_TAG_REMOVED:
                    return 6;
                default: //typeActionTag.ACTION_TAG_NONE
                    return 0;
            }
        }

        /// <summary>
        /// Positions outside 0 to 6 also give ACTION_TAG_NONE.
        /// </summary>
        private typeActionTag SpinnerSelectionToAction(int spinnerSelection)
        {
            switch (spinnerSelection)
            {
                case 0:
                    return typeActionTag.ACTION_TAG_NONE;
                case 1:
                    return typeActionTag.ACTION_TAG_TO_BE_MOVED;
                case 2:
                    return typeActionTag.ACTION_TAG_TO_BE_PLANTED;
                case 3:
                    return typeActionTag.ACTION_TAG_TO_BE_REMOVED;
                case 4:
                    return typeActionTag.ACTION_TAG_MOVED;
                case 5:
                    return typeActionTag.ACTION_TAG_NEW;
                case 6:
                    return typeActionTag.ACTION_TAG_REMOVED;
                default: //typeActionTag.ACTION_TAG_NONE
                    return typeActionTag.ACTION_TAG_NONE;
            }
        }

        private void setFocusTextColour(bool hasFocus, EditText view)
        {
            string colourString;
            if (hasFocus)
            {
                // The colour resource is read as a string and parsed by Color.ParseColor, so
                // cText_input and cText_default must hold a colour string that ParseColor accepts,
                // such as "#RRGGBB".
                colourString = this.Resources.GetString(Resource.Color.cText_input);
            }
            else
            {
                colourString = this.Resources.GetString(Resource.Color.cText_default);
            }
            view.SetTextColor(Color.ParseColor(colourString));
        }
    }
}
