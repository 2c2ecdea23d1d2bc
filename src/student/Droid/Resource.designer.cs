#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Student.Droid.Resource", IsApplication=true)]

namespace Student.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{

		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public static void UpdateIdValues()
		{
			global::LordaRel.DroidGui.Resource.Drawable.button_cross = global::Student.Droid.Resource.Drawable.button_cross;
			global::LordaRel.DroidGui.Resource.Drawable.refresh_shadow = global::Student.Droid.Resource.Drawable.refresh_shadow;
		}

		public partial class Attribute
		{

			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute()
			{
			}
		}

		public partial class Color
		{
			
			// aapt resource value: 0x7f050001
			public const int blue = 2131034113;
			
			// aapt resource value: 0x7f050000
			public const int gray = 2131034112;
			
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Color()
			{
			}
		}

		public partial class Drawable
		{
			
			// aapt resource value: 0x7f02000d
			public const int back = 2130837517;
			
			// aapt resource value: 0x7f020000
			public const int back_white = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int black_cursor = 2130837505;
			
			// aapt resource value: 0x7f02000e
			public const int button_cross = 2130837518;
			
			// aapt resource value: 0x7f020002
			public const int close = 2130837506;
			
			// aapt resource value: 0x7f02000f
			public const int favourites = 2130837519;
			
			// aapt resource value: 0x7f020003
			public const int fwd_white = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int ic_tab_artists = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int ic_tab_artists_grey = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int ic_tab_artists_white = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int Icon = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int list_lines = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int refresh = 2130837513;
			
			// aapt resource value: 0x7f020010
			public const int refresh_shadow = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int refreshButton = 2130837521;
			
			// aapt resource value: 0x7f02000a
			public const int Splash = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int star_white = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int stuff = 2130837516;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}

		public partial class Id
		{
			
			// aapt resource value: 0x7f070007
			public const int MultiButtons1 = 2131165191;
			
			// aapt resource value: 0x7f070001
			public const int MultiButtons2 = 2131165185;
			
			// aapt resource value: 0x7f07001b
			public const int Name = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int Path = 2131165212;
			
			// aapt resource value: 0x7f07000e
			public const int addButton = 2131165198;
			
			// aapt resource value: 0x7f07001d
			public const int button1 = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int button2 = 2131165214;
			
			// aapt resource value: 0x7f070008
			public const int byTeacherButton = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int cancelButton = 2131165193;
			
			// aapt resource value: 0x7f07001f
			public const int classroom = 2131165215;
			
			// aapt resource value: 0x7f070020
			public const int connectByTeacherButton = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int connectCancelButton = 2131165217;
			
			// aapt resource value: 0x7f070022
			public const int connectRowsListViewP = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int connectScanningLabel = 2131165219;
			
			// aapt resource value: 0x7f070024
			public const int connectTeachersInfoLabel = 2131165220;
			
			// aapt resource value: 0x7f070019
			public const int detailLabel = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int detailLabel2 = 2131165210;
			
			// aapt resource value: 0x7f07000c
			public const int editField = 2131165196;
			
			// aapt resource value: 0x7f070013
			public const int editInvisibleFocusHolder = 2131165203;
			
			// aapt resource value: 0x7f070025
			public const int editText1 = 2131165221;
			
			// aapt resource value: 0x7f07000f
			public const int existingTeachersLabel = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int existingTeachersList = 2131165200;
			
			// aapt resource value: 0x7f070002
			public const int joinOtherButton = 2131165186;
			
			// aapt resource value: 0x7f070026
			public const int joined = 2131165222;
			
			// aapt resource value: 0x7f070004
			public const int list = 2131165188;
			
			// aapt resource value: 0x7f07000a
			public const int listL = 2131165194;
			
			// aapt resource value: 0x7f070027
			public const int listView = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int lsv = 2131165224;
			
			// aapt resource value: 0x7f070018
			public const int mainLabel = 2131165208;
			
			// aapt resource value: 0x7f070017
			public const int mainLabel2 = 2131165207;
			
			// aapt resource value: 0x7f070012
			public const int mainLayout = 2131165202;
			
			// aapt resource value: 0x7f070011
			public const int myEditTextId = 2131165201;
			
			// aapt resource value: 0x7f070015
			public const int nameEdit = 2131165205;
			
			// aapt resource value: 0x7f070003
			public const int noClassButton = 2131165187;
			
			// aapt resource value: 0x7f070016
			public const int saveName = 2131165206;
			
			// aapt resource value: 0x7f070005
			public const int scanningLabel = 2131165189;
			
			// aapt resource value: 0x7f070014
			public const int screen2Label = 2131165204;
			
			// aapt resource value: 0x7f07000b
			public const int screenLabel1 = 2131165195;
			
			// aapt resource value: 0x7f07000d
			public const int screenLabel2 = 2131165197;
			
			// aapt resource value: 0x7f070000
			public const int selectClassLabel = 2131165184;
			
			// aapt resource value: 0x7f070029
			public const int status = 2131165225;
			
			// aapt resource value: 0x7f07002a
			public const int teachername = 2131165226;
			
			// aapt resource value: 0x7f070006
			public const int teachersInfoLabel = 2131165190;
			
			// aapt resource value: 0x7f07002b
			public const int textView1 = 2131165227;
			
			// aapt resource value: 0x7f07002c
			public const int textView2 = 2131165228;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}
		}

		public partial class Layout
		{
			
			// aapt resource value: 0x7f03000f
			public const int card1 = 2130903055;
			
			// aapt resource value: 0x7f030000
			public const int Choose = 2130903040;
			
			// aapt resource value: 0x7f03000e
			public const int ChooseRow = 2130903054;
			
			// aapt resource value: 0x7f030001
			public const int Connect = 2130903041;
			
			// aapt resource value: 0x7f030010
			public const int connect_screen = 2130903056;
			
			// aapt resource value: 0x7f030002
			public const int ConnectTeacher = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int edit_field = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int EditName = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int list_item = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int list_item_dual = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int list_item_none = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int list_item_single = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int Main = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int NoClass = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int Other = 2130903051;
			
			// aapt resource value: 0x7f030011
			public const int row = 2130903057;
			
			// aapt resource value: 0x7f03000c
			public const int server_list_item = 2130903052;
			
			// aapt resource value: 0x7f030012
			public const int teach_connect = 2130903058;
			
			// aapt resource value: 0x7f03000d
			public const int teacher_item = 2130903053;
			
			// aapt resource value: 0x7f030013
			public const int teachers_row_layout = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int username = 2130903060;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}

		public partial class String
		{
			
			// aapt resource value: 0x7f040001
			public const int ApplicationName = 2130968577;
			
			// aapt resource value: 0x7f040000
			public const int Hello = 2130968576;
			
			// aapt resource value: 0x7f040002
			public const int menu_class = 2130968578;
			
			// aapt resource value: 0x7f040004
			public const int menu_delete = 2130968580;
			
			// aapt resource value: 0x7f040003
			public const int menu_settings = 2130968579;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}

		public partial class Style
		{
			
			// aapt resource value: 0x7f060000
			public const int Theme_Splash = 2131099648;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
