// Stand-in for the Android platform used to run the app off-phone: AndroidX ViewPager and its
// adapters. A ViewPager shows one page at a time; with a FragmentPagerAdapter each page is a
// fragment added to the activity's fragment manager, whose view is a child of the pager.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace AndroidX.ViewPager.Widget
  {
  public abstract class PagerAdapter
    {
    protected PagerAdapter ()
      {
      }

    protected PagerAdapter (IntPtr javaReference, JniHandleOwnership transfer)
      {
      }

    internal ViewPager Pager { get; set; }

    public abstract int Count { get; }

    public virtual ICharSequence GetPageTitleFormatted (int position)
      {
      return null;
      }

    // Makes the page at position inside the container; gives back what stands for the page.
    internal abstract object InstantiateItem (ViewGroup container, int position);

    // The view of a page made by InstantiateItem.
    internal abstract View PageView (object page);

    // The pages have changed (slides added): the pager makes the new ones.
    internal void NotifyDataSetChanged ()
      {
      Pager?.Populate();
      }
    }

  public class ViewPager : Android.Views.ViewGroup
    {
    PagerAdapter adapter;
    int current;
    readonly List<object> pages = new List<object>();

    public ViewPager (Context context) : base(context)
      {
      }

    internal event Action<int> PageSelected;

    public PagerAdapter Adapter
      {
      get { return adapter; }
      set
        {
        if (adapter != null)
          adapter.Pager = null;
        RemoveAllViews();
        pages.Clear();
        current = 0;
        adapter = value;
        if (adapter != null)
          {
          adapter.Pager = this;
          Populate();
          }
        }
      }

    public int CurrentItem
      {
      get { return current; }
      set { SetCurrentItem(value, true); }
      }

    public void SetCurrentItem (int item, bool smoothScroll)
      {
      if (adapter == null || adapter.Count == 0)
        return;
      int target = System.Math.Max(0, System.Math.Min(item, adapter.Count - 1));
      if (target == current)
        return;
      current = target;
      ShowCurrent();
      PageSelected?.Invoke(current);
      }

    // Makes the pages the adapter has and not yet made, then shows the current one.
    internal void Populate ()
      {
      for (int i = pages.Count; i < adapter.Count; i++)
        pages.Add(adapter.InstantiateItem(this, i));
      ShowCurrent();
      }

    // Only the current page is on the screen.
    void ShowCurrent ()
      {
      for (int i = 0; i < pages.Count; i++)
        {
        View view = adapter.PageView(pages[i]);
        if (view != null)
          view.Visibility = i == current ? ViewStates.Visible : ViewStates.Gone;
        }
      }
    }
  }

namespace AndroidX.Fragment.App
  {
  public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
    public const int BEHAVIOR_RESUME_ONLY_CURRENT_FRAGMENT = 1;

    readonly FragmentManager fragmentManager;

    protected FragmentPagerAdapter (IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
      {
      }

    protected FragmentPagerAdapter (FragmentManager fm, int behavior)
      {
      fragmentManager = fm;
      }

    public abstract Fragment GetItem (int position);

    // The fragment of a page is found again by its tag, or made by GetItem and added with the pager as container.
    internal override object InstantiateItem (ViewGroup container, int position)
      {
      string tag = "android:switcher:" + container.Id + ":" + position;
      Fragment fragment = fragmentManager.FindFragmentByTag(tag);
      if (fragment == null)
        {
        fragment = GetItem(position);
        fragmentManager.Add(fragment, container, tag);
        }
      return fragment;
      }

    internal override View PageView (object page)
      {
      return ((Fragment)page).View;
      }
    }
  }
