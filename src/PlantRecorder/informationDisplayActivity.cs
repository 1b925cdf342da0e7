/*
 * Hosts the plant information screen: a toolbar showing the plant name, and tabbed pages supplied
 * by CustomPagerAdapter through a ViewPager. A single static intent, created anew in each
 * OnCreate, collects changed fields as extras through the static IntentSet methods. Leaving with
 * the back button or the toolbar's home button sends that intent as a local broadcast carrying
 * only the fields that were set. The setters need OnCreate to have run, since the intent is null
 * until then.
 */
using Android.App;
using AndroidX.AppCompat.App;
using Android.Widget;
using Android.OS;
using Google.Android.Material.Tabs;
using AndroidX.ViewPager.Widget;
using AndroidX.AppCompat.Widget;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using System;
using Android.Views;
using Android.Views.InputMethods;
using Android.Net;
using AndroidX.Fragment.App;

namespace PlantRecorder
{
	[Activity(Label = "Plant Information")]
	public class informationDisplayActivity : AppCompatActivity
	{
		/// <summary>
		/// Action string of the broadcast; receivers have to register for this exact value.
		/// </summary>
		public const string Event_PlantDataChanged = "PlantRecorder.Plant.DataChanged";

		/// <summary>
		/// Static so the static setters can reach it without a reference to the activity; replaced
		/// on every OnCreate, which drops extras collected earlier.
		/// </summary>
		private static Intent modifiedDataIntent;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Set our view from the "main" layout resource
			SetContentView(Resource.Layout.plantInfo);

            // Let the window of this activity use the full display area.
            // Prevents disconcerting shrinking of display when onscreen keyboard appears.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                this.Window.AddFlags(WindowManagerFlags.Fullscreen);
            }

            ViewPager viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
			TabLayout tabLayout = FindViewById<TabLayout>(Resource.Id.sliding_tabs);

			CustomPagerAdapter adapter = new CustomPagerAdapter(this, SupportFragmentManager);

			// Action bar
			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			SupportActionBar.SetDisplayShowTitleEnabled(false);

			TextView plantName = FindViewById<TextView>(Resource.Id.txtPlantName);
			plantName.Text = this.Intent.GetStringExtra("Name");

            // Created before the adapter is attached, so setters called by pages created
            // afterwards find an intent.
            modifiedDataIntent = new Intent(Event_PlantDataChanged);

			viewPager.Adapter = adapter;
			tabLayout.SetupWithViewPager(viewPager);

