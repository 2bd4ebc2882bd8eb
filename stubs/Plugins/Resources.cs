// Stand-in for the Resource classes of the libraries the app links (MvvmCross, Plugin.Media,
// Plugin.Permissions, Xamarin.Essentials, Xamarin.Controls): the fields that the app's
// generated Resource.UpdateIdValues assigns its own resource ids to. The three libraries
// built on the Android support library carry the same fields, kept once in their common base.
#pragma warning disable 1591

namespace AndroidStub
{
    /// <summary>
    /// Each int field starts at zero, and each int[] at null, until the app's
    /// Resource.UpdateIdValues assigns it. The libraries' own Resource classes start with the ids
    /// from their build.
    /// </summary>
    public class SupportLibraryResource
    {
        public class Attribute
        {
            public static int font;
            public static int fontProviderAuthority;
            public static int fontProviderCerts;
            public static int fontProviderFetchStrategy;
            public static int fontProviderFetchTimeout;
            public static int fontProviderPackage;
            public static int fontProviderQuery;
            public static int fontStyle;
            public static int fontWeight;
        }
        public class Boolean
        {
            public static int abc_action_bar_embed_tabs;
        }
        public class Color
        {
            public static int notification_action_color_filter;
            public static int notification_icon_bg_color;
            public static int ripple_material_light;
            public static int secondary_text_default_material_light;
        }
        public class Dimension
        {
            public static int compat_button_inset_horizontal_material;
            public static int compat_button_inset_vertical_material;
            public static int compat_button_padding_horizontal_material;
            public static int compat_button_padding_vertical_material;
            public static int compat_control_corner_material;
            public static int notification_action_icon_size;
            public static int notification_action_text_size;
            public static int notification_big_circle_margin;
            public static int notification_content_margin_start;
            public static int notification_large_icon_height;
            public static int notification_large_icon_width;
            public static int notification_main_column_padding_top;
            public static int notification_media_narrow_margin;
            public static int notification_right_icon_size;
            public static int notification_right_side_padding_top;
            public static int notification_small_icon_background_padding;
            public static int notification_small_icon_size_as_large;
            public static int notification_subtext_size;
            public static int notification_top_pad;
            public static int notification_top_pad_large_text;
        }
        public class Drawable
        {
            public static int notification_action_background;
            public static int notification_bg;
            public static int notification_bg_low;
            public static int notification_bg_low_normal;
            public static int notification_bg_low_pressed;
            public static int notification_bg_normal;
            public static int notification_bg_normal_pressed;
            public static int notification_icon_background;
            public static int notification_template_icon_bg;
            public static int notification_template_icon_low_bg;
            public static int notification_tile_bg;
            public static int notify_panel_notification_icon_bg;
        }
        public class Id
        {
            public static int actions;
            public static int action_container;
            public static int action_divider;
            public static int action_image;
            public static int action_text;
            public static int async;
            public static int blocking;
            public static int chronometer;
            public static int forever;
            public static int icon;
            public static int icon_group;
            public static int info;
            public static int italic;
            public static int line1;
            public static int line3;
            public static int normal;
            public static int notification_background;
            public static int notification_main_column;
            public static int notification_main_column_container;
            public static int right_icon;
            public static int right_side;
            public static int tag_transition_group;
            public static int text;
            public static int text2;
            public static int time;
            public static int title;
        }
        public class Integer
        {
            public static int status_bar_notification_info_maxnum;
        }
        public class Layout
        {
            public static int notification_action;
            public static int notification_action_tombstone;
            public static int notification_template_custom_big;
            public static int notification_template_icon_group;
            public static int notification_template_part_chronometer;
            public static int notification_template_part_time;
        }
        public class String
        {
            public static int status_bar_notification_info_overflow;
        }
        public class Style
        {
            public static int TextAppearance_Compat_Notification;
            public static int TextAppearance_Compat_Notification_Info;
            public static int TextAppearance_Compat_Notification_Line2;
            public static int TextAppearance_Compat_Notification_Time;
            public static int TextAppearance_Compat_Notification_Title;
            public static int Widget_Compat_NotificationActionContainer;
            public static int Widget_Compat_NotificationActionText;
        }
        public class Styleable
        {
            /// <summary>
            /// These arrays stay null until assigned. In the libraries they start filled with the
            /// attribute ids of each styleable.
            /// </summary>
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int FontFamilyFont_android_font;
            public static int FontFamilyFont_android_fontStyle;
            public static int FontFamilyFont_android_fontWeight;
            public static int FontFamilyFont_font;
            public static int FontFamilyFont_fontStyle;
            public static int FontFamilyFont_fontWeight;
            public static int FontFamily_fontProviderAuthority;
            public static int FontFamily_fontProviderCerts;
            public static int FontFamily_fontProviderFetchStrategy;
            public static int FontFamily_fontProviderFetchTimeout;
            public static int FontFamily_fontProviderPackage;
            public static int FontFamily_fontProviderQuery;
        }
        public class Xml
        {
            public static int xamarin_essentials_fileprovider_file_paths;
        }
    }
}

