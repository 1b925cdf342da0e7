using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

using PlantRecorder.Utils;


namespace PlantRecorder
{
    // A slide fragment for the app introduction;
    // each instance shows the layout, title, image and description passed to NewInstance

    public class IntroSlide : AndroidX.Fragment.App.Fragment
    {

        // constant values for the instance: Argument values;  
        // these constant string values are acting as keys within the arguments bundle
        // they help to fetch the specific slides during the app introduction
        private static readonly string ARG_LAYOUT_RES_ID = "layoutResId";
        private static readonly string ARG_TITLE = "slideTitle";
        private static readonly string ARG_DRAWABLE = "slideImageResId";
        private static readonly string ARG_DESCRIPTION = "slideDescription";

        /// Create a new instance of the IntroSlide class keyed by <param name="title"/>
        public static IntroSlide NewInstance(int layoutResId, string title, int imageDrawable, string description)
        {
            IntroSlide fragment = new IntroSlide();
            Bundle args = new Bundle();

            args.PutInt(ARG_LAYOUT_RES_ID, layoutResId);
            args.PutString(ARG_TITLE, title);
            args.PutInt(ARG_DRAWABLE, imageDrawable);
            args.PutString(ARG_DESCRIPTION, description);
            fragment.Arguments = args;

            return fragment;
        }

        /// Stored title of the instance
        private string slideTitle;
        /// Stored image resource id of the instance
        private int imageResId;
        /// Stored image view of the instance
        private ImageView slideImage;

        /// Stored description of the instance
        private string slideDescription;
        private int layoutResId;

        /// Reads the slide's layout, title, image and description from the fragment arguments
        /// [param name="Bundle savedInstanceState"/>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments != null)
            {
                if (Arguments.ContainsKey(ARG_LAYOUT_RES_ID))
                {
                    layoutResId = Arguments.GetInt(ARG_LAYOUT_RES_ID);
                }
                if (Arguments.ContainsKey(ARG_TITLE))
                {
                    slideTitle = Arguments.GetString(ARG_TITLE);
                }
                if (Arguments.ContainsKey(ARG_DRAWABLE))
                {
                    imageResId = Arguments.GetInt(ARG_DRAWABLE);
                }
                if (Arguments.ContainsKey(ARG_DESCRIPTION))
                {
                    slideDescription = Arguments.GetString(ARG_DESCRIPTION);
                }
            }
        }
        /// Called when it is time for the fragment to draw its user interface for the first time and is returning a view
        /// which shows the respective slide title, image and description
        ///[param name="LayoutInflater inflater"/>
        ///[param name="ViewGroup container"/>
        ///[param name="Bundle savedInstanceState"/>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(layoutResId, container, false);

            slideImage = (ImageView)view.FindViewById(Resource.Id.view_slide_image);
            slideImage.SetImageResource(imageResId);

            ((TextView)view.FindViewById(Resource.Id.view_slidetitle)).Text = slideTitle;
            ((TextView)view.FindViewById(Resource.Id.view_slide_description)).Text = slideDescription;

            return view;
        }
        /// Called when the view previously created by onCreateView has been detached from the fragment. In this case we release all referrences to the 
        /// bitmaps to save memory
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (slideImage != null)
            {
                slideImage.SetImageBitmap(null);
                slideImage.Drawable.Dispose();
                slideImage.Dispose();
                slideImage = null;
            }
        }
    }
}
