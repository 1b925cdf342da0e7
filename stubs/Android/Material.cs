// Stand-in for the Android platform used to run the app off-phone: the Material Components views
// the app names (FloatingActionButton, and TabLayout, which makes a tab per page of a ViewPager and
// keeps the selected tab and the pager's page together).
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.FloatingActionButton
  {
  public class FloatingActionButton : ImageButton
    {
    public FloatingActionButton (Context context) : base(context)
      {
      }
    }
  }

namespace Google.Android.Material.Tabs
  {
  public class TabLayout : LinearLayout
    {
    readonly List<Tab> tabs = new List<Tab>();
    ViewPager pager;

    public TabLayout (Context context) : base(context)
      {
      }

    public int TabCount { get { return tabs.Count; } }
    public int SelectedTabPosition { get; private set; } = -1;

    public Tab GetTabAt (int index)
      {
      return index >= 0 && index < tabs.Count ? tabs[index] : null;
      }

    // One tab per page of the pager, titled by the adapter; selecting a tab turns the pager to its page and back.
    public void SetupWithViewPager (ViewPager viewPager)
      {
      if (pager != null)
        pager.PageSelected -= OnPageSelected;
      pager = viewPager;
      tabs.Clear();
      RemoveAllViews();
      SelectedTabPosition = -1;
      if (pager == null || pager.Adapter == null)
        return;
      pager.PageSelected += OnPageSelected;
      for (int i = 0; i < pager.Adapter.Count; i++)
        {
        Tab tab = new Tab(this, i, pager.Adapter.GetPageTitleFormatted(i)?.ToString());
        tabs.Add(tab);
        AddView(tab.View);
        }
      OnPageSelected(pager.CurrentItem);
      }

    void OnPageSelected (int position)
      {
      SelectedTabPosition = position;
      for (int i = 0; i < tabs.Count; i++)
        tabs[i].View.Selected = i == position;
      }

    internal void Select (Tab tab)
      {
      if (pager != null)
        pager.CurrentItem = tab.Position;
      else
        OnPageSelected(tab.Position);
      }

    public class Tab
      {
      readonly TabLayout parent;

      internal Tab (TabLayout parent, int position, string text)
        {
        this.parent = parent;
        Position = position;
        View = new LinearLayout(parent.Context);
        View.Click += (sender, e) => Select();
        TextView label = new TextView(parent.Context);
        label.Text = text;
        View.AddView(label);
        }

      // The tab's view on the screen: the title, or the custom view once one is set. Tapping it selects the tab.
      public LinearLayout View { get; }
      public int Position { get; }
      public global::Android.Views.View CustomView { get; private set; }

      public Tab SetCustomView (global::Android.Views.View view)
        {
        View.RemoveAllViews();
        CustomView = view;
        if (view != null)
          View.AddView(view);
        return this;
        }

      public void Select ()
        {
        parent.Select(this);
        }
      }
    }
  }