			// Runs after SetupWithViewPager, which creates one tab per adapter page, and replaces
			// each tab's view with the adapter's custom one.
			for (int i = 0; i < tabLayout.TabCount; i++)
			{
				tabLayout.GetTabAt(i).SetCustomView(adapter.GetTabView(i));
			}
		}

		public override void OnBackPressed()
		{
            // Sent even when nothing changed; the intent then carries only its action.
            LocalBroadcastManager.GetInstance(this).SendBroadcast(modifiedDataIntent);
            base.OnBackPressed();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.activity_details, menu);
			return true;
		}

		/// <summary>
		/// Items with their own case return true and keep the activity open; Home broadcasts the
		/// collected changes and, like any unlisted item, falls through to Finish.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Handle Menu Actions 
			switch (item.ItemId)
			{
				case Resource.Id.action_settings: //menu display settings
					{
						return true;
					}
				// Opens the support page through a view intent; if no app can handle it, the
				// exception is shown as a toast.
				case Resource.Id.action_send_feedback:
					{
						var uri = Android.Net.Uri.Parse("https://support.example/plants/");
						var intent = new Intent(Intent.ActionView, uri);
						try
						{
							StartActivity(intent);
						}
						catch (ActivityNotFoundException exception)
						{
							displayErrorToast(exception);
						}
						return true;
					}
				case Resource.Id.menu_help_type:
					{
						string title = GetString(Resource.String.menu_help_type_title);
						string msg = GetString(Resource.String.menu_help_type_text);
						// The help entries differ only in their strings and third argument; both
						// dialogs use the tag "help_fragment".
						HelpDialogFragment helpDialogFragment = new HelpDialogFragment(title, msg, "help_type_info");
						helpDialogFragment.Show(SupportFragmentManager, "help_fragment");
						return true;
					}
				case Resource.Id.menu_help_plant:
					{
						string title = GetString(Resource.String.menu_help_plant_title);
						string msg = GetString(Resource.String.menu_help_plant_text);
						HelpDialogFragment helpDialogFragment = new HelpDialogFragment(title, msg, "help_plant_info");
						helpDialogFragment.Show(SupportFragmentManager, "help_fragment");
						return true;
					}
				case Android.Resource.Id.Home:
					{
						LocalBroadcastManager.GetInstance(this).SendBroadcast(modifiedDataIntent);
						break;
					}
			}
			Finish();
			return base.OnOptionsItemSelected(item);
		}

        /// <summary>
        /// Appends the inner exception's message after a space when there is one.
        /// </summary>
        private void displayErrorToast(Exception ex)
        {
            if (ex.InnerException != null)
            {
                Toast.MakeText(this, ex.Message + " " + ex.InnerException.Message, ToastLength.Long).Show();
            }
            else
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Each setter overwrites one extra; keys match those FragmentTypeInfo reads, so receivers
        /// read changes under the same names.
        /// </summary>
        public static void IntentSetName(string plantName)
        {
            modifiedDataIntent.PutExtra("Name", plantName);
        }

        public static void IntentSetAward(string award)
        {
            modifiedDataIntent.PutExtra("Awards", award);
        }

        public static void IntentSetPlantHeight(string height)
        {
            modifiedDataIntent.PutExtra("Height", height);
        }

        public static void IntentSetPlantSpread(string spread)
        {
            modifiedDataIntent.PutExtra("Spread", spread);
        }

        public static void IntentSetShade(string shade)
        {
            modifiedDataIntent.PutExtra("Shade", shade);
        }

        public static void IntentSetWater(string water)
        {
            modifiedDataIntent.PutExtra("Water", water);
        }

        /// <summary>
        /// Stored as the enum's int value, matching the GetIntExtra read in FragmentTypeInfo.
        /// </summary>
        public static void IntentSetPlantType(typeOfPlant plantType)
        {
            modifiedDataIntent.PutExtra("Type", (int)plantType);
        }


        public static void IntentSetFoliageType(string foliageType)
        {
            modifiedDataIntent.PutExtra("Evergreen", foliageType);
        }

        public static void IntentSetCountry(string country)
        {
            modifiedDataIntent.PutExtra("Country", country);
        }

        public static void IntentSetRegionOfOrigin(string region)
        {
            modifiedDataIntent.PutExtra("Region", region);
        }

        public static void IntentSetHabitat(string habitat)
        {
            modifiedDataIntent.PutExtra("Habitat", habitat);
        }

        public static void IntentSetTypeComment(string comment)
        {
            modifiedDataIntent.PutExtra("Comment", comment);
        }

        /// <summary>
        /// The remaining setters write fields that FragmentTypeInfo does not edit; Tag is stored as
        /// an int like Type.
        /// </summary>
        public static void IntentSetBedName(string bedName)
        {
            modifiedDataIntent.PutExtra("Bed", bedName);
        }

        public static void IntentSetPlantTag(typeActionTag plantTag)
        {
            modifiedDataIntent.PutExtra("Tag", (int)plantTag);
        }

        public static void IntentSetSupplierName(string plantSupplier)
        {
            modifiedDataIntent.PutExtra("Supplier", plantSupplier);
        }

        public static void IntentSetPurchasePrice(string purchasePrice)
        {
			modifiedDataIntent.PutExtra("Price", purchasePrice);
        }

		public static void IntentSetPurchaseDate(string purchaseDate)
		{
			modifiedDataIntent.PutExtra("PurchaseDate", purchaseDate);
		}

		public static void IntentSetIndividualComment(string newComment)
        {
            modifiedDataIntent.PutExtra("Note", newComment);
        }
    }
}
