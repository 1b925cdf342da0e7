// Stand-in for the Android platform used to run the app off-phone: Android.Widget (text fields,
// buttons, check boxes, images, spinners and their adapters, layouts, toasts).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Widget
  {
  /// <summary>
  /// Children added without layout parameters get wrap content from the ViewGroup here, whereas
  /// Android's FrameLayout gives them match parent for both width and height.
  /// </summary>
  public class FrameLayout : ViewGroup
    {
    public FrameLayout (Context context) : base(context) { }
    }

  public class LinearLayout : ViewGroup
    {
    public LinearLayout (Context context) : base(context) { }
    }

  public class RelativeLayout : ViewGroup
    {
    public RelativeLayout (Context context) : base(context) { }
    }

  public class TextView : View
    {
    string text = "";

    public TextView (Context context) : base(context)
      {
      }

    public virtual string Text
      {
      get { return text; }
      set
        {
        BeforeTextChanged?.Invoke(this, new TextChangedEventArgs());
        text = value ?? "";
        AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
        }
      }

    public Color CurrentTextColor { get; private set; } = Color.Black;
    public Android.Text.Method.IKeyListener KeyListener { get; set; }

    public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
    public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
    public event EventHandler<EditorActionEventArgs> EditorAction;

    public void SetTextColor (Color color)
      {
      CurrentTextColor = color;
      }

    // The keyboard's action key (Done) on this field.
    public bool OnEditorAction (ImeAction actionCode)
      {
      if (EditorAction == null)
        return false;
      EditorActionEventArgs args = new EditorActionEventArgs(true, actionCode);
      EditorAction(this, args);
      return args.Handled;
      }

    public class EditorActionEventArgs : EventArgs
      {
      public EditorActionEventArgs (bool handled, ImeAction actionId)
        {
        Handled = handled;
        ActionId = actionId;
        }

      public bool Handled { get; set; }
      public ImeAction ActionId { get; }
      }
    }

  public class EditText : TextView
    {
    public EditText (Context context) : base(context)
      {
      FocusableInTouchMode = true;
      Clickable = true;
      }
    }

  public class Button : TextView
    {
    public Button (Context context) : base(context)
      {
      Clickable = true;
      }
    }

  public class CompoundButton : Button
    {
    public CompoundButton (Context context) : base(context)
      {
      }

    public bool Checked { get; set; }

    /// <summary>
    /// Always returns true here, whereas Android's compound button toggles and then returns what
    /// the base click returned, so it gives false when no click listener is set.
    /// </summary>
    public override bool PerformClick ()
      {
      Checked = !Checked;
      base.PerformClick();
      return true;
      }
    }

  public class CheckBox : CompoundButton
    {
    public CheckBox (Context context) : base(context) { }
    }

  public class ImageView : View
    {
    public ImageView (Context context) : base(context)
      {
      }

    public Drawable Drawable { get; private set; }

    public void SetImageResource (int resId)
      {
      Drawable = new Drawable { ResourceId = resId };
      }

    // The stand-in draws no images: a bitmap, like a tint, is not kept.
    public void SetImageBitmap (Bitmap bitmap)
      {
      Drawable = new Drawable();
      }

    public void SetColorFilter (Color color)
      {
      }
    }

  public class ImageButton : ImageView
    {
    public ImageButton (Context context) : base(context)
      {
      Clickable = true;
      }
    }

  public class DatePicker : FrameLayout
    {
    public DatePicker (Context context) : base(context)
      {
      DateTime = System.DateTime.Today;
      }

    public DateTime DateTime { get; private set; }
    public int Year { get { return DateTime.Year; } }
    public int Month { get { return DateTime.Month - 1; } }
    public int DayOfMonth { get { return DateTime.Day; } }

    public void UpdateDate (int year, int month, int dayOfMonth)
      {
      DateTime = new DateTime(year, month + 1, dayOfMonth);
      }
    }

  public enum ToastLength
    {
    Short = 0,
    Long = 1
    }

  public class Toast
    {
    readonly string text;

    Toast (string text)
      {
      this.text = text;
      }

    /// <summary>
    /// The duration is ignored and Show only records and prints the text, whereas Android puts the
    /// toast on screen for the short or long time.
    /// </summary>
    public static Toast MakeText (Context context, string text, ToastLength duration)
      {
      return new Toast(text);
      }

    public void Show ()
      {
      Phone.Toasts.Add(text);
      Phone.Print("[toast] " + text);
      }
    }

  // ---- adapters and spinners ----
  public interface ISpinnerAdapter
    {
    int Count { get; }
    object GetItem (int position);
    View GetView (int position, View convertView, ViewGroup parent);
    View GetDropDownView (int position, View convertView, ViewGroup parent);
    }

  public abstract class BaseAdapter : ISpinnerAdapter
    {
    public abstract int Count { get; }
    public abstract object GetItem (int position);
    public abstract View GetView (int position, View convertView, ViewGroup parent);

    public virtual View GetDropDownView (int position, View convertView, ViewGroup parent)
      {
      return GetView(position, convertView, parent);
      }

    public virtual bool IsEnabled (int position)
      {
      return true;
      }
    }

  public class ArrayAdapter : BaseAdapter
    {
    readonly Context context;
    readonly int resource;
    int dropDownResource;
    readonly List<object> items = new List<object>();

    public ArrayAdapter (Context context, int resource, System.Collections.IEnumerable objects)
      {
      this.context = context;
      this.resource = resource;
      dropDownResource = resource;
      if (objects != null)
        foreach (object o in objects)
          items.Add(o);
      }

    public override int Count { get { return items.Count; } }
    public override object GetItem (int position) { return items[position]; }

    public static ArrayAdapter CreateFromResource (Context context, int textArrayResId, int textViewResId)
      {
      return new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));
      }

    public void SetDropDownViewResource (int resource)
      {
      dropDownResource = resource;
      }

    View Make (int layout, int position, View convertView, ViewGroup parent)
      {
      View view = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
      // A view that is not a TextView is returned unchanged here, whereas Android's ArrayAdapter
      // throws when its resource does not give a TextView.
      if (view is TextView text)
        text.Text = items[position]?.ToString();
      return view;
      }

    public override View GetView (int position, View convertView, ViewGroup parent)
      {
      return Make(resource, position, convertView, parent);
      }

    public override View GetDropDownView (int position, View convertView, ViewGroup parent)
      {
      return Make(dropDownResource, position, convertView, parent);
      }
    }

  public class ArrayAdapter<T> : ArrayAdapter
    {
    public ArrayAdapter (Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects)
      {
      }
    }

  public abstract class AdapterView : ViewGroup
    {
    public const int InvalidPosition = -1;

    protected AdapterView (Context context) : base(context)
      {
      }

    public class ItemSelectedEventArgs : EventArgs
      {
      }
    }

  // Reports its selection as the phone does: once for the first selection after it is shown
  // (the first layout), then once for each change of position.
  public class Spinner : AdapterView
    {
    ISpinnerAdapter adapter;
    int selected = InvalidPosition;
    int reported = InvalidPosition;
    bool checkQueued;

    public Spinner (Context context) : base(context)
      {
      Clickable = true;
      }

    public event EventHandler<ItemSelectedEventArgs> ItemSelected;

    public ISpinnerAdapter Adapter
      {
      get { return adapter; }
      set
        {
        adapter = value;
        selected = adapter != null && adapter.Count > 0 ? 0 : InvalidPosition;
        ShowSelection();
        QueueCheck();
        }
      }

    public int SelectedItemPosition { get { return selected; } }
    public View SelectedView { get { return ChildCount > 0 ? GetChildAt(0) : null; } }

    public void SetSelection (int position)
      {
      if (adapter == null || position < 0 || position >= adapter.Count)
        throw new ArgumentOutOfRangeException(nameof(position), "Spinner position " + position + " out of range.");
      selected = position;
      ShowSelection();
      QueueCheck();
      }

    // Stand-in: the user opens the list and picks the row; false if the row cannot be picked.
    public bool Pick (int position)
      {
      if (adapter == null || position < 0 || position >= adapter.Count)
        return false;
      if (adapter is BaseAdapter rows && !rows.IsEnabled(position))
        return false;
      adapter.GetDropDownView(position, null, this);
      SetSelection(position);
      return true;
      }

    // Stand-in: the texts of the rows.
    public IList<string> Items
      {
      get
        {
        List<string> texts = new List<string>();
        for (int i = 0; i < (adapter?.Count ?? 0); i++)
          texts.Add(adapter.GetItem(i)?.ToString());
        return texts;
        }
      }

    void ShowSelection ()
      {
      RemoveAllViews();
      if (adapter != null && selected >= 0)
        {
        View shown = adapter.GetView(selected, null, this);
        if (shown != null && shown.Parent == null)
          AddView(shown);
        }
      }

    void QueueCheck ()
      {
      if (checkQueued || !IsAttachedToWindow)
        return;
      checkQueued = true;
      Phone.Post(() =>
        {
        checkQueued = false;
        if (!IsAttachedToWindow || selected == reported)
          return;
        reported = selected;
        if (selected >= 0)
          ItemSelected?.Invoke(this, new ItemSelectedEventArgs());
        });
      }

    protected internal override void OnAttachedToWindow ()
      {
      base.OnAttachedToWindow();
      QueueCheck();
      }
    }
  }
