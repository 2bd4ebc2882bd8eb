#pragma warning disable 1591

namespace DeliveryPlus.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public static void UpdateIdValues() {
            global::MvvmCross.Resource.Attribute.MvxBind = global::DeliveryPlus.Droid.Resource.Attribute.MvxBind;
            global::MvvmCross.Resource.Attribute.MvxDropDownItemTemplate = global::DeliveryPlus.Droid.Resource.Attribute.MvxDropDownItemTemplate;
            global::MvvmCross.Resource.Attribute.MvxGroupItemTemplate = global::DeliveryPlus.Droid.Resource.Attribute.MvxGroupItemTemplate;
            global::MvvmCross.Resource.Attribute.MvxItemTemplate = global::DeliveryPlus.Droid.Resource.Attribute.MvxItemTemplate;
            global::MvvmCross.Resource.Attribute.MvxLang = global::DeliveryPlus.Droid.Resource.Attribute.MvxLang;
            global::MvvmCross.Resource.Attribute.MvxTemplate = global::DeliveryPlus.Droid.Resource.Attribute.MvxTemplate;
            global::MvvmCross.Resource.Id.MvvmCrossTagId = global::DeliveryPlus.Droid.Resource.Id.MvvmCrossTagId;
            global::MvvmCross.Resource.Id.MvxBindingTagUnique = global::DeliveryPlus.Droid.Resource.Id.MvxBindingTagUnique;
            global::MvvmCross.Resource.Styleable.MvxBinding = global::DeliveryPlus.Droid.Resource.Styleable.MvxBinding;
            global::MvvmCross.Resource.Styleable.MvxBinding_MvxBind = global::DeliveryPlus.Droid.Resource.Styleable.MvxBinding_MvxBind;
            global::MvvmCross.Resource.Styleable.MvxBinding_MvxLang = global::DeliveryPlus.Droid.Resource.Styleable.MvxBinding_MvxLang;
            global::MvvmCross.Resource.Styleable.MvxControl = global::DeliveryPlus.Droid.Resource.Styleable.MvxControl;
            global::MvvmCross.Resource.Styleable.MvxControl_MvxTemplate = global::DeliveryPlus.Droid.Resource.Styleable.MvxControl_MvxTemplate;
            global::MvvmCross.Resource.Styleable.MvxExpandableListView = global::DeliveryPlus.Droid.Resource.Styleable.MvxExpandableListView;
            global::MvvmCross.Resource.Styleable.MvxExpandableListView_MvxGroupItemTemplate = global::DeliveryPlus.Droid.Resource.Styleable.MvxExpandableListView_MvxGroupItemTemplate;
            global::MvvmCross.Resource.Styleable.MvxListView = global::DeliveryPlus.Droid.Resource.Styleable.MvxListView;
            global::MvvmCross.Resource.Styleable.MvxListView_MvxDropDownItemTemplate = global::DeliveryPlus.Droid.Resource.Styleable.MvxListView_MvxDropDownItemTemplate;
            global::MvvmCross.Resource.Styleable.MvxListView_MvxItemTemplate = global::DeliveryPlus.Droid.Resource.Styleable.MvxListView_MvxItemTemplate;
            global::Plugin.Media.Resource.Attribute.font = global::DeliveryPlus.Droid.Resource.Attribute.font;
            global::Plugin.Media.Resource.Attribute.fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderAuthority;
            global::Plugin.Media.Resource.Attribute.fontProviderCerts = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderCerts;
            global::Plugin.Media.Resource.Attribute.fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchStrategy;
            global::Plugin.Media.Resource.Attribute.fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchTimeout;
            global::Plugin.Media.Resource.Attribute.fontProviderPackage = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderPackage;
            global::Plugin.Media.Resource.Attribute.fontProviderQuery = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderQuery;
            global::Plugin.Media.Resource.Attribute.fontStyle = global::DeliveryPlus.Droid.Resource.Attribute.fontStyle;
            global::Plugin.Media.Resource.Attribute.fontWeight = global::DeliveryPlus.Droid.Resource.Attribute.fontWeight;
            global::Plugin.Media.Resource.Boolean.abc_action_bar_embed_tabs = global::DeliveryPlus.Droid.Resource.Boolean.abc_action_bar_embed_tabs;
            global::Plugin.Media.Resource.Color.notification_action_color_filter = global::DeliveryPlus.Droid.Resource.Color.notification_action_color_filter;
            global::Plugin.Media.Resource.Color.notification_icon_bg_color = global::DeliveryPlus.Droid.Resource.Color.notification_icon_bg_color;
            global::Plugin.Media.Resource.Color.ripple_material_light = global::DeliveryPlus.Droid.Resource.Color.ripple_material_light;
            global::Plugin.Media.Resource.Color.secondary_text_default_material_light = global::DeliveryPlus.Droid.Resource.Color.secondary_text_default_material_light;
            global::Plugin.Media.Resource.Dimension.compat_button_inset_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_horizontal_material;
            global::Plugin.Media.Resource.Dimension.compat_button_inset_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_vertical_material;
            global::Plugin.Media.Resource.Dimension.compat_button_padding_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_horizontal_material;
            global::Plugin.Media.Resource.Dimension.compat_button_padding_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_vertical_material;
            global::Plugin.Media.Resource.Dimension.compat_control_corner_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_control_corner_material;
            global::Plugin.Media.Resource.Dimension.notification_action_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_icon_size;
            global::Plugin.Media.Resource.Dimension.notification_action_text_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_text_size;
            global::Plugin.Media.Resource.Dimension.notification_big_circle_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_big_circle_margin;
            global::Plugin.Media.Resource.Dimension.notification_content_margin_start = global::DeliveryPlus.Droid.Resource.Dimension.notification_content_margin_start;
            global::Plugin.Media.Resource.Dimension.notification_large_icon_height = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_height;
            global::Plugin.Media.Resource.Dimension.notification_large_icon_width = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_width;
            global::Plugin.Media.Resource.Dimension.notification_main_column_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_main_column_padding_top;
            global::Plugin.Media.Resource.Dimension.notification_media_narrow_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_media_narrow_margin;
            global::Plugin.Media.Resource.Dimension.notification_right_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_icon_size;
            global::Plugin.Media.Resource.Dimension.notification_right_side_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_side_padding_top;
            global::Plugin.Media.Resource.Dimension.notification_small_icon_background_padding = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_background_padding;
            global::Plugin.Media.Resource.Dimension.notification_small_icon_size_as_large = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_size_as_large;
            global::Plugin.Media.Resource.Dimension.notification_subtext_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_subtext_size;
            global::Plugin.Media.Resource.Dimension.notification_top_pad = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad;
            global::Plugin.Media.Resource.Dimension.notification_top_pad_large_text = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad_large_text;
            global::Plugin.Media.Resource.Drawable.notification_action_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_action_background;
            global::Plugin.Media.Resource.Drawable.notification_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg;
            global::Plugin.Media.Resource.Drawable.notification_bg_low = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low;
            global::Plugin.Media.Resource.Drawable.notification_bg_low_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_normal;
            global::Plugin.Media.Resource.Drawable.notification_bg_low_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_pressed;
            global::Plugin.Media.Resource.Drawable.notification_bg_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal;
            global::Plugin.Media.Resource.Drawable.notification_bg_normal_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal_pressed;
            global::Plugin.Media.Resource.Drawable.notification_icon_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_icon_background;
            global::Plugin.Media.Resource.Drawable.notification_template_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_bg;
            global::Plugin.Media.Resource.Drawable.notification_template_icon_low_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_low_bg;
            global::Plugin.Media.Resource.Drawable.notification_tile_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_tile_bg;
            global::Plugin.Media.Resource.Drawable.notify_panel_notification_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notify_panel_notification_icon_bg;
            global::Plugin.Media.Resource.Id.actions = global::DeliveryPlus.Droid.Resource.Id.actions;
            global::Plugin.Media.Resource.Id.action_container = global::DeliveryPlus.Droid.Resource.Id.action_container;
            global::Plugin.Media.Resource.Id.action_divider = global::DeliveryPlus.Droid.Resource.Id.action_divider;
            global::Plugin.Media.Resource.Id.action_image = global::DeliveryPlus.Droid.Resource.Id.action_image;
            global::Plugin.Media.Resource.Id.action_text = global::DeliveryPlus.Droid.Resource.Id.action_text;
            global::Plugin.Media.Resource.Id.async = global::DeliveryPlus.Droid.Resource.Id.async;
            global::Plugin.Media.Resource.Id.blocking = global::DeliveryPlus.Droid.Resource.Id.blocking;
            global::Plugin.Media.Resource.Id.chronometer = global::DeliveryPlus.Droid.Resource.Id.chronometer;
            global::Plugin.Media.Resource.Id.forever = global::DeliveryPlus.Droid.Resource.Id.forever;
            global::Plugin.Media.Resource.Id.icon = global::DeliveryPlus.Droid.Resource.Id.icon;
            global::Plugin.Media.Resource.Id.icon_group = global::DeliveryPlus.Droid.Resource.Id.icon_group;
            global::Plugin.Media.Resource.Id.info = global::DeliveryPlus.Droid.Resource.Id.info;
            global::Plugin.Media.Resource.Id.italic = global::DeliveryPlus.Droid.Resource.Id.italic;
            global::Plugin.Media.Resource.Id.line1 = global::DeliveryPlus.Droid.Resource.Id.line1;
            global::Plugin.Media.Resource.Id.line3 = global::DeliveryPlus.Droid.Resource.Id.line3;
            global::Plugin.Media.Resource.Id.normal = global::DeliveryPlus.Droid.Resource.Id.normal;
            global::Plugin.Media.Resource.Id.notification_background = global::DeliveryPlus.Droid.Resource.Id.notification_background;
            global::Plugin.Media.Resource.Id.notification_main_column = global::DeliveryPlus.Droid.Resource.Id.notification_main_column;
            global::Plugin.Media.Resource.Id.notification_main_column_container = global::DeliveryPlus.Droid.Resource.Id.notification_main_column_container;
            global::Plugin.Media.Resource.Id.right_icon = global::DeliveryPlus.Droid.Resource.Id.right_icon;
            global::Plugin.Media.Resource.Id.right_side = global::DeliveryPlus.Droid.Resource.Id.right_side;
            global::Plugin.Media.Resource.Id.tag_transition_group = global::DeliveryPlus.Droid.Resource.Id.tag_transition_group;
            global::Plugin.Media.Resource.Id.text = global::DeliveryPlus.Droid.Resource.Id.text;
            global::Plugin.Media.Resource.Id.text2 = global::DeliveryPlus.Droid.Resource.Id.text2;
            global::Plugin.Media.Resource.Id.time = global::DeliveryPlus.Droid.Resource.Id.time;
            global::Plugin.Media.Resource.Id.title = global::DeliveryPlus.Droid.Resource.Id.title;
            global::Plugin.Media.Resource.Integer.status_bar_notification_info_maxnum = global::DeliveryPlus.Droid.Resource.Integer.status_bar_notification_info_maxnum;
            global::Plugin.Media.Resource.Layout.notification_action = global::DeliveryPlus.Droid.Resource.Layout.notification_action;
            global::Plugin.Media.Resource.Layout.notification_action_tombstone = global::DeliveryPlus.Droid.Resource.Layout.notification_action_tombstone;
            global::Plugin.Media.Resource.Layout.notification_template_custom_big = global::DeliveryPlus.Droid.Resource.Layout.notification_template_custom_big;
            global::Plugin.Media.Resource.Layout.notification_template_icon_group = global::DeliveryPlus.Droid.Resource.Layout.notification_template_icon_group;
            global::Plugin.Media.Resource.Layout.notification_template_part_chronometer = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_chronometer;
            global::Plugin.Media.Resource.Layout.notification_template_part_time = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_time;
            global::Plugin.Media.Resource.String.status_bar_notification_info_overflow = global::DeliveryPlus.Droid.Resource.String.status_bar_notification_info_overflow;
            global::Plugin.Media.Resource.Style.TextAppearance_Compat_Notification = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification;
            global::Plugin.Media.Resource.Style.TextAppearance_Compat_Notification_Info = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Info;
            global::Plugin.Media.Resource.Style.TextAppearance_Compat_Notification_Line2 = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Line2;
            global::Plugin.Media.Resource.Style.TextAppearance_Compat_Notification_Time = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Time;
            global::Plugin.Media.Resource.Style.TextAppearance_Compat_Notification_Title = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Title;
            global::Plugin.Media.Resource.Style.Widget_Compat_NotificationActionContainer = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionContainer;
            global::Plugin.Media.Resource.Style.Widget_Compat_NotificationActionText = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionText;
            global::Plugin.Media.Resource.Styleable.FontFamily = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_android_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_font;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_android_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontStyle;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_android_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontWeight;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_font;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontStyle;
            global::Plugin.Media.Resource.Styleable.FontFamilyFont_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontWeight;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderAuthority;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderCerts = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderCerts;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchStrategy;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchTimeout;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderPackage = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderPackage;
            global::Plugin.Media.Resource.Styleable.FontFamily_fontProviderQuery = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderQuery;
            global::Plugin.Media.Resource.Xml.xamarin_essentials_fileprovider_file_paths = global::DeliveryPlus.Droid.Resource.Xml.xamarin_essentials_fileprovider_file_paths;
            global::Plugin.Permissions.Resource.Attribute.font = global::DeliveryPlus.Droid.Resource.Attribute.font;
            global::Plugin.Permissions.Resource.Attribute.fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderAuthority;
            global::Plugin.Permissions.Resource.Attribute.fontProviderCerts = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderCerts;
            global::Plugin.Permissions.Resource.Attribute.fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchStrategy;
            global::Plugin.Permissions.Resource.Attribute.fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchTimeout;
            global::Plugin.Permissions.Resource.Attribute.fontProviderPackage = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderPackage;
            global::Plugin.Permissions.Resource.Attribute.fontProviderQuery = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderQuery;
            global::Plugin.Permissions.Resource.Attribute.fontStyle = global::DeliveryPlus.Droid.Resource.Attribute.fontStyle;
            global::Plugin.Permissions.Resource.Attribute.fontWeight = global::DeliveryPlus.Droid.Resource.Attribute.fontWeight;
            global::Plugin.Permissions.Resource.Boolean.abc_action_bar_embed_tabs = global::DeliveryPlus.Droid.Resource.Boolean.abc_action_bar_embed_tabs;
            global::Plugin.Permissions.Resource.Color.notification_action_color_filter = global::DeliveryPlus.Droid.Resource.Color.notification_action_color_filter;
            global::Plugin.Permissions.Resource.Color.notification_icon_bg_color = global::DeliveryPlus.Droid.Resource.Color.notification_icon_bg_color;
            global::Plugin.Permissions.Resource.Color.ripple_material_light = global::DeliveryPlus.Droid.Resource.Color.ripple_material_light;
            global::Plugin.Permissions.Resource.Color.secondary_text_default_material_light = global::DeliveryPlus.Droid.Resource.Color.secondary_text_default_material_light;
            global::Plugin.Permissions.Resource.Dimension.compat_button_inset_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_horizontal_material;
            global::Plugin.Permissions.Resource.Dimension.compat_button_inset_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_vertical_material;
            global::Plugin.Permissions.Resource.Dimension.compat_button_padding_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_horizontal_material;
            global::Plugin.Permissions.Resource.Dimension.compat_button_padding_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_vertical_material;
            global::Plugin.Permissions.Resource.Dimension.compat_control_corner_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_control_corner_material;
            global::Plugin.Permissions.Resource.Dimension.notification_action_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_icon_size;
            global::Plugin.Permissions.Resource.Dimension.notification_action_text_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_text_size;
            global::Plugin.Permissions.Resource.Dimension.notification_big_circle_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_big_circle_margin;
            global::Plugin.Permissions.Resource.Dimension.notification_content_margin_start = global::DeliveryPlus.Droid.Resource.Dimension.notification_content_margin_start;
            global::Plugin.Permissions.Resource.Dimension.notification_large_icon_height = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_height;
            global::Plugin.Permissions.Resource.Dimension.notification_large_icon_width = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_width;
            global::Plugin.Permissions.Resource.Dimension.notification_main_column_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_main_column_padding_top;
            global::Plugin.Permissions.Resource.Dimension.notification_media_narrow_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_media_narrow_margin;
            global::Plugin.Permissions.Resource.Dimension.notification_right_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_icon_size;
            global::Plugin.Permissions.Resource.Dimension.notification_right_side_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_side_padding_top;
            global::Plugin.Permissions.Resource.Dimension.notification_small_icon_background_padding = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_background_padding;
            global::Plugin.Permissions.Resource.Dimension.notification_small_icon_size_as_large = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_size_as_large;
            global::Plugin.Permissions.Resource.Dimension.notification_subtext_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_subtext_size;
            global::Plugin.Permissions.Resource.Dimension.notification_top_pad = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad;
            global::Plugin.Permissions.Resource.Dimension.notification_top_pad_large_text = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad_large_text;
            global::Plugin.Permissions.Resource.Drawable.notification_action_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_action_background;
            global::Plugin.Permissions.Resource.Drawable.notification_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg;
            global::Plugin.Permissions.Resource.Drawable.notification_bg_low = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low;
            global::Plugin.Permissions.Resource.Drawable.notification_bg_low_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_normal;
            global::Plugin.Permissions.Resource.Drawable.notification_bg_low_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_pressed;
            global::Plugin.Permissions.Resource.Drawable.notification_bg_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal;
            global::Plugin.Permissions.Resource.Drawable.notification_bg_normal_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal_pressed;
            global::Plugin.Permissions.Resource.Drawable.notification_icon_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_icon_background;
            global::Plugin.Permissions.Resource.Drawable.notification_template_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_bg;
            global::Plugin.Permissions.Resource.Drawable.notification_template_icon_low_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_low_bg;
            global::Plugin.Permissions.Resource.Drawable.notification_tile_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_tile_bg;
            global::Plugin.Permissions.Resource.Drawable.notify_panel_notification_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notify_panel_notification_icon_bg;
            global::Plugin.Permissions.Resource.Id.actions = global::DeliveryPlus.Droid.Resource.Id.actions;
            global::Plugin.Permissions.Resource.Id.action_container = global::DeliveryPlus.Droid.Resource.Id.action_container;
            global::Plugin.Permissions.Resource.Id.action_divider = global::DeliveryPlus.Droid.Resource.Id.action_divider;
            global::Plugin.Permissions.Resource.Id.action_image = global::DeliveryPlus.Droid.Resource.Id.action_image;
            global::Plugin.Permissions.Resource.Id.action_text = global::DeliveryPlus.Droid.Resource.Id.action_text;
            global::Plugin.Permissions.Resource.Id.async = global::DeliveryPlus.Droid.Resource.Id.async;
            global::Plugin.Permissions.Resource.Id.blocking = global::DeliveryPlus.Droid.Resource.Id.blocking;
            global::Plugin.Permissions.Resource.Id.chronometer = global::DeliveryPlus.Droid.Resource.Id.chronometer;
            global::Plugin.Permissions.Resource.Id.forever = global::DeliveryPlus.Droid.Resource.Id.forever;
            global::Plugin.Permissions.Resource.Id.icon = global::DeliveryPlus.Droid.Resource.Id.icon;
            global::Plugin.Permissions.Resource.Id.icon_group = global::DeliveryPlus.Droid.Resource.Id.icon_group;
            global::Plugin.Permissions.Resource.Id.info = global::DeliveryPlus.Droid.Resource.Id.info;
            global::Plugin.Permissions.Resource.Id.italic = global::DeliveryPlus.Droid.Resource.Id.italic;
            global::Plugin.Permissions.Resource.Id.line1 = global::DeliveryPlus.Droid.Resource.Id.line1;
            global::Plugin.Permissions.Resource.Id.line3 = global::DeliveryPlus.Droid.Resource.Id.line3;
            global::Plugin.Permissions.Resource.Id.normal = global::DeliveryPlus.Droid.Resource.Id.normal;
            global::Plugin.Permissions.Resource.Id.notification_background = global::DeliveryPlus.Droid.Resource.Id.notification_background;
            global::Plugin.Permissions.Resource.Id.notification_main_column = global::DeliveryPlus.Droid.Resource.Id.notification_main_column;
            global::Plugin.Permissions.Resource.Id.notification_main_column_container = global::DeliveryPlus.Droid.Resource.Id.notification_main_column_container;
            global::Plugin.Permissions.Resource.Id.right_icon = global::DeliveryPlus.Droid.Resource.Id.right_icon;
            global::Plugin.Permissions.Resource.Id.right_side = global::DeliveryPlus.Droid.Resource.Id.right_side;
            global::Plugin.Permissions.Resource.Id.tag_transition_group = global::DeliveryPlus.Droid.Resource.Id.tag_transition_group;
            global::Plugin.Permissions.Resource.Id.text = global::DeliveryPlus.Droid.Resource.Id.text;
            global::Plugin.Permissions.Resource.Id.text2 = global::DeliveryPlus.Droid.Resource.Id.text2;
            global::Plugin.Permissions.Resource.Id.time = global::DeliveryPlus.Droid.Resource.Id.time;
            global::Plugin.Permissions.Resource.Id.title = global::DeliveryPlus.Droid.Resource.Id.title;
            global::Plugin.Permissions.Resource.Integer.status_bar_notification_info_maxnum = global::DeliveryPlus.Droid.Resource.Integer.status_bar_notification_info_maxnum;
            global::Plugin.Permissions.Resource.Layout.notification_action = global::DeliveryPlus.Droid.Resource.Layout.notification_action;
            global::Plugin.Permissions.Resource.Layout.notification_action_tombstone = global::DeliveryPlus.Droid.Resource.Layout.notification_action_tombstone;
            global::Plugin.Permissions.Resource.Layout.notification_template_custom_big = global::DeliveryPlus.Droid.Resource.Layout.notification_template_custom_big;
            global::Plugin.Permissions.Resource.Layout.notification_template_icon_group = global::DeliveryPlus.Droid.Resource.Layout.notification_template_icon_group;
            global::Plugin.Permissions.Resource.Layout.notification_template_part_chronometer = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_chronometer;
            global::Plugin.Permissions.Resource.Layout.notification_template_part_time = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_time;
            global::Plugin.Permissions.Resource.String.status_bar_notification_info_overflow = global::DeliveryPlus.Droid.Resource.String.status_bar_notification_info_overflow;
            global::Plugin.Permissions.Resource.Style.TextAppearance_Compat_Notification = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification;
            global::Plugin.Permissions.Resource.Style.TextAppearance_Compat_Notification_Info = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Info;
            global::Plugin.Permissions.Resource.Style.TextAppearance_Compat_Notification_Line2 = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Line2;
            global::Plugin.Permissions.Resource.Style.TextAppearance_Compat_Notification_Time = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Time;
            global::Plugin.Permissions.Resource.Style.TextAppearance_Compat_Notification_Title = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Title;
            global::Plugin.Permissions.Resource.Style.Widget_Compat_NotificationActionContainer = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionContainer;
            global::Plugin.Permissions.Resource.Style.Widget_Compat_NotificationActionText = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionText;
            global::Plugin.Permissions.Resource.Styleable.FontFamily = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_android_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_font;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_android_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontStyle;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_android_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontWeight;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_font;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontStyle;
            global::Plugin.Permissions.Resource.Styleable.FontFamilyFont_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontWeight;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderAuthority;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderCerts = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderCerts;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchStrategy;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchTimeout;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderPackage = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderPackage;
            global::Plugin.Permissions.Resource.Styleable.FontFamily_fontProviderQuery = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderQuery;
            global::Plugin.Permissions.Resource.Xml.xamarin_essentials_fileprovider_file_paths = global::DeliveryPlus.Droid.Resource.Xml.xamarin_essentials_fileprovider_file_paths;
            global::Xamarin.Controls.Resource.Attribute.captionText = global::DeliveryPlus.Droid.Resource.Attribute.captionText;
            global::Xamarin.Controls.Resource.Attribute.captionTextColor = global::DeliveryPlus.Droid.Resource.Attribute.captionTextColor;
            global::Xamarin.Controls.Resource.Attribute.captionTextSize = global::DeliveryPlus.Droid.Resource.Attribute.captionTextSize;
            global::Xamarin.Controls.Resource.Attribute.clearLabelText = global::DeliveryPlus.Droid.Resource.Attribute.clearLabelText;
            global::Xamarin.Controls.Resource.Attribute.clearLabelTextColor = global::DeliveryPlus.Droid.Resource.Attribute.clearLabelTextColor;
            global::Xamarin.Controls.Resource.Attribute.clearLabelTextSize = global::DeliveryPlus.Droid.Resource.Attribute.clearLabelTextSize;
            global::Xamarin.Controls.Resource.Attribute.signatureLineColor = global::DeliveryPlus.Droid.Resource.Attribute.signatureLineColor;
            global::Xamarin.Controls.Resource.Attribute.signatureLineSpacing = global::DeliveryPlus.Droid.Resource.Attribute.signatureLineSpacing;
            global::Xamarin.Controls.Resource.Attribute.signatureLineWidth = global::DeliveryPlus.Droid.Resource.Attribute.signatureLineWidth;
            global::Xamarin.Controls.Resource.Attribute.signaturePromptText = global::DeliveryPlus.Droid.Resource.Attribute.signaturePromptText;
            global::Xamarin.Controls.Resource.Attribute.signaturePromptTextColor = global::DeliveryPlus.Droid.Resource.Attribute.signaturePromptTextColor;
            global::Xamarin.Controls.Resource.Attribute.signaturePromptTextSize = global::DeliveryPlus.Droid.Resource.Attribute.signaturePromptTextSize;
            global::Xamarin.Controls.Resource.Attribute.strokeColor = global::DeliveryPlus.Droid.Resource.Attribute.strokeColor;
            global::Xamarin.Controls.Resource.Attribute.strokeWidth = global::DeliveryPlus.Droid.Resource.Attribute.strokeWidth;
            global::Xamarin.Controls.Resource.Color.signature_pad_dark_color = global::DeliveryPlus.Droid.Resource.Color.signature_pad_dark_color;
            global::Xamarin.Controls.Resource.Color.signature_pad_light_color = global::DeliveryPlus.Droid.Resource.Color.signature_pad_light_color;
            global::Xamarin.Controls.Resource.Dimension.signature_pad_font_size = global::DeliveryPlus.Droid.Resource.Dimension.signature_pad_font_size;
            global::Xamarin.Controls.Resource.Dimension.signature_pad_line_thickness = global::DeliveryPlus.Droid.Resource.Dimension.signature_pad_line_thickness;
            global::Xamarin.Controls.Resource.Dimension.signature_pad_narrow_spacing = global::DeliveryPlus.Droid.Resource.Dimension.signature_pad_narrow_spacing;
            global::Xamarin.Controls.Resource.Dimension.signature_pad_wide_spacing = global::DeliveryPlus.Droid.Resource.Dimension.signature_pad_wide_spacing;
            global::Xamarin.Controls.Resource.Drawable.signature_pad_background = global::DeliveryPlus.Droid.Resource.Drawable.signature_pad_background;
            global::Xamarin.Controls.Resource.Id.background_image = global::DeliveryPlus.Droid.Resource.Id.background_image;
            global::Xamarin.Controls.Resource.Id.caption = global::DeliveryPlus.Droid.Resource.Id.caption;
            global::Xamarin.Controls.Resource.Id.clear_label = global::DeliveryPlus.Droid.Resource.Id.clear_label;
            global::Xamarin.Controls.Resource.Id.signature_canvas = global::DeliveryPlus.Droid.Resource.Id.signature_canvas;
            global::Xamarin.Controls.Resource.Id.signature_line = global::DeliveryPlus.Droid.Resource.Id.signature_line;
            global::Xamarin.Controls.Resource.Id.signature_prompt = global::DeliveryPlus.Droid.Resource.Id.signature_prompt;
            global::Xamarin.Controls.Resource.Layout.signature_pad_layout = global::DeliveryPlus.Droid.Resource.Layout.signature_pad_layout;
            global::Xamarin.Controls.Resource.String.signature_pad_caption_text = global::DeliveryPlus.Droid.Resource.String.signature_pad_caption_text;
            global::Xamarin.Controls.Resource.String.signature_pad_clear_label_text = global::DeliveryPlus.Droid.Resource.String.signature_pad_clear_label_text;
            global::Xamarin.Controls.Resource.String.signature_pad_prompt_text = global::DeliveryPlus.Droid.Resource.String.signature_pad_prompt_text;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_captionText = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_captionText;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_captionTextColor = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_captionTextColor;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_captionTextSize = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_captionTextSize;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_clearLabelText = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_clearLabelText;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_clearLabelTextColor = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_clearLabelTextColor;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_clearLabelTextSize = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_clearLabelTextSize;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signatureLineColor = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signatureLineColor;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signatureLineSpacing = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signatureLineSpacing;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signatureLineWidth = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signatureLineWidth;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signaturePromptText = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signaturePromptText;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signaturePromptTextColor = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signaturePromptTextColor;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_signaturePromptTextSize = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_signaturePromptTextSize;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_strokeColor = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_strokeColor;
            global::Xamarin.Controls.Resource.Styleable.SignaturePadView_strokeWidth = global::DeliveryPlus.Droid.Resource.Styleable.SignaturePadView_strokeWidth;
            global::Xamarin.Essentials.Resource.Attribute.font = global::DeliveryPlus.Droid.Resource.Attribute.font;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderAuthority;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderCerts = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderCerts;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchStrategy;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderFetchTimeout;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderPackage = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderPackage;
            global::Xamarin.Essentials.Resource.Attribute.fontProviderQuery = global::DeliveryPlus.Droid.Resource.Attribute.fontProviderQuery;
            global::Xamarin.Essentials.Resource.Attribute.fontStyle = global::DeliveryPlus.Droid.Resource.Attribute.fontStyle;
            global::Xamarin.Essentials.Resource.Attribute.fontWeight = global::DeliveryPlus.Droid.Resource.Attribute.fontWeight;
            global::Xamarin.Essentials.Resource.Boolean.abc_action_bar_embed_tabs = global::DeliveryPlus.Droid.Resource.Boolean.abc_action_bar_embed_tabs;
            global::Xamarin.Essentials.Resource.Color.notification_action_color_filter = global::DeliveryPlus.Droid.Resource.Color.notification_action_color_filter;
            global::Xamarin.Essentials.Resource.Color.notification_icon_bg_color = global::DeliveryPlus.Droid.Resource.Color.notification_icon_bg_color;
            global::Xamarin.Essentials.Resource.Color.ripple_material_light = global::DeliveryPlus.Droid.Resource.Color.ripple_material_light;
            global::Xamarin.Essentials.Resource.Color.secondary_text_default_material_light = global::DeliveryPlus.Droid.Resource.Color.secondary_text_default_material_light;
            global::Xamarin.Essentials.Resource.Dimension.compat_button_inset_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_horizontal_material;
            global::Xamarin.Essentials.Resource.Dimension.compat_button_inset_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_inset_vertical_material;
            global::Xamarin.Essentials.Resource.Dimension.compat_button_padding_horizontal_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_horizontal_material;
            global::Xamarin.Essentials.Resource.Dimension.compat_button_padding_vertical_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_button_padding_vertical_material;
            global::Xamarin.Essentials.Resource.Dimension.compat_control_corner_material = global::DeliveryPlus.Droid.Resource.Dimension.compat_control_corner_material;
            global::Xamarin.Essentials.Resource.Dimension.notification_action_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_icon_size;
            global::Xamarin.Essentials.Resource.Dimension.notification_action_text_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_action_text_size;
            global::Xamarin.Essentials.Resource.Dimension.notification_big_circle_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_big_circle_margin;
            global::Xamarin.Essentials.Resource.Dimension.notification_content_margin_start = global::DeliveryPlus.Droid.Resource.Dimension.notification_content_margin_start;
            global::Xamarin.Essentials.Resource.Dimension.notification_large_icon_height = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_height;
            global::Xamarin.Essentials.Resource.Dimension.notification_large_icon_width = global::DeliveryPlus.Droid.Resource.Dimension.notification_large_icon_width;
            global::Xamarin.Essentials.Resource.Dimension.notification_main_column_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_main_column_padding_top;
            global::Xamarin.Essentials.Resource.Dimension.notification_media_narrow_margin = global::DeliveryPlus.Droid.Resource.Dimension.notification_media_narrow_margin;
            global::Xamarin.Essentials.Resource.Dimension.notification_right_icon_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_icon_size;
            global::Xamarin.Essentials.Resource.Dimension.notification_right_side_padding_top = global::DeliveryPlus.Droid.Resource.Dimension.notification_right_side_padding_top;
            global::Xamarin.Essentials.Resource.Dimension.notification_small_icon_background_padding = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_background_padding;
            global::Xamarin.Essentials.Resource.Dimension.notification_small_icon_size_as_large = global::DeliveryPlus.Droid.Resource.Dimension.notification_small_icon_size_as_large;
            global::Xamarin.Essentials.Resource.Dimension.notification_subtext_size = global::DeliveryPlus.Droid.Resource.Dimension.notification_subtext_size;
            global::Xamarin.Essentials.Resource.Dimension.notification_top_pad = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad;
            global::Xamarin.Essentials.Resource.Dimension.notification_top_pad_large_text = global::DeliveryPlus.Droid.Resource.Dimension.notification_top_pad_large_text;
            global::Xamarin.Essentials.Resource.Drawable.notification_action_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_action_background;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg_low = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg_low_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_normal;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg_low_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_low_pressed;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg_normal = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal;
            global::Xamarin.Essentials.Resource.Drawable.notification_bg_normal_pressed = global::DeliveryPlus.Droid.Resource.Drawable.notification_bg_normal_pressed;
            global::Xamarin.Essentials.Resource.Drawable.notification_icon_background = global::DeliveryPlus.Droid.Resource.Drawable.notification_icon_background;
            global::Xamarin.Essentials.Resource.Drawable.notification_template_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_bg;
            global::Xamarin.Essentials.Resource.Drawable.notification_template_icon_low_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_template_icon_low_bg;
            global::Xamarin.Essentials.Resource.Drawable.notification_tile_bg = global::DeliveryPlus.Droid.Resource.Drawable.notification_tile_bg;
            global::Xamarin.Essentials.Resource.Drawable.notify_panel_notification_icon_bg = global::DeliveryPlus.Droid.Resource.Drawable.notify_panel_notification_icon_bg;
            global::Xamarin.Essentials.Resource.Id.actions = global::DeliveryPlus.Droid.Resource.Id.actions;
            global::Xamarin.Essentials.Resource.Id.action_container = global::DeliveryPlus.Droid.Resource.Id.action_container;
            global::Xamarin.Essentials.Resource.Id.action_divider = global::DeliveryPlus.Droid.Resource.Id.action_divider;
            global::Xamarin.Essentials.Resource.Id.action_image = global::DeliveryPlus.Droid.Resource.Id.action_image;
            global::Xamarin.Essentials.Resource.Id.action_text = global::DeliveryPlus.Droid.Resource.Id.action_text;
            global::Xamarin.Essentials.Resource.Id.async = global::DeliveryPlus.Droid.Resource.Id.async;
            global::Xamarin.Essentials.Resource.Id.blocking = global::DeliveryPlus.Droid.Resource.Id.blocking;
            global::Xamarin.Essentials.Resource.Id.chronometer = global::DeliveryPlus.Droid.Resource.Id.chronometer;
            global::Xamarin.Essentials.Resource.Id.forever = global::DeliveryPlus.Droid.Resource.Id.forever;
            global::Xamarin.Essentials.Resource.Id.icon = global::DeliveryPlus.Droid.Resource.Id.icon;
            global::Xamarin.Essentials.Resource.Id.icon_group = global::DeliveryPlus.Droid.Resource.Id.icon_group;
            global::Xamarin.Essentials.Resource.Id.info = global::DeliveryPlus.Droid.Resource.Id.info;
            global::Xamarin.Essentials.Resource.Id.italic = global::DeliveryPlus.Droid.Resource.Id.italic;
            global::Xamarin.Essentials.Resource.Id.line1 = global::DeliveryPlus.Droid.Resource.Id.line1;
            global::Xamarin.Essentials.Resource.Id.line3 = global::DeliveryPlus.Droid.Resource.Id.line3;
            global::Xamarin.Essentials.Resource.Id.normal = global::DeliveryPlus.Droid.Resource.Id.normal;
            global::Xamarin.Essentials.Resource.Id.notification_background = global::DeliveryPlus.Droid.Resource.Id.notification_background;
            global::Xamarin.Essentials.Resource.Id.notification_main_column = global::DeliveryPlus.Droid.Resource.Id.notification_main_column;
            global::Xamarin.Essentials.Resource.Id.notification_main_column_container = global::DeliveryPlus.Droid.Resource.Id.notification_main_column_container;
            global::Xamarin.Essentials.Resource.Id.right_icon = global::DeliveryPlus.Droid.Resource.Id.right_icon;
            global::Xamarin.Essentials.Resource.Id.right_side = global::DeliveryPlus.Droid.Resource.Id.right_side;
            global::Xamarin.Essentials.Resource.Id.tag_transition_group = global::DeliveryPlus.Droid.Resource.Id.tag_transition_group;
            global::Xamarin.Essentials.Resource.Id.text = global::DeliveryPlus.Droid.Resource.Id.text;
            global::Xamarin.Essentials.Resource.Id.text2 = global::DeliveryPlus.Droid.Resource.Id.text2;
            global::Xamarin.Essentials.Resource.Id.time = global::DeliveryPlus.Droid.Resource.Id.time;
            global::Xamarin.Essentials.Resource.Id.title = global::DeliveryPlus.Droid.Resource.Id.title;
            global::Xamarin.Essentials.Resource.Integer.status_bar_notification_info_maxnum = global::DeliveryPlus.Droid.Resource.Integer.status_bar_notification_info_maxnum;
            global::Xamarin.Essentials.Resource.Layout.notification_action = global::DeliveryPlus.Droid.Resource.Layout.notification_action;
            global::Xamarin.Essentials.Resource.Layout.notification_action_tombstone = global::DeliveryPlus.Droid.Resource.Layout.notification_action_tombstone;
            global::Xamarin.Essentials.Resource.Layout.notification_template_custom_big = global::DeliveryPlus.Droid.Resource.Layout.notification_template_custom_big;
            global::Xamarin.Essentials.Resource.Layout.notification_template_icon_group = global::DeliveryPlus.Droid.Resource.Layout.notification_template_icon_group;
            global::Xamarin.Essentials.Resource.Layout.notification_template_part_chronometer = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_chronometer;
            global::Xamarin.Essentials.Resource.Layout.notification_template_part_time = global::DeliveryPlus.Droid.Resource.Layout.notification_template_part_time;
            global::Xamarin.Essentials.Resource.String.status_bar_notification_info_overflow = global::DeliveryPlus.Droid.Resource.String.status_bar_notification_info_overflow;
            global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification;
            global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Info = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Info;
            global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Line2 = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Line2;
            global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Time = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Time;
            global::Xamarin.Essentials.Resource.Style.TextAppearance_Compat_Notification_Title = global::DeliveryPlus.Droid.Resource.Style.TextAppearance_Compat_Notification_Title;
            global::Xamarin.Essentials.Resource.Style.Widget_Compat_NotificationActionContainer = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionContainer;
            global::Xamarin.Essentials.Resource.Style.Widget_Compat_NotificationActionText = global::DeliveryPlus.Droid.Resource.Style.Widget_Compat_NotificationActionText;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_font;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontStyle;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_android_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_android_fontWeight;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_font = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_font;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_fontStyle = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontStyle;
            global::Xamarin.Essentials.Resource.Styleable.FontFamilyFont_fontWeight = global::DeliveryPlus.Droid.Resource.Styleable.FontFamilyFont_fontWeight;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderAuthority = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderAuthority;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderCerts = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderCerts;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderFetchStrategy = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchStrategy;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderFetchTimeout = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderFetchTimeout;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderPackage = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderPackage;
            global::Xamarin.Essentials.Resource.Styleable.FontFamily_fontProviderQuery = global::DeliveryPlus.Droid.Resource.Styleable.FontFamily_fontProviderQuery;
            global::Xamarin.Essentials.Resource.Xml.xamarin_essentials_fileprovider_file_paths = global::DeliveryPlus.Droid.Resource.Xml.xamarin_essentials_fileprovider_file_paths;
        }
        
        public class Array {
            
            // aapt resource value: 0x7f010000
            public const int stop_menu = 2130771968;
            
            static Array() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Array() {
            }
        }
        
        public class Attribute {
            
            // aapt resource value: 0x7f020006
            public const int ambientEnabled = 2130837510;
            
            // aapt resource value: 0x7f020007
            public const int buttonSize = 2130837511;
            
            // aapt resource value: 0x7f020008
            public const int cameraBearing = 2130837512;
            
            // aapt resource value: 0x7f020009
            public const int cameraMaxZoomPreference = 2130837513;
            
            // aapt resource value: 0x7f02000a
            public const int cameraMinZoomPreference = 2130837514;
            
            // aapt resource value: 0x7f02000b
            public const int cameraTargetLat = 2130837515;
            
            // aapt resource value: 0x7f02000c
            public const int cameraTargetLng = 2130837516;
            
            // aapt resource value: 0x7f02000d
            public const int cameraTilt = 2130837517;
            
            // aapt resource value: 0x7f02000e
            public const int cameraZoom = 2130837518;
            
            // aapt resource value: 0x7f02000f
            public const int captionText = 2130837519;
            
            // aapt resource value: 0x7f020010
            public const int captionTextColor = 2130837520;
            
            // aapt resource value: 0x7f020011
            public const int captionTextSize = 2130837521;
            
            // aapt resource value: 0x7f020012
            public const int circleCrop = 2130837522;
            
            // aapt resource value: 0x7f020013
            public const int clearLabelText = 2130837523;
            
            // aapt resource value: 0x7f020014
            public const int clearLabelTextColor = 2130837524;
            
            // aapt resource value: 0x7f020015
            public const int clearLabelTextSize = 2130837525;
            
            // aapt resource value: 0x7f020016
            public const int colorScheme = 2130837526;
            
            // aapt resource value: 0x7f020017
            public const int font = 2130837527;
            
            // aapt resource value: 0x7f020018
            public const int fontProviderAuthority = 2130837528;
            
            // aapt resource value: 0x7f020019
            public const int fontProviderCerts = 2130837529;
            
            // aapt resource value: 0x7f02001a
            public const int fontProviderFetchStrategy = 2130837530;
            
            // aapt resource value: 0x7f02001b
            public const int fontProviderFetchTimeout = 2130837531;
            
            // aapt resource value: 0x7f02001c
            public const int fontProviderPackage = 2130837532;
            
            // aapt resource value: 0x7f02001d
            public const int fontProviderQuery = 2130837533;
            
            // aapt resource value: 0x7f02001e
            public const int fontStyle = 2130837534;
            
            // aapt resource value: 0x7f02001f
            public const int fontWeight = 2130837535;
            
            // aapt resource value: 0x7f020020
            public const int imageAspectRatio = 2130837536;
            
            // aapt resource value: 0x7f020021
            public const int imageAspectRatioAdjust = 2130837537;
            
            // aapt resource value: 0x7f020022
            public const int latLngBoundsNorthEastLatitude = 2130837538;
            
            // aapt resource value: 0x7f020023
            public const int latLngBoundsNorthEastLongitude = 2130837539;
            
            // aapt resource value: 0x7f020024
            public const int latLngBoundsSouthWestLatitude = 2130837540;
            
            // aapt resource value: 0x7f020025
            public const int latLngBoundsSouthWestLongitude = 2130837541;
            
            // aapt resource value: 0x7f020026
            public const int liteMode = 2130837542;
            
            // aapt resource value: 0x7f020027
            public const int mapType = 2130837543;
            
            // aapt resource value: 0x7f020000
            public const int MvxBind = 2130837504;
            
            // aapt resource value: 0x7f020001
            public const int MvxDropDownItemTemplate = 2130837505;
            
            // aapt resource value: 0x7f020002
            public const int MvxGroupItemTemplate = 2130837506;
            
            // aapt resource value: 0x7f020003
            public const int MvxItemTemplate = 2130837507;
            
            // aapt resource value: 0x7f020004
            public const int MvxLang = 2130837508;
            
            // aapt resource value: 0x7f020005
            public const int MvxTemplate = 2130837509;
            
            // aapt resource value: 0x7f020028
            public const int scopeUris = 2130837544;
            
            // aapt resource value: 0x7f020029
            public const int signatureLineColor = 2130837545;
            
            // aapt resource value: 0x7f02002a
            public const int signatureLineSpacing = 2130837546;
            
            // aapt resource value: 0x7f02002b
            public const int signatureLineWidth = 2130837547;
            
            // aapt resource value: 0x7f02002c
            public const int signaturePromptText = 2130837548;
            
            // aapt resource value: 0x7f02002d
            public const int signaturePromptTextColor = 2130837549;
            
            // aapt resource value: 0x7f02002e
            public const int signaturePromptTextSize = 2130837550;
            
            // aapt resource value: 0x7f02002f
            public const int strokeColor = 2130837551;
            
            // aapt resource value: 0x7f020030
            public const int strokeWidth = 2130837552;
            
            // aapt resource value: 0x7f020031
            public const int uiCompass = 2130837553;
            
            // aapt resource value: 0x7f020032
            public const int uiMapToolbar = 2130837554;
            
            // aapt resource value: 0x7f020033
            public const int uiRotateGestures = 2130837555;
            
            // aapt resource value: 0x7f020034
            public const int uiScrollGestures = 2130837556;
            
            // aapt resource value: 0x7f020035
            public const int uiTiltGestures = 2130837557;
            
            // aapt resource value: 0x7f020036
            public const int uiZoomControls = 2130837558;
            
            // aapt resource value: 0x7f020037
            public const int uiZoomGestures = 2130837559;
            
            // aapt resource value: 0x7f020038
            public const int useViewLifecycle = 2130837560;
            
            // aapt resource value: 0x7f020039
            public const int zOrderOnTop = 2130837561;
            
            static Attribute() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Attribute() {
            }
        }
        
        public class Boolean {
            
            // aapt resource value: 0x7f030000
            public const int abc_action_bar_embed_tabs = 2130903040;
            
            static Boolean() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Boolean() {
            }
        }
        
        public class Color {
            
            // aapt resource value: 0x7f040000
            public const int common_google_signin_btn_text_dark = 2130968576;
            
            // aapt resource value: 0x7f040001
            public const int common_google_signin_btn_text_dark_default = 2130968577;
            
            // aapt resource value: 0x7f040002
            public const int common_google_signin_btn_text_dark_disabled = 2130968578;
            
            // aapt resource value: 0x7f040003
            public const int common_google_signin_btn_text_dark_focused = 2130968579;
            
            // aapt resource value: 0x7f040004
            public const int common_google_signin_btn_text_dark_pressed = 2130968580;
            
            // aapt resource value: 0x7f040005
            public const int common_google_signin_btn_text_light = 2130968581;
            
            // aapt resource value: 0x7f040006
            public const int common_google_signin_btn_text_light_default = 2130968582;
            
            // aapt resource value: 0x7f040007
            public const int common_google_signin_btn_text_light_disabled = 2130968583;
            
            // aapt resource value: 0x7f040008
            public const int common_google_signin_btn_text_light_focused = 2130968584;
            
            // aapt resource value: 0x7f040009
            public const int common_google_signin_btn_text_light_pressed = 2130968585;
            
            // aapt resource value: 0x7f04000a
            public const int common_google_signin_btn_tint = 2130968586;
            
            // aapt resource value: 0x7f04000b
            public const int notification_action_color_filter = 2130968587;
            
            // aapt resource value: 0x7f04000c
            public const int notification_icon_bg_color = 2130968588;
            
            // aapt resource value: 0x7f04000d
            public const int notification_material_background_media_default_color = 2130968589;
            
            // aapt resource value: 0x7f04000e
            public const int primary_text_default_material_dark = 2130968590;
            
            // aapt resource value: 0x7f04000f
            public const int red = 2130968591;
            
            // aapt resource value: 0x7f040010
            public const int ripple_material_light = 2130968592;
            
            // aapt resource value: 0x7f040011
            public const int secondary_text_default_material_dark = 2130968593;
            
            // aapt resource value: 0x7f040012
            public const int secondary_text_default_material_light = 2130968594;
            
            // aapt resource value: 0x7f040013
            public const int signature_pad_dark_color = 2130968595;
            
            // aapt resource value: 0x7f040014
            public const int signature_pad_light_color = 2130968596;
            
            static Color() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Color() {
            }
        }
        
        public class Dimension {
            
            // aapt resource value: 0x7f050000
            public const int compat_button_inset_horizontal_material = 2131034112;
            
            // aapt resource value: 0x7f050001
            public const int compat_button_inset_vertical_material = 2131034113;
            
            // aapt resource value: 0x7f050002
            public const int compat_button_padding_horizontal_material = 2131034114;
            
            // aapt resource value: 0x7f050003
            public const int compat_button_padding_vertical_material = 2131034115;
            
            // aapt resource value: 0x7f050004
            public const int compat_control_corner_material = 2131034116;
            
            // aapt resource value: 0x7f050005
            public const int notification_action_icon_size = 2131034117;
            
            // aapt resource value: 0x7f050006
            public const int notification_action_text_size = 2131034118;
            
            // aapt resource value: 0x7f050007
            public const int notification_big_circle_margin = 2131034119;
            
            // aapt resource value: 0x7f050008
            public const int notification_content_margin_start = 2131034120;
            
            // aapt resource value: 0x7f050009
            public const int notification_large_icon_height = 2131034121;
            
            // aapt resource value: 0x7f05000a
            public const int notification_large_icon_width = 2131034122;
            
            // aapt resource value: 0x7f05000b
            public const int notification_main_column_padding_top = 2131034123;
            
            // aapt resource value: 0x7f05000c
            public const int notification_media_narrow_margin = 2131034124;
            
            // aapt resource value: 0x7f05000d
            public const int notification_right_icon_size = 2131034125;
            
            // aapt resource value: 0x7f05000e
            public const int notification_right_side_padding_top = 2131034126;
            
            // aapt resource value: 0x7f05000f
            public const int notification_small_icon_background_padding = 2131034127;
            
            // aapt resource value: 0x7f050010
            public const int notification_small_icon_size_as_large = 2131034128;
            
            // aapt resource value: 0x7f050011
            public const int notification_subtext_size = 2131034129;
            
            // aapt resource value: 0x7f050012
            public const int notification_top_pad = 2131034130;
            
            // aapt resource value: 0x7f050013
            public const int notification_top_pad_large_text = 2131034131;
            
            // aapt resource value: 0x7f050014
            public const int signature_pad_font_size = 2131034132;
            
            // aapt resource value: 0x7f050015
            public const int signature_pad_line_thickness = 2131034133;
            
            // aapt resource value: 0x7f050016
            public const int signature_pad_narrow_spacing = 2131034134;
            
            // aapt resource value: 0x7f050017
            public const int signature_pad_wide_spacing = 2131034135;
            
            static Dimension() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Dimension() {
            }
        }
        
        public class Drawable {
            
            // aapt resource value: 0x7f060000
            public const int ArrowLeftIcon = 2131099648;
            
            // aapt resource value: 0x7f060001
            public const int ArrowRightIcon = 2131099649;
            
            // aapt resource value: 0x7f060002
            public const int BarcodeIdle = 2131099650;
            
            // aapt resource value: 0x7f060003
            public const int BarcodeNotAvail = 2131099651;
            
            // aapt resource value: 0x7f060004
            public const int BarcodeOff = 2131099652;
            
            // aapt resource value: 0x7f060005
            public const int BarcodeRunning = 2131099653;
            
            // aapt resource value: 0x7f060006
            public const int blank32 = 2131099654;
            
            // aapt resource value: 0x7f060007
            public const int camera = 2131099655;
            
            // aapt resource value: 0x7f060008
            public const int common_full_open_on_phone = 2131099656;
            
            // aapt resource value: 0x7f060009
            public const int common_google_signin_btn_icon_dark = 2131099657;
            
            // aapt resource value: 0x7f06000a
            public const int common_google_signin_btn_icon_dark_focused = 2131099658;
            
            // aapt resource value: 0x7f06000b
            public const int common_google_signin_btn_icon_dark_normal = 2131099659;
            
            // aapt resource value: 0x7f06000c
            public const int common_google_signin_btn_icon_dark_normal_background = 2131099660;
            
            // aapt resource value: 0x7f06000d
            public const int common_google_signin_btn_icon_disabled = 2131099661;
            
            // aapt resource value: 0x7f06000e
            public const int common_google_signin_btn_icon_light = 2131099662;
            
            // aapt resource value: 0x7f06000f
            public const int common_google_signin_btn_icon_light_focused = 2131099663;
            
            // aapt resource value: 0x7f060010
            public const int common_google_signin_btn_icon_light_normal = 2131099664;
            
            // aapt resource value: 0x7f060011
            public const int common_google_signin_btn_icon_light_normal_background = 2131099665;
            
            // aapt resource value: 0x7f060012
            public const int common_google_signin_btn_text_dark = 2131099666;
            
            // aapt resource value: 0x7f060013
            public const int common_google_signin_btn_text_dark_focused = 2131099667;
            
            // aapt resource value: 0x7f060014
            public const int common_google_signin_btn_text_dark_normal = 2131099668;
            
            // aapt resource value: 0x7f060015
            public const int common_google_signin_btn_text_dark_normal_background = 2131099669;
            
            // aapt resource value: 0x7f060016
            public const int common_google_signin_btn_text_disabled = 2131099670;
            
            // aapt resource value: 0x7f060017
            public const int common_google_signin_btn_text_light = 2131099671;
            
            // aapt resource value: 0x7f060018
            public const int common_google_signin_btn_text_light_focused = 2131099672;
            
            // aapt resource value: 0x7f060019
            public const int common_google_signin_btn_text_light_normal = 2131099673;
            
            // aapt resource value: 0x7f06001a
            public const int common_google_signin_btn_text_light_normal_background = 2131099674;
            
            // aapt resource value: 0x7f06001b
            public const int DBSettings = 2131099675;
            
            // aapt resource value: 0x7f06001c
            public const int DelPlusBWIcon = 2131099676;
            
            // aapt resource value: 0x7f06001d
            public const int DelPlusIcon48 = 2131099677;
            
            // aapt resource value: 0x7f06001e
            public const int DelPlusLogoIconLarge = 2131099678;
            
            // aapt resource value: 0x7f06001f
            public const int DelPlusLogoIconSmall = 2131099679;
            
            // aapt resource value: 0x7f060020
            public const int Diagnostics = 2131099680;
            
            // aapt resource value: 0x7f060021
            public const int download = 2131099681;
            
            // aapt resource value: 0x7f060022
            public const int email = 2131099682;
            
            // aapt resource value: 0x7f060023
            public const int googleg_disabled_color_18 = 2131099683;
            
            // aapt resource value: 0x7f060024
            public const int googleg_standard_color_18 = 2131099684;
            
            // aapt resource value: 0x7f060025
            public const int group_background = 2131099685;
            
            // aapt resource value: 0x7f060026
            public const int Icon = 2131099686;
            
            // aapt resource value: 0x7f060027
            public const int log = 2131099687;
            
            // aapt resource value: 0x7f060028
            public const int Logo = 2131099688;
            
            // aapt resource value: 0x7f060029
            public const int MicrophoneIdle = 2131099689;
            
            // aapt resource value: 0x7f06002a
            public const int MicrophoneNotAvail = 2131099690;
            
            // aapt resource value: 0x7f06002b
            public const int MicrophoneOff = 2131099691;
            
            // aapt resource value: 0x7f06002c
            public const int MicrophoneOn = 2131099692;
            
            // aapt resource value: 0x7f06002d
            public const int notification_action_background = 2131099693;
            
            // aapt resource value: 0x7f06002e
            public const int notification_bg = 2131099694;
            
            // aapt resource value: 0x7f06002f
            public const int notification_bg_low = 2131099695;
            
            // aapt resource value: 0x7f060030
            public const int notification_bg_low_normal = 2131099696;
            
            // aapt resource value: 0x7f060031
            public const int notification_bg_low_pressed = 2131099697;
            
            // aapt resource value: 0x7f060032
            public const int notification_bg_normal = 2131099698;
            
            // aapt resource value: 0x7f060033
            public const int notification_bg_normal_pressed = 2131099699;
            
            // aapt resource value: 0x7f060034
            public const int notification_icon_background = 2131099700;
            
            // aapt resource value: 0x7f060035
            public const int notification_template_icon_bg = 2131099701;
            
            // aapt resource value: 0x7f060036
            public const int notification_template_icon_low_bg = 2131099702;
            
            // aapt resource value: 0x7f060037
            public const int notification_tile_bg = 2131099703;
            
            // aapt resource value: 0x7f060038
            public const int notify_panel_notification_icon_bg = 2131099704;
            
            // aapt resource value: 0x7f060039
            public const int print = 2131099705;
            
            // aapt resource value: 0x7f06003a
            public const int printerstatus = 2131099706;
            
            // aapt resource value: 0x7f06003b
            public const int refresh = 2131099707;
            
            // aapt resource value: 0x7f06003c
            public const int settings = 2131099708;
            
            // aapt resource value: 0x7f06003d
            public const int signature_pad_background = 2131099709;
            
            // aapt resource value: 0x7f06003e
            public const int stretching = 2131099710;
            
            // aapt resource value: 0x7f06003f
            public const int Upload = 2131099711;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public class Id {
            
            // aapt resource value: 0x7f070002
            public const int action0 = 2131165186;
            
            // aapt resource value: 0x7f07000d
            public const int actions = 2131165197;
            
            // aapt resource value: 0x7f070003
            public const int action_begin_delivery = 2131165187;
            
            // aapt resource value: 0x7f070004
            public const int action_container = 2131165188;
            
            // aapt resource value: 0x7f070005
            public const int action_diag = 2131165189;
            
            // aapt resource value: 0x7f070006
            public const int action_divider = 2131165190;
            
            // aapt resource value: 0x7f070007
            public const int action_enter_payment = 2131165191;
            
            // aapt resource value: 0x7f070008
            public const int action_image = 2131165192;
            
            // aapt resource value: 0x7f070009
            public const int action_scanner = 2131165193;
            
            // aapt resource value: 0x7f07000a
            public const int action_sign_invoices = 2131165194;
            
            // aapt resource value: 0x7f07000b
            public const int action_text = 2131165195;
            
            // aapt resource value: 0x7f07000c
            public const int action_voice = 2131165196;
            
            // aapt resource value: 0x7f07000e
            public const int adjust_height = 2131165198;
            
            // aapt resource value: 0x7f07000f
            public const int adjust_width = 2131165199;
            
            // aapt resource value: 0x7f070010
            public const int async = 2131165200;
            
            // aapt resource value: 0x7f070011
            public const int auto = 2131165201;
            
            // aapt resource value: 0x7f070012
            public const int background_image = 2131165202;
            
            // aapt resource value: 0x7f070013
            public const int blocking = 2131165203;
            
            // aapt resource value: 0x7f070014
            public const int bnPrinter = 2131165204;
            
            // aapt resource value: 0x7f070015
            public const int bntAbout = 2131165205;
            
            // aapt resource value: 0x7f070016
            public const int btnAccept = 2131165206;
            
            // aapt resource value: 0x7f070017
            public const int btnActivityCancel = 2131165207;
            
            // aapt resource value: 0x7f070018
            public const int btnBeginDeliery = 2131165208;
            
            // aapt resource value: 0x7f070019
            public const int btnCancel = 2131165209;
            
            // aapt resource value: 0x7f07001a
            public const int btnClose = 2131165210;
            
            // aapt resource value: 0x7f07001b
            public const int btnDelete = 2131165211;
            
            // aapt resource value: 0x7f07001c
            public const int btnDone = 2131165212;
            
            // aapt resource value: 0x7f07001d
            public const int btnDownload = 2131165213;
            
            // aapt resource value: 0x7f07001e
            public const int btnLog = 2131165214;
            
            // aapt resource value: 0x7f07001f
            public const int btnMakePayment = 2131165215;
            
            // aapt resource value: 0x7f070020
            public const int btnMap = 2131165216;
            
            // aapt resource value: 0x7f070021
            public const int btnOK = 2131165217;
            
            // aapt resource value: 0x7f070022
            public const int btnOuts = 2131165218;
            
            // aapt resource value: 0x7f070023
            public const int btnPartialCredit = 2131165219;
            
            // aapt resource value: 0x7f070024
            public const int btnPrint = 2131165220;
            
            // aapt resource value: 0x7f070025
            public const int btnPurge = 2131165221;
            
            // aapt resource value: 0x7f070026
            public const int btnSaveSettings = 2131165222;
            
            // aapt resource value: 0x7f070027
            public const int btnSendStop = 2131165223;
            
            // aapt resource value: 0x7f070028
            public const int btnSignStop = 2131165224;
            
            // aapt resource value: 0x7f070029
            public const int btnTest = 2131165225;
            
            // aapt resource value: 0x7f07002a
            public const int btnTryAgain = 2131165226;
            
            // aapt resource value: 0x7f07002b
            public const int btnView = 2131165227;
            
            // aapt resource value: 0x7f07002c
            public const int btnWeights = 2131165228;
            
            // aapt resource value: 0x7f07002d
            public const int button1 = 2131165229;
            
            // aapt resource value: 0x7f07002e
            public const int button2 = 2131165230;
            
            // aapt resource value: 0x7f07002f
            public const int button3 = 2131165231;
            
            // aapt resource value: 0x7f070030
            public const int button4 = 2131165232;
            
            // aapt resource value: 0x7f070031
            public const int buttonOK = 2131165233;
            
            // aapt resource value: 0x7f070032
            public const int buttonViewPrivacyPolicy = 2131165234;
            
            // aapt resource value: 0x7f070033
            public const int cancel_action = 2131165235;
            
            // aapt resource value: 0x7f070034
            public const int caption = 2131165236;
            
            // aapt resource value: 0x7f070035
            public const int checkBox1 = 2131165237;
            
            // aapt resource value: 0x7f070036
            public const int checkBoxPrivacyPolicyAccept = 2131165238;
            
            // aapt resource value: 0x7f070037
            public const int chronometer = 2131165239;
            
            // aapt resource value: 0x7f070038
            public const int clear_label = 2131165240;
            
            // aapt resource value: 0x7f070039
            public const int ctrlActivityIndicator = 2131165241;
            
            // aapt resource value: 0x7f07003a
            public const int dark = 2131165242;
            
            // aapt resource value: 0x7f07003b
            public const int editText1 = 2131165243;
            
            // aapt resource value: 0x7f07003c
            public const int editText2 = 2131165244;
            
            // aapt resource value: 0x7f07003d
            public const int editText3 = 2131165245;
            
            // aapt resource value: 0x7f07003e
            public const int editText4 = 2131165246;
            
            // aapt resource value: 0x7f07003f
            public const int editTextCreditNote = 2131165247;
            
            // aapt resource value: 0x7f070040
            public const int elvOutList = 2131165248;
            
            // aapt resource value: 0x7f070041
            public const int end_padder = 2131165249;
            
            // aapt resource value: 0x7f070042
            public const int etCashAmt = 2131165250;
            
            // aapt resource value: 0x7f070043
            public const int etCheck1 = 2131165251;
            
            // aapt resource value: 0x7f070044
            public const int etCheck1Amt = 2131165252;
            
            // aapt resource value: 0x7f070045
            public const int etCheck2 = 2131165253;
            
            // aapt resource value: 0x7f070046
            public const int etCheck2Amt = 2131165254;
            
            // aapt resource value: 0x7f070047
            public const int etLastBarcode = 2131165255;
            
            // aapt resource value: 0x7f070048
            public const int etNotes = 2131165256;
            
            // aapt resource value: 0x7f070049
            public const int etQtyDelivered = 2131165257;
            
            // aapt resource value: 0x7f07004a
            public const int forever = 2131165258;
            
            // aapt resource value: 0x7f07004b
            public const int frameLayout1 = 2131165259;
            
            // aapt resource value: 0x7f07004c
            public const int frameLayout2 = 2131165260;
            
            // aapt resource value: 0x7f07004d
            public const int frameLayout3 = 2131165261;
            
            // aapt resource value: 0x7f07004e
            public const int frgMap = 2131165262;
            
            // aapt resource value: 0x7f07004f
            public const int grpAction = 2131165263;
            
            // aapt resource value: 0x7f070050
            public const int grpCancel = 2131165264;
            
            // aapt resource value: 0x7f070051
            public const int hybrid = 2131165265;
            
            // aapt resource value: 0x7f070052
            public const int ibtnCommLog = 2131165266;
            
            // aapt resource value: 0x7f070053
            public const int ibtnMinus = 2131165267;
            
            // aapt resource value: 0x7f070054
            public const int ibtnPlus = 2131165268;
            
            // aapt resource value: 0x7f070055
            public const int ibtnRefresh = 2131165269;
            
            // aapt resource value: 0x7f070056
            public const int ibtnSettings = 2131165270;
            
            // aapt resource value: 0x7f070057
            public const int ibtnUpload = 2131165271;
            
            // aapt resource value: 0x7f070058
            public const int icon = 2131165272;
            
            // aapt resource value: 0x7f070059
            public const int icon_group = 2131165273;
            
            // aapt resource value: 0x7f07005a
            public const int icon_only = 2131165274;
            
            // aapt resource value: 0x7f07005b
            public const int imageButton1 = 2131165275;
            
            // aapt resource value: 0x7f07005c
            public const int imageButton2 = 2131165276;
            
            // aapt resource value: 0x7f07005d
            public const int imageView1 = 2131165277;
            
            // aapt resource value: 0x7f07005e
            public const int imageView2 = 2131165278;
            
            // aapt resource value: 0x7f07005f
            public const int info = 2131165279;
            
            // aapt resource value: 0x7f070060
            public const int italic = 2131165280;
            
            // aapt resource value: 0x7f070061
            public const int ivStatus = 2131165281;
            
            // aapt resource value: 0x7f070062
            public const int ivThumbnail = 2131165282;
            
            // aapt resource value: 0x7f070063
            public const int light = 2131165283;
            
            // aapt resource value: 0x7f070064
            public const int line1 = 2131165284;
            
            // aapt resource value: 0x7f070065
            public const int line3 = 2131165285;
            
            // aapt resource value: 0x7f070066
            public const int linearLayout1 = 2131165286;
            
            // aapt resource value: 0x7f070067
            public const int linearLayout10 = 2131165287;
            
            // aapt resource value: 0x7f070068
            public const int linearLayout11 = 2131165288;
            
            // aapt resource value: 0x7f070069
            public const int linearLayout12 = 2131165289;
            
            // aapt resource value: 0x7f07006a
            public const int linearLayout13 = 2131165290;
            
            // aapt resource value: 0x7f07006b
            public const int linearLayout2 = 2131165291;
            
            // aapt resource value: 0x7f07006c
            public const int linearLayout3 = 2131165292;
            
            // aapt resource value: 0x7f07006d
            public const int linearLayout4 = 2131165293;
            
            // aapt resource value: 0x7f07006e
            public const int linearLayout5 = 2131165294;
            
            // aapt resource value: 0x7f07006f
            public const int linearLayout6 = 2131165295;
            
            // aapt resource value: 0x7f070070
            public const int linearLayout7 = 2131165296;
            
            // aapt resource value: 0x7f070071
            public const int linearLayout8 = 2131165297;
            
            // aapt resource value: 0x7f070072
            public const int linearLayout9 = 2131165298;
            
            // aapt resource value: 0x7f070073
            public const int llAirSystem = 2131165299;
            
            // aapt resource value: 0x7f070074
            public const int llArea1 = 2131165300;
            
            // aapt resource value: 0x7f070075
            public const int llArea2 = 2131165301;
            
            // aapt resource value: 0x7f070076
            public const int llArea3 = 2131165302;
            
            // aapt resource value: 0x7f070077
            public const int llArea4 = 2131165303;
            
            // aapt resource value: 0x7f070078
            public const int llAreaTtl = 2131165304;
            
            // aapt resource value: 0x7f070079
            public const int llDBStatistics = 2131165305;
            
            // aapt resource value: 0x7f07007a
            public const int llDesc = 2131165306;
            
            // aapt resource value: 0x7f07007b
            public const int llGlassBody = 2131165307;
            
            // aapt resource value: 0x7f07007c
            public const int llInitialize = 2131165308;
            
            // aapt resource value: 0x7f07007d
            public const int llMain = 2131165309;
            
            // aapt resource value: 0x7f07007e
            public const int llMechanical = 2131165310;
            
            // aapt resource value: 0x7f07007f
            public const int llRefrigeration = 2131165311;
            
            // aapt resource value: 0x7f070080
            public const int llTableHeader = 2131165312;
            
            // aapt resource value: 0x7f070081
            public const int llTrailerLights = 2131165313;
            
            // aapt resource value: 0x7f070082
            public const int llTrailerTires = 2131165314;
            
            // aapt resource value: 0x7f070083
            public const int llTruckTires = 2131165315;
            
            // aapt resource value: 0x7f070084
            public const int lvCommLog = 2131165316;
            
            // aapt resource value: 0x7f070085
            public const int lvDBTables = 2131165317;
            
            // aapt resource value: 0x7f070086
            public const int lvDeliveries = 2131165318;
            
            // aapt resource value: 0x7f070087
            public const int lvInv = 2131165319;
            
            // aapt resource value: 0x7f070088
            public const int lvSendDeliveries = 2131165320;
            
            // aapt resource value: 0x7f070089
            public const int lvStops = 2131165321;
            
            // aapt resource value: 0x7f07008a
            public const int lvWeights = 2131165322;
            
            // aapt resource value: 0x7f07008b
            public const int media_actions = 2131165323;
            
            // aapt resource value: 0x7f070000
            public const int MvvmCrossTagId = 2131165184;
            
            // aapt resource value: 0x7f070001
            public const int MvxBindingTagUnique = 2131165185;
            
            // aapt resource value: 0x7f07008c
            public const int mvxListView1 = 2131165324;
            
            // aapt resource value: 0x7f07008d
            public const int mvxSpinner1 = 2131165325;
            
            // aapt resource value: 0x7f07008e
            public const int mvxSpinner2 = 2131165326;
            
            // aapt resource value: 0x7f07008f
            public const int none = 2131165327;
            
            // aapt resource value: 0x7f070090
            public const int normal = 2131165328;
            
            // aapt resource value: 0x7f070091
            public const int notification_background = 2131165329;
            
            // aapt resource value: 0x7f070092
            public const int notification_main_column = 2131165330;
            
            // aapt resource value: 0x7f070093
            public const int notification_main_column_container = 2131165331;
            
            // aapt resource value: 0x7f070094
            public const int progressBar1 = 2131165332;
            
            // aapt resource value: 0x7f070095
            public const int progressBar2 = 2131165333;
            
            // aapt resource value: 0x7f070096
            public const int radioButton1 = 2131165334;
            
            // aapt resource value: 0x7f070097
            public const int radioButton2 = 2131165335;
            
            // aapt resource value: 0x7f070098
            public const int radioGroup1 = 2131165336;
            
            // aapt resource value: 0x7f070099
            public const int relativeLayout1 = 2131165337;
            
            // aapt resource value: 0x7f07009a
            public const int right_icon = 2131165338;
            
            // aapt resource value: 0x7f07009b
            public const int right_side = 2131165339;
            
            // aapt resource value: 0x7f07009c
            public const int satellite = 2131165340;
            
            // aapt resource value: 0x7f07009d
            public const int signature_canvas = 2131165341;
            
            // aapt resource value: 0x7f07009e
            public const int signature_line = 2131165342;
            
            // aapt resource value: 0x7f07009f
            public const int signature_prompt = 2131165343;
            
            // aapt resource value: 0x7f0700a0
            public const int space1 = 2131165344;
            
            // aapt resource value: 0x7f0700a1
            public const int space2 = 2131165345;
            
            // aapt resource value: 0x7f0700a2
            public const int space3 = 2131165346;
            
            // aapt resource value: 0x7f0700a3
            public const int space4 = 2131165347;
            
            // aapt resource value: 0x7f0700a4
            public const int spvSignature = 2131165348;
            
            // aapt resource value: 0x7f0700a5
            public const int srlCommLog = 2131165349;
            
            // aapt resource value: 0x7f0700a6
            public const int srlDeliveryList = 2131165350;
            
            // aapt resource value: 0x7f0700a7
            public const int standard = 2131165351;
            
            // aapt resource value: 0x7f0700a8
            public const int status_bar_latest_event_content = 2131165352;
            
            // aapt resource value: 0x7f0700a9
            public const int switch1 = 2131165353;
            
            // aapt resource value: 0x7f0700aa
            public const int switchCamera = 2131165354;
            
            // aapt resource value: 0x7f0700ab
            public const int switchMicrophone = 2131165355;
            
            // aapt resource value: 0x7f0700ac
            public const int tag_transition_group = 2131165356;
            
            // aapt resource value: 0x7f0700ad
            public const int terrain = 2131165357;
            
            // aapt resource value: 0x7f0700ae
            public const int text = 2131165358;
            
            // aapt resource value: 0x7f0700af
            public const int text2 = 2131165359;
            
            // aapt resource value: 0x7f0700b0
            public const int textView1 = 2131165360;
            
            // aapt resource value: 0x7f0700b1
            public const int textView2 = 2131165361;
            
            // aapt resource value: 0x7f0700b2
            public const int textView3 = 2131165362;
            
            // aapt resource value: 0x7f0700b3
            public const int textView4 = 2131165363;
            
            // aapt resource value: 0x7f0700b4
            public const int textView5 = 2131165364;
            
            // aapt resource value: 0x7f0700b5
            public const int textView6 = 2131165365;
            
            // aapt resource value: 0x7f0700b6
            public const int textView7 = 2131165366;
            
            // aapt resource value: 0x7f0700b7
            public const int textView8 = 2131165367;
            
            // aapt resource value: 0x7f0700b8
            public const int textView9 = 2131165368;
            
            // aapt resource value: 0x7f0700b9
            public const int time = 2131165369;
            
            // aapt resource value: 0x7f0700ba
            public const int title = 2131165370;
            
            // aapt resource value: 0x7f0700bb
            public const int tvAddress = 2131165371;
            
            // aapt resource value: 0x7f0700bc
            public const int tvArea1Dlv = 2131165372;
            
            // aapt resource value: 0x7f0700bd
            public const int tvArea1Hdr = 2131165373;
            
            // aapt resource value: 0x7f0700be
            public const int tvArea1Ship = 2131165374;
            
            // aapt resource value: 0x7f0700bf
            public const int tvArea2Dlv = 2131165375;
            
            // aapt resource value: 0x7f0700c0
            public const int tvArea2Hdr = 2131165376;
            
            // aapt resource value: 0x7f0700c1
            public const int tvArea2Ship = 2131165377;
            
            // aapt resource value: 0x7f0700c2
            public const int tvArea3Dlv = 2131165378;
            
            // aapt resource value: 0x7f0700c3
            public const int tvArea3Hdr = 2131165379;
            
            // aapt resource value: 0x7f0700c4
            public const int tvArea3Ship = 2131165380;
            
            // aapt resource value: 0x7f0700c5
            public const int tvArea4Dlv = 2131165381;
            
            // aapt resource value: 0x7f0700c6
            public const int tvArea4Hdr = 2131165382;
            
            // aapt resource value: 0x7f0700c7
            public const int tvArea4Ship = 2131165383;
            
            // aapt resource value: 0x7f0700c8
            public const int tvAreaTtlDlv = 2131165384;
            
            // aapt resource value: 0x7f0700c9
            public const int tvAreaTtlHdr = 2131165385;
            
            // aapt resource value: 0x7f0700ca
            public const int tvAreaTtlShip = 2131165386;
            
            // aapt resource value: 0x7f0700cb
            public const int tvCustName = 2131165387;
            
            // aapt resource value: 0x7f0700cc
            public const int tvDeliveryDetails = 2131165388;
            
            // aapt resource value: 0x7f0700ce
            public const int tvDescription = 2131165390;
            
            // aapt resource value: 0x7f0700cd
            public const int tvDescShip = 2131165389;
            
            // aapt resource value: 0x7f0700cf
            public const int tvDocInstruction = 2131165391;
            
            // aapt resource value: 0x7f0700d0
            public const int tvDocType = 2131165392;
            
            // aapt resource value: 0x7f0700d1
            public const int tvExtraStatus = 2131165393;
            
            // aapt resource value: 0x7f0700d2
            public const int tvHeader = 2131165394;
            
            // aapt resource value: 0x7f0700d3
            public const int tvInstruction = 2131165395;
            
            // aapt resource value: 0x7f0700d4
            public const int tvItem = 2131165396;
            
            // aapt resource value: 0x7f0700d5
            public const int tvItemDescr = 2131165397;
            
            // aapt resource value: 0x7f0700d6
            public const int tvItemQtyInfo = 2131165398;
            
            // aapt resource value: 0x7f0700d7
            public const int tvMessage = 2131165399;
            
            // aapt resource value: 0x7f0700d8
            public const int tvMsg = 2131165400;
            
            // aapt resource value: 0x7f0700d9
            public const int tvName = 2131165401;
            
            // aapt resource value: 0x7f0700da
            public const int tvPackBrand = 2131165402;
            
            // aapt resource value: 0x7f0700db
            public const int tvPartialMsg = 2131165403;
            
            // aapt resource value: 0x7f0700dc
            public const int tvPaymentInfo = 2131165404;
            
            // aapt resource value: 0x7f0700dd
            public const int tvPrinterDescription = 2131165405;
            
            // aapt resource value: 0x7f0700de
            public const int tvPrinterName = 2131165406;
            
            // aapt resource value: 0x7f0700df
            public const int tvQtyDlv = 2131165407;
            
            // aapt resource value: 0x7f0700e0
            public const int tvQtySel = 2131165408;
            
            // aapt resource value: 0x7f0700e1
            public const int tvScannerDescription = 2131165409;
            
            // aapt resource value: 0x7f0700e2
            public const int tvScannerName = 2131165410;
            
            // aapt resource value: 0x7f0700e3
            public const int tvStatus = 2131165411;
            
            // aapt resource value: 0x7f0700e4
            public const int tvStopInstruction = 2131165412;
            
            // aapt resource value: 0x7f0700e5
            public const int tvStopNum = 2131165413;
            
            // aapt resource value: 0x7f0700e6
            public const int tvTimeLeft = 2131165414;
            
            // aapt resource value: 0x7f0700e7
            public const int tvWeightMsg = 2131165415;
            
            // aapt resource value: 0x7f0700e8
            public const int txtActivityMsg = 2131165416;
            
            // aapt resource value: 0x7f0700e9
            public const int txtByteCount = 2131165417;
            
            // aapt resource value: 0x7f0700ea
            public const int txtDBFileLocation = 2131165418;
            
            // aapt resource value: 0x7f0700eb
            public const int txtDBFileSize = 2131165419;
            
            // aapt resource value: 0x7f0700ec
            public const int txtDriver = 2131165420;
            
            // aapt resource value: 0x7f0700ed
            public const int txtErrMsg = 2131165421;
            
            // aapt resource value: 0x7f0700ee
            public const int txtExternalIP = 2131165422;
            
            // aapt resource value: 0x7f0700ef
            public const int txtExternalPort = 2131165423;
            
            // aapt resource value: 0x7f0700f0
            public const int txtFileLocationLbl = 2131165424;
            
            // aapt resource value: 0x7f0700f1
            public const int txtFileName = 2131165425;
            
            // aapt resource value: 0x7f0700f2
            public const int txtFileNameLbl = 2131165426;
            
            // aapt resource value: 0x7f0700f3
            public const int txtFileSizeLbl = 2131165427;
            
            // aapt resource value: 0x7f0700f4
            public const int txtInitial = 2131165428;
            
            // aapt resource value: 0x7f0700f5
            public const int txtInitializeMsg = 2131165429;
            
            // aapt resource value: 0x7f0700f6
            public const int txtInternalIP = 2131165430;
            
            // aapt resource value: 0x7f0700f7
            public const int txtInternalPort = 2131165431;
            
            // aapt resource value: 0x7f0700f8
            public const int txtLocation = 2131165432;
            
            // aapt resource value: 0x7f0700f9
            public const int txtName = 2131165433;
            
            // aapt resource value: 0x7f0700fa
            public const int txtRecordCnt = 2131165434;
            
            // aapt resource value: 0x7f0700fb
            public const int txtRte = 2131165435;
            
            // aapt resource value: 0x7f0700fc
            public const int txtStatus = 2131165436;
            
            // aapt resource value: 0x7f0700fd
            public const int txtSystemID = 2131165437;
            
            // aapt resource value: 0x7f0700ff
            public const int txtTotalRecords = 2131165439;
            
            // aapt resource value: 0x7f0700fe
            public const int txtTotRecordsLbl = 2131165438;
            
            // aapt resource value: 0x7f070100
            public const int wide = 2131165440;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public class Integer {
            
            // aapt resource value: 0x7f080000
            public const int cancel_button_image_alpha = 2131230720;
            
            // aapt resource value: 0x7f080001
            public const int google_play_services_version = 2131230721;
            
            // aapt resource value: 0x7f080002
            public const int status_bar_notification_info_maxnum = 2131230722;
            
            static Integer() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Integer() {
            }
        }
        
        public class Layout {
            
            // aapt resource value: 0x7f090000
            public const int AdjustPrice = 2131296256;
            
            // aapt resource value: 0x7f090001
            public const int CollectPayment = 2131296257;
            
            // aapt resource value: 0x7f090002
            public const int CommLog = 2131296258;
            
            // aapt resource value: 0x7f090003
            public const int ConfirmInvoiceScan = 2131296259;
            
            // aapt resource value: 0x7f090004
            public const int DailyStatus = 2131296260;
            
            // aapt resource value: 0x7f090005
            public const int DBStatistics = 2131296261;
            
            // aapt resource value: 0x7f090006
            public const int DeliverStop = 2131296262;
            
            // aapt resource value: 0x7f090007
            public const int DeliveryAction = 2131296263;
            
            // aapt resource value: 0x7f090008
            public const int DeviceDetails = 2131296264;
            
            // aapt resource value: 0x7f090009
            public const int EndOfDayChecklist = 2131296265;
            
            // aapt resource value: 0x7f09000a
            public const int Fragment_DeliveryAction = 2131296266;
            
            // aapt resource value: 0x7f09000b
            public const int Fragment_StopAction = 2131296267;
            
            // aapt resource value: 0x7f09000c
            public const int ListItem_CollectPaymentItem = 2131296268;
            
            // aapt resource value: 0x7f09000d
            public const int ListItem_CommLogEntry = 2131296269;
            
            // aapt resource value: 0x7f09000e
            public const int ListItem_ConfirmInvoice = 2131296270;
            
            // aapt resource value: 0x7f09000f
            public const int ListItem_DBTable = 2131296271;
            
            // aapt resource value: 0x7f090010
            public const int ListItem_Delivery = 2131296272;
            
            // aapt resource value: 0x7f090011
            public const int ListItem_ExpandableGroup = 2131296273;
            
            // aapt resource value: 0x7f090012
            public const int ListItem_HistoryMessageItem = 2131296274;
            
            // aapt resource value: 0x7f090013
            public const int ListItem_OutItem = 2131296275;
            
            // aapt resource value: 0x7f090014
            public const int ListItem_PrinterSelectItem = 2131296276;
            
            // aapt resource value: 0x7f090015
            public const int ListItem_ScannerSelectItem = 2131296277;
            
            // aapt resource value: 0x7f090016
            public const int ListItem_SendDelivery = 2131296278;
            
            // aapt resource value: 0x7f090017
            public const int ListItem_SignStopItem = 2131296279;
            
            // aapt resource value: 0x7f090018
            public const int ListItem_Stop = 2131296280;
            
            // aapt resource value: 0x7f090019
            public const int ListItem_Weight = 2131296281;
            
            // aapt resource value: 0x7f09001a
            public const int Main = 2131296282;
            
            // aapt resource value: 0x7f09001b
            public const int MapStops = 2131296283;
            
            // aapt resource value: 0x7f09001c
            public const int notification_action = 2131296284;
            
            // aapt resource value: 0x7f09001d
            public const int notification_action_tombstone = 2131296285;
            
            // aapt resource value: 0x7f09001e
            public const int notification_media_action = 2131296286;
            
            // aapt resource value: 0x7f09001f
            public const int notification_media_cancel_action = 2131296287;
            
            // aapt resource value: 0x7f090020
            public const int notification_template_big_media = 2131296288;
            
            // aapt resource value: 0x7f090021
            public const int notification_template_big_media_custom = 2131296289;
            
            // aapt resource value: 0x7f090022
            public const int notification_template_big_media_narrow = 2131296290;
            
            // aapt resource value: 0x7f090023
            public const int notification_template_big_media_narrow_custom = 2131296291;
            
            // aapt resource value: 0x7f090024
            public const int notification_template_custom_big = 2131296292;
            
            // aapt resource value: 0x7f090025
            public const int notification_template_icon_group = 2131296293;
            
            // aapt resource value: 0x7f090026
            public const int notification_template_lines_media = 2131296294;
            
            // aapt resource value: 0x7f090027
            public const int notification_template_media = 2131296295;
            
            // aapt resource value: 0x7f090028
            public const int notification_template_media_custom = 2131296296;
            
            // aapt resource value: 0x7f090029
            public const int notification_template_part_chronometer = 2131296297;
            
            // aapt resource value: 0x7f09002a
            public const int notification_template_part_time = 2131296298;
            
            // aapt resource value: 0x7f09002b
            public const int OutList = 2131296299;
            
            // aapt resource value: 0x7f09002c
            public const int PrinterSelection = 2131296300;
            
            // aapt resource value: 0x7f09002d
            public const int PrintReceipt = 2131296301;
            
            // aapt resource value: 0x7f09002e
            public const int PrivacyPolicy = 2131296302;
            
            // aapt resource value: 0x7f09002f
            public const int ScannerSelection = 2131296303;
            
            // aapt resource value: 0x7f090030
            public const int SelectWeights = 2131296304;
            
            // aapt resource value: 0x7f090031
            public const int SendDelivery = 2131296305;
            
            // aapt resource value: 0x7f090032
            public const int Setup = 2131296306;
            
            // aapt resource value: 0x7f090033
            public const int signature_pad_layout = 2131296307;
            
            // aapt resource value: 0x7f090034
            public const int SignStop = 2131296308;
            
            // aapt resource value: 0x7f090035
            public const int Spinner_DeliveryDetailItem = 2131296309;
            
            // aapt resource value: 0x7f090036
            public const int Splash = 2131296310;
            
            // aapt resource value: 0x7f090037
            public const int StretchReminder = 2131296311;
            
            // aapt resource value: 0x7f090038
            public const int ViewStops = 2131296312;
            
            // aapt resource value: 0x7f090039
            public const int ListItem_MapStop = 2131296313;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public class Menu {
            
            // aapt resource value: 0x7f0a0000
            public const int menu1 = 2131361792;
            
            // aapt resource value: 0x7f0a0001
            public const int stop_command = 2131361793;
            
            static Menu() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Menu() {
            }
        }
        
        public class String {
            
            // aapt resource value: 0x7f0b0000
            public const int ApplicationName = 2131427328;
            
            // aapt resource value: 0x7f0b0004
            public const int common_google_play_services_enable_button = 2131427332;
            
            // aapt resource value: 0x7f0b0005
            public const int common_google_play_services_enable_text = 2131427333;
            
            // aapt resource value: 0x7f0b0006
            public const int common_google_play_services_enable_title = 2131427334;
            
            // aapt resource value: 0x7f0b0007
            public const int common_google_play_services_install_button = 2131427335;
            
            // aapt resource value: 0x7f0b0008
            public const int common_google_play_services_install_text = 2131427336;
            
            // aapt resource value: 0x7f0b0009
            public const int common_google_play_services_install_title = 2131427337;
            
            // aapt resource value: 0x7f0b000a
            public const int common_google_play_services_notification_ticker = 2131427338;
            
            // aapt resource value: 0x7f0b000b
            public const int common_google_play_services_unknown_issue = 2131427339;
            
            // aapt resource value: 0x7f0b000c
            public const int common_google_play_services_unsupported_text = 2131427340;
            
            // aapt resource value: 0x7f0b000d
            public const int common_google_play_services_update_button = 2131427341;
            
            // aapt resource value: 0x7f0b000e
            public const int common_google_play_services_update_text = 2131427342;
            
            // aapt resource value: 0x7f0b000f
            public const int common_google_play_services_update_title = 2131427343;
            
            // aapt resource value: 0x7f0b0010
            public const int common_google_play_services_updating_text = 2131427344;
            
            // aapt resource value: 0x7f0b0011
            public const int common_google_play_services_wear_update_text = 2131427345;
            
            // aapt resource value: 0x7f0b0012
            public const int common_open_on_phone = 2131427346;
            
            // aapt resource value: 0x7f0b0013
            public const int common_signin_button_text = 2131427347;
            
            // aapt resource value: 0x7f0b0014
            public const int common_signin_button_text_long = 2131427348;
            
            // aapt resource value: 0x7f0b0015
            public const int google_map_key = 2131427349;
            
            // aapt resource value: 0x7f0b0001
            public const int Hello = 2131427329;
            
            // aapt resource value: 0x7f0b0002
            public const int ScreenPadding = 2131427330;
            
            // aapt resource value: 0x7f0b0016
            public const int signature_pad_caption_text = 2131427350;
            
            // aapt resource value: 0x7f0b0017
            public const int signature_pad_clear_label_text = 2131427351;
            
            // aapt resource value: 0x7f0b0018
            public const int signature_pad_prompt_text = 2131427352;
            
            // aapt resource value: 0x7f0b0019
            public const int status_bar_notification_info_overflow = 2131427353;
            
            // aapt resource value: 0x7f0b0003
            public const int StretchReminder = 2131427331;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
        
        public class Style {
            
            // aapt resource value: 0x7f0c0000
            public const int TextAppearance_Compat_Notification = 2131492864;
            
            // aapt resource value: 0x7f0c0001
            public const int TextAppearance_Compat_Notification_Info = 2131492865;
            
            // aapt resource value: 0x7f0c0002
            public const int TextAppearance_Compat_Notification_Info_Media = 2131492866;
            
            // aapt resource value: 0x7f0c0003
            public const int TextAppearance_Compat_Notification_Line2 = 2131492867;
            
            // aapt resource value: 0x7f0c0004
            public const int TextAppearance_Compat_Notification_Line2_Media = 2131492868;
            
            // aapt resource value: 0x7f0c0005
            public const int TextAppearance_Compat_Notification_Media = 2131492869;
            
            // aapt resource value: 0x7f0c0006
            public const int TextAppearance_Compat_Notification_Time = 2131492870;
            
            // aapt resource value: 0x7f0c0007
            public const int TextAppearance_Compat_Notification_Time_Media = 2131492871;
            
            // aapt resource value: 0x7f0c0008
            public const int TextAppearance_Compat_Notification_Title = 2131492872;
            
            // aapt resource value: 0x7f0c0009
            public const int TextAppearance_Compat_Notification_Title_Media = 2131492873;
            
            // aapt resource value: 0x7f0c000a
            public const int Widget_Compat_NotificationActionContainer = 2131492874;
            
            // aapt resource value: 0x7f0c000b
            public const int Widget_Compat_NotificationActionText = 2131492875;
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        public class Styleable {
            
            public static int[] FontFamily = new int[] {
                    2130837528,
                    2130837529,
                    2130837530,
                    2130837531,
                    2130837532,
                    2130837533};
            
            public static int[] FontFamilyFont = new int[] {
                    16844082,
                    16844083,
                    16844095,
                    2130837527,
                    2130837534,
                    2130837535};
            
            // aapt resource value: 0
            public const int FontFamilyFont_android_font = 0;
            
            // aapt resource value: 2
            public const int FontFamilyFont_android_fontStyle = 2;
            
            // aapt resource value: 1
            public const int FontFamilyFont_android_fontWeight = 1;
            
            // aapt resource value: 3
            public const int FontFamilyFont_font = 3;
            
            // aapt resource value: 4
            public const int FontFamilyFont_fontStyle = 4;
            
            // aapt resource value: 5
            public const int FontFamilyFont_fontWeight = 5;
            
            // aapt resource value: 0
            public const int FontFamily_fontProviderAuthority = 0;
            
            // aapt resource value: 1
            public const int FontFamily_fontProviderCerts = 1;
            
            // aapt resource value: 2
            public const int FontFamily_fontProviderFetchStrategy = 2;
            
            // aapt resource value: 3
            public const int FontFamily_fontProviderFetchTimeout = 3;
            
            // aapt resource value: 4
            public const int FontFamily_fontProviderPackage = 4;
            
            // aapt resource value: 5
            public const int FontFamily_fontProviderQuery = 5;
            
            public static int[] LoadingImageView = new int[] {
                    2130837522,
                    2130837536,
                    2130837537};
            
            // aapt resource value: 0
            public const int LoadingImageView_circleCrop = 0;
            
            // aapt resource value: 1
            public const int LoadingImageView_imageAspectRatio = 1;
            
            // aapt resource value: 2
            public const int LoadingImageView_imageAspectRatioAdjust = 2;
            
            public static int[] MapAttrs = new int[] {
                    2130837510,
                    2130837512,
                    2130837513,
                    2130837514,
                    2130837515,
                    2130837516,
                    2130837517,
                    2130837518,
                    2130837538,
                    2130837539,
                    2130837540,
                    2130837541,
                    2130837542,
                    2130837543,
                    2130837553,
                    2130837554,
                    2130837555,
                    2130837556,
                    2130837557,
                    2130837558,
                    2130837559,
                    2130837560,
                    2130837561};
            
            // aapt resource value: 0
            public const int MapAttrs_ambientEnabled = 0;
            
            // aapt resource value: 1
            public const int MapAttrs_cameraBearing = 1;
            
            // aapt resource value: 2
            public const int MapAttrs_cameraMaxZoomPreference = 2;
            
            // aapt resource value: 3
            public const int MapAttrs_cameraMinZoomPreference = 3;
            
            // aapt resource value: 4
            public const int MapAttrs_cameraTargetLat = 4;
            
            // aapt resource value: 5
            public const int MapAttrs_cameraTargetLng = 5;
            
            // aapt resource value: 6
            public const int MapAttrs_cameraTilt = 6;
            
            // aapt resource value: 7
            public const int MapAttrs_cameraZoom = 7;
            
            // aapt resource value: 8
            public const int MapAttrs_latLngBoundsNorthEastLatitude = 8;
            
            // aapt resource value: 9
            public const int MapAttrs_latLngBoundsNorthEastLongitude = 9;
            
            // aapt resource value: 10
            public const int MapAttrs_latLngBoundsSouthWestLatitude = 10;
            
            // aapt resource value: 11
            public const int MapAttrs_latLngBoundsSouthWestLongitude = 11;
            
            // aapt resource value: 12
            public const int MapAttrs_liteMode = 12;
            
            // aapt resource value: 13
            public const int MapAttrs_mapType = 13;
            
            // aapt resource value: 14
            public const int MapAttrs_uiCompass = 14;
            
            // aapt resource value: 15
            public const int MapAttrs_uiMapToolbar = 15;
            
            // aapt resource value: 16
            public const int MapAttrs_uiRotateGestures = 16;
            
            // aapt resource value: 17
            public const int MapAttrs_uiScrollGestures = 17;
            
            // aapt resource value: 18
            public const int MapAttrs_uiTiltGestures = 18;
            
            // aapt resource value: 19
            public const int MapAttrs_uiZoomControls = 19;
            
            // aapt resource value: 20
            public const int MapAttrs_uiZoomGestures = 20;
            
            // aapt resource value: 21
            public const int MapAttrs_useViewLifecycle = 21;
            
            // aapt resource value: 22
            public const int MapAttrs_zOrderOnTop = 22;
            
            public static int[] MvxBinding = new int[] {
                    2130837504,
                    2130837508};
            
            // aapt resource value: 0
            public const int MvxBinding_MvxBind = 0;
            
            // aapt resource value: 1
            public const int MvxBinding_MvxLang = 1;
            
            public static int[] MvxControl = new int[] {
                    2130837509};
            
            // aapt resource value: 0
            public const int MvxControl_MvxTemplate = 0;
            
            public static int[] MvxExpandableListView = new int[] {
                    2130837506};
            
            // aapt resource value: 0
            public const int MvxExpandableListView_MvxGroupItemTemplate = 0;
            
            public static int[] MvxListView = new int[] {
                    2130837505,
                    2130837507};
            
            // aapt resource value: 0
            public const int MvxListView_MvxDropDownItemTemplate = 0;
            
            // aapt resource value: 1
            public const int MvxListView_MvxItemTemplate = 1;
            
            public static int[] SignaturePadView = new int[] {
                    2130837519,
                    2130837520,
                    2130837521,
                    2130837523,
                    2130837524,
                    2130837525,
                    2130837545,
                    2130837546,
                    2130837547,
                    2130837548,
                    2130837549,
                    2130837550,
                    2130837551,
                    2130837552};
            
            // aapt resource value: 0
            public const int SignaturePadView_captionText = 0;
            
            // aapt resource value: 1
            public const int SignaturePadView_captionTextColor = 1;
            
            // aapt resource value: 2
            public const int SignaturePadView_captionTextSize = 2;
            
            // aapt resource value: 3
            public const int SignaturePadView_clearLabelText = 3;
            
            // aapt resource value: 4
            public const int SignaturePadView_clearLabelTextColor = 4;
            
            // aapt resource value: 5
            public const int SignaturePadView_clearLabelTextSize = 5;
            
            // aapt resource value: 6
            public const int SignaturePadView_signatureLineColor = 6;
            
            // aapt resource value: 7
            public const int SignaturePadView_signatureLineSpacing = 7;
            
            // aapt resource value: 8
            public const int SignaturePadView_signatureLineWidth = 8;
            
            // aapt resource value: 9
            public const int SignaturePadView_signaturePromptText = 9;
            
            // aapt resource value: 10
            public const int SignaturePadView_signaturePromptTextColor = 10;
            
            // aapt resource value: 11
            public const int SignaturePadView_signaturePromptTextSize = 11;
            
            // aapt resource value: 12
            public const int SignaturePadView_strokeColor = 12;
            
            // aapt resource value: 13
            public const int SignaturePadView_strokeWidth = 13;
            
            public static int[] SignInButton = new int[] {
                    2130837511,
                    2130837526,
                    2130837544};
            
            // aapt resource value: 0
            public const int SignInButton_buttonSize = 0;
            
            // aapt resource value: 1
            public const int SignInButton_colorScheme = 1;
            
            // aapt resource value: 2
            public const int SignInButton_scopeUris = 2;
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
        
        public class Xml {
            
            // aapt resource value: 0x7f0e0000
            public const int file_paths = 2131623936;
            
            // aapt resource value: 0x7f0e0001
            public const int xamarin_essentials_fileprovider_file_paths = 2131623937;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
