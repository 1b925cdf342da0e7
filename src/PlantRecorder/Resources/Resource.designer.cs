// The app's resource ids, one per resource of Resources/, as the build writes Resource.designer.cs.
namespace PlantRecorder
  {
  public partial class Resource
    {
    public partial class Array
      {
      public const int AList_plantTypes = 0x7f010000;
      public const int EvergreenArray = 0x7f010001;
      public const int PlantTypeArray = 0x7f010002;
      public const int ShadeArray = 0x7f010003;
      public const int WaterArray = 0x7f010004;
      }

    public partial class Color
      {
      public const int bulb = 0x7f020000;
      public const int bulbContrast = 0x7f020001;
      public const int colorAccent = 0x7f020002;
      public const int colorPrimary = 0x7f020003;
      public const int cText_default = 0x7f020004;
      public const int cText_input = 0x7f020005;
      public const int fABMenuColorPressed = 0x7f020006;
      public const int fern = 0x7f020007;
      public const int fernContrast = 0x7f020008;
      public const int grass = 0x7f020009;
      public const int grassContrast = 0x7f02000a;
      public const int green_500 = 0x7f02000b;
      public const int perennial = 0x7f02000c;
      public const int perennialContrast = 0x7f02000d;
      public const int red_500 = 0x7f02000e;
      public const int shrub = 0x7f02000f;
      public const int shrubContrast = 0x7f020010;
      public const int text_box_background = 0x7f020011;
      public const int text_box_highlight = 0x7f020012;
      public const int tree = 0x7f020013;
      public const int treeContrast = 0x7f020014;
      public const int undefined = 0x7f020015;
      public const int undefinedContrast = 0x7f020016;
      public const int yellow_500 = 0x7f020017;
      public const int yellow_500_Contrast = 0x7f020018;
      }

    public partial class Drawable
      {
      public const int booknow = 0x7f030000;
      public const int help_plan_long_hold = 0x7f030001;
      public const int help_plant_info = 0x7f030002;
      public const int help_plant_long_hold = 0x7f030003;
      public const int help_scale = 0x7f030004;
      public const int help_scrolling = 0x7f030005;
      public const int help_type_info = 0x7f030006;
      public const int help_viewing_plant_info = 0x7f030007;
      public const int help_visibility = 0x7f030008;
      public const int help_zooming = 0x7f030009;
      public const int ic_apple_watch = 0x7f03000a;
      public const int ic_error = 0x7f03000b;
      public const int ic_paint_brush = 0x7f03000c;
      public const int ic_plant_black = 0x7f03000d;
      public const int ic_record_black = 0x7f03000e;
      public const int ic_share_black = 0x7f03000f;
      public const int ic_warning = 0x7f030010;
      }

    public partial class Id
      {
      public const int action_Buy = 0x7f040000;
      public const int action_Ruler = 0x7f040001;
      public const int action_Save = 0x7f040002;
      public const int action_send_feedback = 0x7f040003;
      public const int action_settings = 0x7f040004;
      public const int action_Support = 0x7f040005;
      public const int actionModeHidePlant = 0x7f040006;
      public const int actionModePaste = 0x7f040007;
      public const int actionModePlantNew = 0x7f040008;
      public const int AwardsValueField = 0x7f040009;
      public const int BackdropView = 0x7f04000a;
      public const int buttonIdDisplayReset = 0x7f04000b;
      public const int buttonIdZoomIn = 0x7f04000c;
      public const int buttonIdZoomOut = 0x7f04000d;
      public const int CommentValueField = 0x7f04000e;
      public const int content_logo_title = 0x7f04000f;
      public const int CountryValueField = 0x7f040010;
      public const int Distance = 0x7f040011;
      public const int EvergreenValueField = 0x7f040012;
      public const int fab_item_bulbs = 0x7f040013;
      public const int fab_item_ferns = 0x7f040014;
      public const int fab_item_grasses = 0x7f040015;
      public const int fab_item_herbaceous = 0x7f040016;
      public const int fab_item_shrubs_climbers = 0x7f040017;
      public const int fab_item_trees = 0x7f040018;
      public const int fab_main = 0x7f040019;
      public const int fc_comment2 = 0x7f04001a;
      public const int fc_datePurchased = 0x7f04001b;
      public const int fc_plantBed = 0x7f04001c;
      public const int fc_plantBedTitle = 0x7f04001d;
      public const int fc_plantTag = 0x7f04001e;
      public const int fc_purchasePrice = 0x7f04001f;
      public const int fc_supplierName = 0x7f040020;
      public const int HabitatValueField = 0x7f040021;
      public const int HeightValueField = 0x7f040022;
      public const int help_action_plan_long_hold = 0x7f040023;
      public const int help_action_plan_plant_new = 0x7f040024;
      public const int help_action_plan_plant_paste = 0x7f040025;
      public const int help_action_plant_hide = 0x7f040026;
      public const int help_action_plant_info = 0x7f040027;
      public const int help_action_scale = 0x7f040028;
      public const int help_action_scrolling = 0x7f040029;
      public const int help_action_visibility = 0x7f04002a;
      public const int help_action_zooming = 0x7f04002b;
      public const int help_imageview = 0x7f04002c;
      public const int help_textview = 0x7f04002d;
      public const int licence_accept = 0x7f04002e;
      public const int menu_help_plant = 0x7f04002f;
      public const int menu_help_type = 0x7f040030;
      public const int message_for_popup = 0x7f040031;
      public const int nameTitleField = 0x7f040032;
      public const int nameValueField = 0x7f040033;
      public const int pAction_copy = 0x7f040034;
      public const int pAction_delete = 0x7f040035;
      public const int pAction_hide = 0x7f040036;
      public const int pAction_move = 0x7f040037;
      public const int plantContainerLayout = 0x7f040038;
      public const int PlantScaleActivityCanvasView = 0x7f040039;
      public const int plantTypeMenu = 0x7f04003a;
      public const int PlantTypeValueField = 0x7f04003b;
      public const int popup_image = 0x7f04003c;
      public const int quickEntry_Name = 0x7f04003d;
      public const int quickEntry_Spread = 0x7f04003e;
      public const int RegionValueField = 0x7f04003f;
      public const int ScalingInstructions = 0x7f040040;
      public const int ShadeValueField = 0x7f040041;
      public const int skCanvasView = 0x7f040042;
      public const int sliding_tabs = 0x7f040043;
      public const int SpreadValueField = 0x7f040044;
      public const int toolBar = 0x7f040045;
      public const int toolbar = 0x7f040046;
      public const int txtPlantName = 0x7f040047;
      public const int view_slide_description = 0x7f040048;
      public const int view_slide_image = 0x7f040049;
      public const int view_slidetitle = 0x7f04004a;
      public const int viewpager = 0x7f04004b;
      public const int WaterValueField = 0x7f04004c;
      }

    public partial class Layout
      {
      public const int activity_main = 0x7f050000;
      public const int alert_quickplantentry = 0x7f050001;
      public const int button_plant_bulb = 0x7f050002;
      public const int button_plant_fern = 0x7f050003;
      public const int button_plant_grass = 0x7f050004;
      public const int button_plant_perennial = 0x7f050005;
      public const int button_plant_shrub = 0x7f050006;
      public const int button_plant_tree = 0x7f050007;
      public const int button_plant_undefined = 0x7f050008;
      public const int customtab_viewpager = 0x7f050009;
      public const int fragment_licence_slide = 0x7f05000a;
      public const int fragment_plantinfo = 0x7f05000b;
      public const int fragment_type_info = 0x7f05000c;
      public const int help_dialog = 0x7f05000d;
      public const int myintrolastslide = 0x7f05000e;
      public const int myintroslide = 0x7f05000f;
      public const int plantInfo = 0x7f050010;
      public const int plantscaleactivity = 0x7f050011;
      public const int plantTypeMenu_dropDownItem = 0x7f050012;
      public const int plantTypeMenu_item = 0x7f050013;
      public const int popup_dialog = 0x7f050014;
      public const int spinner_dropdownitem_custom = 0x7f050015;
      public const int spinner_item_custom = 0x7f050016;
      public const int spinnerPlantShadeDropdown = 0x7f050017;
      public const int spinnerShade = 0x7f050018;
      }

    public partial class Menu
      {
      public const int actionmode_menu = 0x7f060000;
      public const int activity_details = 0x7f060001;
      public const int mainmenu = 0x7f060002;
      public const int plant_action_menu = 0x7f060003;
      }

    public partial class Mipmap
      {
      public const int icon = 0x7f070000;
      }

    public partial class String
      {
      public const int defaultPlantName = 0x7f080000;
      public const int fieldActionTag_2left = 0x7f080001;
      public const int fieldActionTag_2top = 0x7f080002;
      public const int fieldActionTag_notPresent = 0x7f080003;
      public const int fieldActionTag_present = 0x7f080004;
      public const int fieldActionTag_recordedNew = 0x7f080005;
      public const int fieldActionTag_recordedRemoved = 0x7f080006;
      public const int help_text_plan_long_hold = 0x7f080007;
      public const int help_text_plan_plant_hide = 0x7f080008;
      public const int help_text_plan_plant_new = 0x7f080009;
      public const int help_text_plan_plant_paste = 0x7f08000a;
      public const int help_text_plant_info = 0x7f08000b;
      public const int help_text_scaling = 0x7f08000c;
      public const int help_text_scrolling = 0x7f08000d;
      public const int help_text_visibility = 0x7f08000e;
      public const int help_text_zooming = 0x7f08000f;
      public const int help_title_plan_long_hold = 0x7f080010;
      public const int help_title_plan_plant_hide = 0x7f080011;
      public const int help_title_plan_plant_new = 0x7f080012;
      public const int help_title_plan_plant_paste = 0x7f080013;
      public const int help_title_plant_info = 0x7f080014;
      public const int help_title_scaling = 0x7f080015;
      public const int help_title_scrolling = 0x7f080016;
      public const int help_title_visibility = 0x7f080017;
      public const int help_title_zooming = 0x7f080018;
      public const int intro_description_0 = 0x7f080019;
      public const int intro_description_1 = 0x7f08001a;
      public const int intro_description_2 = 0x7f08001b;
      public const int intro_description_3 = 0x7f08001c;
      public const int intro_description_4 = 0x7f08001d;
      public const int intro_title_0 = 0x7f08001e;
      public const int intro_title_1 = 0x7f08001f;
      public const int intro_title_2 = 0x7f080020;
      public const int intro_title_3 = 0x7f080021;
      public const int intro_title_4 = 0x7f080022;
      public const int menu_help_plant_text = 0x7f080023;
      public const int menu_help_plant_title = 0x7f080024;
      public const int menu_help_type_text = 0x7f080025;
      public const int menu_help_type_title = 0x7f080026;
      }

    public partial class Style
      {
      public const int CancelButtonColour = 0x7f090000;
      public const int CustomAlertDialogTheme = 0x7f090001;
      public const int MyAppAlertDialog = 0x7f090002;
      public const int PlantRecorderAlertDialogStyle = 0x7f090003;
      }
    }
  }
