/*
 * Supplies the two tabs of the main pager. Position 0 builds a FragmentTypeInfo and any other
 * position builds a FragmentPlantInfo, each through its newInstance factory. Titles come from
 * tabTitles, and GetTabView builds an icon-only tab view tinted with one theme colour.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using Java.Lang;

namespace PlantRecorder
{
    public class CustomPagerAdapter : FragmentPagerAdapter
    {
        private const int PAGE_COUNT = 2;
        private readonly Context context;
        private string[] tabTitles = new[] { "TYPE", "PLANT" };

        public override int Count { get { return PAGE_COUNT; } }

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java object; context is not set on
        /// this path.
        /// </summary>
        public CustomPagerAdapter(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// BEHAVIOR_RESUME_ONLY_CURRENT_FRAGMENT keeps only the visible tab's fragment resumed.
        /// </summary>
        public CustomPagerAdapter(Context context, FragmentManager fm) : base(fm, BEHAVIOR_RESUME_ONLY_CURRENT_FRAGMENT)
        {
            this.context = context;
        }

        public override Fragment GetItem(int position)
        {
            if (position == 0)
            {
                return FragmentTypeInfo.newInstance();
            }
            else
            {
                return FragmentPlantInfo.newInstance();
            }
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            // The whole title array is converted on every call and then indexed, so a position
            // other than 0 or 1 throws.
            return CharSequence.ArrayFromStringArray(tabTitles)[position];
        }

        public View GetTabView(int position)
        {
            // The cast requires the root of customtab_viewpager to be an ImageView. The padding
            // values are raw pixels.
            ImageView iv = (ImageView)LayoutInflater.From(context).Inflate(Resource.Layout.customtab_viewpager, null);
            iv.SetPadding(0, 6, 0, 6);
            if (position == 0)
            {
                iv.SetImageResource(Resource.Drawable.ic_plant_black);
            }
            else
            {
                iv.SetImageResource(Resource.Drawable.ic_paint_brush);
            }
            iv.SetColorFilter(Plant.GetColorFromInteger(ContextCompat.GetColor(context, Resource.Color.fABMenuColorPressed)));
            return iv;
        }
    }
}