namespace MvvmCross
{
    /// <summary>
    /// As in the shared base, every id here is zero until the app's Resource.UpdateIdValues writes
    /// its own ids.
    /// </summary>
    public class Resource
    {
        public class Attribute
        {
            public static int MvxBind;
            public static int MvxDropDownItemTemplate;
            public static int MvxGroupItemTemplate;
            public static int MvxItemTemplate;
            public static int MvxLang;
            public static int MvxTemplate;
        }
        public class Id
        {
            public static int MvvmCrossTagId;
            public static int MvxBindingTagUnique;
        }
        public class Styleable
        {
            public static int[] MvxBinding;
            public static int MvxBinding_MvxBind;
            public static int MvxBinding_MvxLang;
            public static int[] MvxControl;
            public static int MvxControl_MvxTemplate;
            public static int[] MvxExpandableListView;
            public static int MvxExpandableListView_MvxGroupItemTemplate;
            public static int[] MvxListView;
            public static int MvxListView_MvxDropDownItemTemplate;
            public static int MvxListView_MvxItemTemplate;
        }
    }
}

namespace Plugin.Media
{
    public class Resource : AndroidStub.SupportLibraryResource
    {
    }
}

namespace Plugin.Permissions
{
    public class Resource : AndroidStub.SupportLibraryResource
    {
    }
}

namespace Xamarin.Controls
{
    /// <summary>
    /// The ids start at zero, unlike the library's generated class. Each is set only by the app's
    /// Resource.UpdateIdValues.
    /// </summary>
    public class Resource
    {
        public class Attribute
        {
            public static int captionText;
            public static int captionTextColor;
            public static int captionTextSize;
            public static int clearLabelText;
            public static int clearLabelTextColor;
            public static int clearLabelTextSize;
            public static int signatureLineColor;
            public static int signatureLineSpacing;
            public static int signatureLineWidth;
            public static int signaturePromptText;
            public static int signaturePromptTextColor;
            public static int signaturePromptTextSize;
            public static int strokeColor;
            public static int strokeWidth;
        }
        public class Color
        {
            public static int signature_pad_dark_color;
            public static int signature_pad_light_color;
        }
        public class Dimension
        {
            public static int signature_pad_font_size;
            public static int signature_pad_line_thickness;
            public static int signature_pad_narrow_spacing;
            public static int signature_pad_wide_spacing;
        }
        public class Drawable
        {
            public static int signature_pad_background;
        }
        public class Id
        {
            public static int background_image;
            public static int caption;
            public static int clear_label;
            public static int signature_canvas;
            public static int signature_line;
            public static int signature_prompt;
        }
        public class Layout
        {
            public static int signature_pad_layout;
        }
        public class String
        {
            public static int signature_pad_caption_text;
            public static int signature_pad_clear_label_text;
            public static int signature_pad_prompt_text;
        }
        public class Styleable
        {
            public static int[] SignaturePadView;
            public static int SignaturePadView_captionText;
            public static int SignaturePadView_captionTextColor;
            public static int SignaturePadView_captionTextSize;
            public static int SignaturePadView_clearLabelText;
            public static int SignaturePadView_clearLabelTextColor;
            public static int SignaturePadView_clearLabelTextSize;
            public static int SignaturePadView_signatureLineColor;
            public static int SignaturePadView_signatureLineSpacing;
            public static int SignaturePadView_signatureLineWidth;
            public static int SignaturePadView_signaturePromptText;
            public static int SignaturePadView_signaturePromptTextColor;
            public static int SignaturePadView_signaturePromptTextSize;
            public static int SignaturePadView_strokeColor;
            public static int SignaturePadView_strokeWidth;
        }
    }
}

namespace Xamarin.Essentials
{
    public class Resource : AndroidStub.SupportLibraryResource
    {
    }
}
